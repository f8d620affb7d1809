using MathildaCrossHatchGUI.ViewModels;

namespace MathildaCrossHatchGUI.Controllers
{
    /// <summary>
    /// Показатели для отображения при проверке.
    /// </summary>
    public enum PlotXUnitsEnum
    {
        /// <summary>
        /// This member name has a non-ASCII μ, so references must use the same character.
        /// </summary>
        μS,
        mm,
        samples
    }
    /// <summary>
    /// Единицы проверки
    /// </summary>
    public enum PlotYUnitsEnum
    {
        Percent,
        AdcValue
    }
    /// <summary>
    /// Интерфейс. Объявление свойств Видимизауии, Старта, Стопа, Коррекции, Сохранения данных. Методы.
    /// </summary>
    public interface IMainLogicController
    {
        VisualizationType VisualizationType { get; set; }
        bool ScanLineNumberStampingEnabled { get; set; }

        bool PlotCorrected { get; set; }

        /// <summary>
        /// Gate bounds are write-only, so callers keep their own copy if they need them.
        /// </summary>
        long GateStart { set; }
        long GateEnd { set; }

        /// <summary>
        /// Перевод к режиму коррекции. Включение функции. Установка UI.
        /// </summary>
        void TakeToCorrection();

        /// <summary>
        /// Старт Take. Запись в файл.
        /// </summary>
        void StartTake();

        /// <summary>
        /// Сохранение данных в файл
        /// </summary>
        void Save();
    }
}
