using System;
using System.Threading;
using Trg0314;

namespace MathildaCrossHatchGUI.Controllers
{
    /// <summary>
    /// Управление триггером. Место для создания событий, публичных полей и методов.
    /// </summary>
    internal class TriggerController : ITriggerController
    {
        private uint _qeiSkipPoints = 1;
        private uint _timerFrequencyHz = 10;

        private TRG0314Wrapper _trg0314Wrapper;
        public TriggerMode _triggerMode = TriggerMode.Single;
        string _ip = "192.168.18.212";

        /// <summary>
        /// Инициализация контроллера.
        /// </summary>
        public void Init()
        {
            // The first tick runs immediately and then every 1000 ms, so the controller connects
            // without an explicit Connect call.
            _keepAliveTimer = new Timer(KeepAlive, null, 0, 1000);
        }

        //Таймер для контроля работоспособности
        private Timer _keepAliveTimer;
        private bool _lastReconnectFailed = false;
        private volatile bool _sendingKeepAlive = false;

        /// <summary>
        /// Посылка KeepAlive и событие отключения / подключения (ConnectionStateChanged)
        /// </summary>
        private void KeepAlive(object state)
        {
            // System.Threading.Timer can start a tick while the previous one is still connecting.
            // Such a tick is skipped.
            if (_sendingKeepAlive)
            {
                return;
            }

            try
            {
                _sendingKeepAlive = true;
                // The finally block also clears the flag on this early return.
                if (Connected)
                {
                    return;
                }

                // Loss is reported only on the first failed check. Later failed retries stay
                // silent until a reconnect succeeds.
                if (!_lastReconnectFailed)
                {
                    // Только один раз сообщаем об отключении
                    ConnectionStateChanged?.Invoke();
                }

                // Set before Connect, so a failure here suppresses the disconnect event on the
                // next tick.
                _lastReconnectFailed = true;
                Connect();

                if (Connected)
                {
                    ConnectionStateChanged?.Invoke();
                    _lastReconnectFailed = false;
                }
            }
            finally
            {
                _sendingKeepAlive = false;
            }
        }

        /// <summary>
        /// Событие изменения подключения (объявление)
        /// </summary>
        public event Action ConnectionStateChanged;

        /// <summary>
        /// Подключение. IP, DataPort, CommandPort для подключения задаются в параметрах.
        /// </summary>
        public void Connect()
        {
            // Exceptions are swallowed, so callers learn the outcome only through Connected.
            try
            {
                if (_trg0314Wrapper == null)
                {
                    CreateTriggerWrapper();
                }

                // Settings are copied on every call, so a changed Ip or port takes effect on
                // reconnect, and only after the old session is closed.
                _trg0314Wrapper?.Disconnect();
                _trg0314Wrapper.IP = Ip;
                _trg0314Wrapper.CommandPort = CommandPort;
                _trg0314Wrapper.DataPort = DataPort;
                _trg0314Wrapper?.Connect();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Создание Wrapper. IP, DataPort, CommandPort переносятся в заранее созданный Wrapper
        /// </summary>
        private void CreateTriggerWrapper()
        {
            // Any previous wrapper is disposed before it is replaced.
            _trg0314Wrapper?.Dispose();
            _trg0314Wrapper = new TRG0314Wrapper
            {
                IP = Ip,
                CommandPort = CommandPort,
                DataPort = DataPort
            };
        }

        /// <summary>
        /// Отключение контроллера. Нормализация Wrapper.
        /// </summary>
        public void Disconnect()
        {
            _trg0314Wrapper?.Disconnect();
            _trg0314Wrapper?.Dispose();
            _trg0314Wrapper = null;
        }

        /// <summary>
        /// Статус соединения
        /// </summary>
        public bool Connected => _trg0314Wrapper?.Trg0314Client?.Connected ?? false;

        /// <summary>
        /// Свойство. Чтение частоты измерения синхроплат. 
        /// </summary>
        public uint TimerFrequencyHz
        {
            get => _timerFrequencyHz;
            set
            {
                // The same value is ignored and nothing is written. Otherwise this needs a wrapper
                // created by Connect and not cleared by Disconnect.
                if (_timerFrequencyHz == value) return;

                _timerFrequencyHz = value;

                // In Timed mode, generation is stopped while the rate changes and restarted
                // afterwards. Other modes only get the new rate written.
                if (_triggerMode == TriggerMode.Timed)
                {
                    _trg0314Wrapper.Trg0314Client.CtppDebugStop();
                }

                _trg0314Wrapper.Trg0314Client.CtppPrr = _timerFrequencyHz;

                if (_triggerMode == TriggerMode.Timed)
                {
                    _trg0314Wrapper.Trg0314Client.CtppDebugStart();
                }
            }
        }
        /// <summary>
        /// Свойство. Запись частоты измерения синхроплат.
        /// </summary>
        public uint TimerPeriodUs
        {
            // Integer conversion runs both ways: 10 Hz reads as 100000 us, and writing 300000 us
            // gives 3 Hz, which reads back as 333333 us. Zero throws DivideByZeroException.
            get => 1000000 / TimerFrequencyHz;
            set => TimerFrequencyHz = 1000000 / value;
        }

        /// <summary>
        /// Значение. Контроль количества пропущенных точек.
        /// </summary>
        public uint QeiSkipPoints
        {
            get => _qeiSkipPoints;
            set
            {
                // Written to the device only when the value changes.
                if (_qeiSkipPoints == value)
                {
                    return;
                }
                _qeiSkipPoints = value;
                _trg0314Wrapper.Trg0314Client.QeiSkipPoints = _qeiSkipPoints;
            }
        }

        /// <summary>
        /// Свойство. Смещение QEI. Положительное значение на датчиках идет от 0 до максимального. 
        /// Например, 127 тиков соответствуют измерениям на координатах 0, 1, 2.......125, 126
        /// Асексов 121 и 122 будут иметь несколько измерений, 123, 125, 126,123, 124 соответственно, поэтому требуется смещение на 5.
        /// На отрицательных координатах 0 - это минимальное значение координатной сетки, поэтому не требуется смещения.
        /// </summary>
        public int QeiOffset { get; set; }

        /// <summary>
        /// Включить контроллер. Установка режима триггера
        /// </summary>
        public void Enable()
        {
            // Single mode has no continuous generation to start or stop.
            switch (_triggerMode)
            {
                case TriggerMode.Timed:
                    _trg0314Wrapper.Trg0314Client.CtppDebugStart();
                    break;
                case TriggerMode.QEI:
                    _trg0314Wrapper.Trg0314Client.QeiStart();
                    break;
                case TriggerMode.Single:
                    break;
            }
        }

        /// <summary>
        /// Выключить контроллер. 
        /// </summary>
        public void Disable()
        {
            switch (_triggerMode)
            {
                case TriggerMode.Timed:
                    _trg0314Wrapper.Trg0314Client.CtppDebugStop();
                    break;
                case TriggerMode.QEI:
                    _trg0314Wrapper.Trg0314Client.QeiStop();
                    break;
                case TriggerMode.Single:
                    break;
            }
        }

        /// <summary>
        /// Сброить состояние контроллера
        /// </summary>
        public void Reset()
        {
            _trg0314Wrapper.Trg0314Client.QeiReset();
        }

        #region Settings ------------------------------

        /// <summary>
        /// Чтение свойства настроек триггера.
        /// </summary>
        public TriggerMode TriggerMode
        {
            get => _triggerMode;
            set
            {
                if (_triggerMode == value)
                {
                    return;
                }

                // The old mode is stopped first so its generation does not keep running. The new
                // mode is then started.
                Disable();
                _triggerMode = value;
                Enable();
            }
        }

        /// <summary>
        /// Установка IP
        /// </summary>
        public string Ip
        {
            get => _ip;
            set => _ip = value;
        }

        /// <summary>
        /// Установка IP порта DataPort синхроплат
        /// </summary>
        public ushort DataPort { get; set; } = 2001;

        /// <summary>
        /// Установка IP порта CommandPort синхроплат
        /// </summary>
        public ushort CommandPort { get; set; } = 2000;

        /// <summary>
        /// Свойство. Установка проверки IsOnline. Изменить в MainWindow_3.xaml.cs, если вам нужно отключить триггер.
        /// </summary>
        public bool IsOnline { get; set; } = true;

        #endregion

        /// <summary>
        /// Уничтожение контроллера.
        /// </summary>
        public void Dispose() { _keepAliveTimer?.Dispose(); _trg0314Wrapper?.Dispose(); }

    }
}
