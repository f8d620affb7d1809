using System;

namespace MathildaCrossHatchGUI.Controllers
{
    /// <summary>
    /// Режимы запуска измерений:
    /// Timed: Циклично через определенный интервал времени, который настраивается в параметрах (определяются период и частота повторений синхроплат измерений)
    /// QEI: От датчика QEI. Передает по каждому каналу по одному пути до 5 чисел (сигналов). 
    /// Single: Разовый запуск по установленным периодам и частоте или от QEI сигналов - как программой.
    /// </summary>
    public enum TriggerMode
    {
        /// <summary>
        /// Underlying values follow declaration order: Timed 0, QEI 1, Single 2. Inserting or
        /// reordering members changes these numbers, including any value already stored as a
        /// number. Timed runs from TimerPeriodUs and TimerFrequencyHz.
        /// </summary>
        Timed, 
        /// <summary>
        /// Runs from the encoder. QeiSkipPoints and QeiOffset apply to this mode.
        /// </summary>
        QEI,
        /// <summary>
        /// Single starts one run from the same period and frequency or QEI settings, rather than
        /// running continuously.
        /// </summary>
        Single
    }

    /// <summary>
    /// Интерфейс на класс, который содержит логику работы с триггером. Здесь объявленны свойства и методы реализации.
    /// Триггер для измерений.
    /// </summary>
    public interface ITriggerController:IDisposable
    {
        /// <summary>
        /// Создание триггера
        /// </summary>
        void Init();

        /// <summary>
        /// Установление соединения с триггером
        /// </summary>
        void Connect();

        /// <summary>
        /// Закрытие соединения с триггером
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Получение статуса о подключении
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Чтение и запись IP
        /// </summary>
        string Ip { get; set; }

        /// <summary>
        /// Чтение и запись DataPort
        /// </summary>
        ushort DataPort { get; set; }

        /// <summary>
        /// Чтение и запись CommandPort
        /// </summary>
        ushort CommandPort { get; set; }

        /// <summary>
        /// Чтение и запись периода измерений. Например 200
        /// </summary>
        uint TimerPeriodUs { get; set; }

        /// <summary>
        /// Чтение и запись частоты измерений. Например 5000 Гц.
        /// </summary>
        uint TimerFrequencyHz { get; set; }

        /// <summary>
        /// Количество пропускаемых точек для QEI в интервале от 1 до 10. Для случая 1 - без пропусков.
        /// </summary>
        uint QeiSkipPoints { get; set; }

        /// <summary>
        /// Смещение в тиках для QEI. Например, 5 для положительных сигналов, где координаты сетки в тиках от 0 до 127, и будет смещение сетки на 5.
        /// Для случая отрицательных или нулевых координат - ноль.
        /// </summary>
        int QeiOffset { get; set; }

        /// <summary>
        /// Включение триггера.
        /// </summary>
        void Enable();

        /// <summary>
        /// Сброс триггера
        /// </summary>
        void Reset();

        /// <summary>
        /// Выключение триггера
        /// </summary>
        void Disable();

        /// <summary>
        /// Чтение и запись режима работы триггера.
        /// </summary>
        TriggerMode TriggerMode { get; set; }

        /// <summary>
        /// Чтение и запись состояния триггера. 
        /// </summary>
        bool IsOnline { get; set; }
    }
}
