/*
 * Wraps a Trg0314Client with connection handling, a local emulator fallback, parameter upload and
 * a pluggable point-selection algorithm. Packets from the client go first to the selection
 * algorithm, and only in automatic mode, and are then kept as the last position under a lock. The
 * selection algorithm's line, portion and unused-point events are re-raised as this class's own
 * events. Set Params before Start: Start connects if needed, applies Params (which also loads and
 * meanders the raster), and starts the CTP, FSD and PT modules chosen by settings. Stop halts the
 * same modules and disconnects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TrigerAlgorithm;
using FastSendDriver.Requests;
using FastSendDriver.Enumerations;
using Trg0314.Properties;

namespace Trg0314
{
    public class TRG0314Wrapper : IDisposable
    {
        /// <summary>
        /// Backing field for Trg0314Client. Only the property setter should change it, because the
        /// setter also moves the packet subscription.
        /// </summary>
        private Trg0314Client _Trg0314Client = null;
        public Trg0314Client Trg0314Client
        {
            get
            {
                return _Trg0314Client;
            }
            // The handler is detached from the old client before the swap and attached to the new
            // one after it, so it is never attached twice. Assigning null, as Dispose does, only
            // unsubscribes.
            private set
            {
                UnsubscribeTrg0314DataMessage();
                _Trg0314Client = value;
                SubscribeTrg0314DataMessage();
            }
        }
         
        private TRG0314Emulator _Emulator = null;

        private ISelection _Selection = null;
        private List<List<RasterPoint>> _Raster = null;
        /// <summary>
        /// Read once from settings when the object is built. InitSelectionAlgorithm maps 0–3 to
        /// selection classes and throws NotSupportedException for any other value.
        /// </summary>
        private int _SelectionAlgorithm = Settings.Default.DataSelectionAlgorithm; // Choose selection algorithm that will be used to specify correct trigger signals
        private int _RasterMultiplicity = 1;
        private string _KlFilePath = String.Empty;

        /// <summary>
        /// These read Settings.Default on every access, so a changed setting affects the next Start
        /// or Stop call.
        /// </summary>
        private bool _AutomaticModeCTP { get { return Settings.Default.AutomaticModeCTP; } }
        private bool _AutomaticModePT { get { return Settings.Default.AutomaticModePT; } }
        private bool _AutomaticModeFSD { get { return Settings.Default.AutomaticModeFSD; } }
        private int _FSDAdjustmentFactor { get { return Settings.Default.FSDAdjustmentFactor; } }

        public event Action<string> ErrorOccured;
        /// <summary>
        /// Exceptions thrown by subscribers are caught and traced, so a faulty handler cannot break
        /// the client call that reported the error.
        /// </summary>
        private void RiseErrorOccured(string errorMessage)
        {
            try
            {
                if (ErrorOccured != null)
                    ErrorOccured(errorMessage);
            }
            catch (Exception error)
            {
                Trace.TraceError("An exception occured on error reporting: {0}", error.Message);
            }
        }

        /// <summary>
        /// Written from the client's packet callback and read through LastPosition. _LockLastPos
        /// guards every access.
        /// </summary>
        private Trg0314DataMessage _LastPosition = null;
        private object _LockLastPos = new object();

        /// <summary>
        /// Set only by StartTriggerAutomatic and cleared by StopTriggerAutomatic. It controls which
        /// modules Start and Stop drive and whether packets reach the selector.
        /// </summary>
        private bool _IsAutomaticMode = false;

        /// <summary>
        /// Конструктор класса
        /// </summary>
        public TRG0314Wrapper()
        {
            Trace.TraceInformation("TRG0314Wrapper: creating");
            // Assigning through the property also subscribes the packet handler. _Emulator is
            // still null here, so selection types 2 and 3 get the 0.5 jitter distance.
            Trg0314Client = new Trg0314Client();
            Trg0314Client.ErrorOccured += RiseErrorOccured;
            InitSelectionAlgorithm();
        }

        #region INCAPSULATION
        #region COMMUNICATE
        /// <summary>
        /// Управление получением отсчётов трекинга
        /// </summary>
        private void SubscribeTrg0314DataMessage()
        {
            if (_Trg0314Client != null)
            {
                _Trg0314Client.OnPacketReceived += _Trg0314Client_OnPacketReceived;
            }
        }

        /// <summary>
        /// Прекращение получения позиций трекинга
        /// </summary>
        private void UnsubscribeTrg0314DataMessage()
        {
            if (_Trg0314Client != null)
            {
                _Trg0314Client.OnPacketReceived -= _Trg0314Client_OnPacketReceived;
            }
        }

        /// <summary>
        /// Обработчик данных, полученных от трекинга
        /// </summary>
        private void _Trg0314Client_OnPacketReceived(Trg0314DataMessage message)
        {
            // The packet is handed to the selector before LastPosition is replaced.
            UpdateSelector(message);
            UpdateLastPosition(message);
        }

        /// <summary>
        /// IP
        /// </summary>
        public string IP
        {
            get { return Trg0314Client.IP; }
            set { Trg0314Client.IP = value; }
        }

        /// <summary>
        /// CommandPort
        /// </summary>
        public int CommandPort
        {
            get { return Trg0314Client.CommandPort; }
            set { Trg0314Client.CommandPort = value; }
        }

        /// <summary>
        /// DataPort
        /// </summary>
        public int DataPort
        {
            get { return Trg0314Client.DataPort; }
            set { Trg0314Client.DataPort = value; }
        }

        public void Connect()
        {
            // The emulator fallback is taken only when the real device does not answer and the
            // setting allows it. The client is pointed at loopback and the emulator listens on the
            // same ports. The selection algorithm is rebuilt, so types 2 and 3 now use
            // float.MaxValue as jitter distance. Start calls Connect before _SetParams, so the new
            // selection object still receives the raster.
            if ((!(Trg0314Client?.IsReachable() ?? false)) && _AllowEmulator())
            {
                Trg0314Client.IP = "127.0.0.1";
                _StartEmulator();
                InitSelectionAlgorithm(); // with the emulator's jitter distance
            }
            Trace.TraceInformation("TRG0314Wrapper: connecting");
            Trg0314Client?.Connect();
        }

        public void Disconnect()
        {
            Trace.TraceInformation("TRG0314Wrapper: disconnecting");
            Trg0314Client?.Disconnect();
            // Runs whenever the emulator is allowed, even if it was never started. In that case
            // _StopEmulator only writes a trace.
            if (_AllowEmulator())
                _StopEmulator();
        }

        /// <summary>
        /// Parsed on each access. A non-numeric setting throws FormatException.
        /// </summary>
        private int _LandaliaPort { get { return Int32.Parse(Settings.Default.TRG0314LandaliaPort.Trim()); } }

        private bool _AllowEmulator()
        {
            // Boolean.Parse accepts "true" or "false" in any letter case and throws on anything
            // else.
            return Boolean.Parse(Settings.Default.TRG0314StartEmulatorIfRealTrgUnreachable.Trim());
        }

        private void _StartEmulator()
        {
            // The emulator is created once and then reused. Start is called on it at every
            // fallback Connect.
            if (_Emulator == null)
            {
                Trace.TraceInformation(String.Format("TRG0314Wrapper: creating trigger emulator with ip={0}, command port={1}, data port={2}, landalia port={3}", Trg0314Client.IP, Trg0314Client.CommandPort, Trg0314Client.DataPort, _LandaliaPort));
                _Emulator = new TRG0314Emulator(Trg0314Client.IP, Trg0314Client.CommandPort, Trg0314Client.DataPort, _LandaliaPort);
            }
            else
                Trace.TraceInformation(String.Format("TRG0314Wrapper: using existing trigger emulator with ip={0}, command port={1}, data port={2}, landalia port={3}", Trg0314Client.IP, Trg0314Client.CommandPort, Trg0314Client.DataPort, _LandaliaPort));

            Trace.TraceInformation(String.Format("TRG0314Wrapper: starting trigger emulator with ip={0}, command port={1}, data port={2}, landalia port={3}", Trg0314Client.IP, Trg0314Client.CommandPort, Trg0314Client.DataPort, _LandaliaPort));
            _Emulator.Start();
        }

        private void _StopEmulator()
        {
            if (_Emulator != null)
            {
                Trace.TraceInformation(String.Format("TRG0314Wrapper: stopping trigger emulator with ip={0}, command port={1}, data port={2}, landalia port={3}", Trg0314Client.IP, Trg0314Client.CommandPort, Trg0314Client.DataPort, _LandaliaPort));
                _Emulator.Stop();
            }
            else
                Trace.TraceInformation(String.Format("TRG0314Wrapper: no trigger emulator to stop with ip={0}, command port={1}, data port={2}, landalia port={3}", Trg0314Client.IP, Trg0314Client.CommandPort, Trg0314Client.DataPort, _LandaliaPort));
        }
        #endregion

        #region PARAMETERS
        public Parameters Params { get; set; } 

        private void _SetParams()
        {
            // Without Params nothing is sent, and the device keeps whatever configuration it
            // already has.
            if (Params == null)
                return;

            Trace.TraceInformation("TRG0314Wrapper: setting parameters");

            // CTP settings are reset before the new values are written.
            Trg0314Client.CtpReset();

            Trg0314Client.CtpMode = Params.Mode;
            Trg0314Client.CtpPacketIdIncr = Params.PacketIdIncr;
            Trg0314Client.CtpPacketIdStart = Params.PacketIdStart;
            Trg0314Client.CtpPrr = Params.PRR;
            Trg0314Client.CtpWaitForLandalia = Params.WaitForLandalia;
            Trg0314Client.CtpDelay = Params.Delay;
            // Multiplicity is assigned before the path. Setting RasterPathFine reloads the raster
            // through the Raster setter, and that setter passes the current multiplicity to
            // SetRaster. A multiplicity below 1 throws here.
            RasterMultiplicity = Params.RasterMultiplicity;
            RasterPathFine = Params.RasterPathFine;

            // Mode 2 is raster mode. Skip and shift are zeroed, and the raster dimensions and
            // points are uploaded. Raster must hold at least one row here. For example, 10 rows of
            // 200 points give RasterK = 10 and RasterI = 200.
            if (Params.Mode == 2) // Raster
            {
                Trg0314Client.CtpSkipPoints = 0;
                Trg0314Client.CtpShift = 0;
                Trg0314Client.RasterReset();
                Trg0314Client.RasterK = _GetRasterIndexSize();
                Trg0314Client.RasterI = _GetRasterScanSize();
                // Each RasterPoint becomes a list [X, Y, Z, A, B, C], keeping the row order and
                // the in-row order left by ConvertRasterToMeander.
                var swappedPoints_xyzWPR = Raster.Select(l => l.Select(x => new List<double>() {
                                                                        x.X,
                                                                        x.Y,
                                                                        x.Z,
                                                                        x.A,
                                                                        x.B,
                                                                        x.C }).ToList()).ToList();
                Trg0314Client.RasterLoad(swappedPoints_xyzWPR);
            }
        }

        private uint _GetRasterScanSize()
        {
            // Takes the scan length from the first row only.
            return (uint) Raster[0].Count;
        }

        private uint _GetRasterIndexSize()
        {
            return (uint) Raster.Count;
        }
        #endregion PARAMETERS

        #region SELECTION_ALGORITHM
        /// <summary>
        /// Алгоритм выбора отсчётов
        /// </summary>
        private ISelection Selection
        {
            get
            {
                return _Selection;
            }
            set
            {
                // Swaps event subscriptions the same way the Trg0314Client setter does, so
                // handlers never stay on a replaced selection object.
                UnsubscribeSelectionEvents();
                _Selection = value;
                SubscribeSelectionEvents();
            }
        }

        #region EVENTS
        /// <summary>
        /// New trigger points line acquired by selection algorithm
        /// </summary>
        public event Action<List<TriggerResultPoint>> OnNewCoordinatesLine;
        /// <summary>
        /// New trigger points portion acquired by selection algorithm
        /// </summary>
        public event Action<List<TriggerResultPoint>> OnNewCoordinatesPortion;
        /// <summary>
        /// Received but not used points
        /// </summary>
        public event Action<List<long>> OnNotUsedCoordinates;
        #endregion EVENTS

        #region INDIRECT_EVENTS
        /// <summary>
        /// Подписка на события классов
        /// </summary>
        private void SubscribeSelectionEvents()
        {
            if (Selection != null)
            {
                Selection.NewCoordinatesLine += OnNewCoordinatesLineHandler;
                Selection.NewCoordinatesPortion += OnNewCoordinatesPortionHandler;
                Selection.NotUsedData += OnNotUsedCoordinatesHandler;
            }
        }
        /// <summary>
        /// Отмена подписки на события классов
        /// </summary>
        private void UnsubscribeSelectionEvents()
        {
            if (Selection != null)
            {
                Selection.NewCoordinatesLine -= OnNewCoordinatesLineHandler;
                Selection.NewCoordinatesPortion -= OnNewCoordinatesPortionHandler;
                Selection.NotUsedData -= OnNotUsedCoordinatesHandler;
            }
        }

        /// <summary>
        /// On New trigger points line acquired by selection algorithm
        /// </summary>
        private void OnNewCoordinatesLineHandler(List<TriggerResultPoint> pointsList)
        {
            if (OnNewCoordinatesLine != null)
                OnNewCoordinatesLine(pointsList);
        }

        /// <summary>
        /// On New trigger points portion acquired by selection algorithm
        /// </summary>
        private void OnNewCoordinatesPortionHandler(List<TriggerResultPoint> pointsList)
        {
            if (OnNewCoordinatesPortion != null)
                OnNewCoordinatesPortion(pointsList);
        }

        /// <summary>
        /// On Received but not used points
        /// </summary>
        private void OnNotUsedCoordinatesHandler(List<long> pointsList)
        {
            if (OnNotUsedCoordinates != null)
                OnNotUsedCoordinates(pointsList);
        }

        /// <summary>
        /// Initialization Selection Algoritms for Current Platform and Parameters
        /// </summary>
        private void InitSelectionAlgorithm()
        {
            switch (_SelectionAlgorithm)
            {
                case 0:
                    Selection = new DataSelection();
                    break;
                case 1:
                    Selection = new RasterSelection();
                    break;
                case 2:
                    // The jitter distance depends on whether an emulator exists at the time of the
                    // call: float.MaxValue with an emulator, 0.5 without. For this reason Connect
                    // calls this method again after starting the emulator.
                    Selection = new DataTimeSelection() { RobotJitteringDistance_mm = (_Emulator != null) ? float.MaxValue : 0.5f };
                    break;
                case 3:
                    Selection = new DataDistanceSelection() { RobotJitteringDistance_mm = (_Emulator != null) ? float.MaxValue : 0.5f };
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
        #endregion INDIRECT_EVENTS

        /// <summary>
        /// Обновление выбора точек для фотографии по параметрам выбранного алгоритма
        /// </summary>
        private void UpdateSelector(Trg0314DataMessage packet)
        {
            var mode = Trg0314Client.CtpMode;

            // Packets are forwarded only when the selection is initialized and automatic mode is
            // on. Otherwise they update only LastPosition.
            if (Selection != null && Selection.IsInitialized() && _IsAutomaticMode)
            {
                // The packet id is converted to Int64, and the packet's Path becomes the point's
                // LineNumber.
                var tp = new TriggerPoint()
                {
                    ID = Convert.ToInt64(packet.Ctp_packet_id),
                    X = packet.Ctp_x,
                    Y = packet.Ctp_y,
                    Z = packet.Ctp_z,
                    A = packet.Ctp_a,
                    B = packet.Ctp_b,
                    C = packet.Ctp_c,
                    LineNumber = packet.Path
                };
                Selection.NewTriggerPoint(tp);
            }
        }

        /// <summary>
        /// Растр (Массив точек) для алгоритма выбора точек
        /// </summary>
        public List<List<RasterPoint>> Raster
        {
            get
            {
                return _Raster;
            }
            set
            {
                _Raster = value;
                // Assigning null stores null but does not clear the raster already held by
                // Selection.
                if (_Raster != null && RasterMultiplicity != 0)
                    Selection.SetRaster(_Raster, RasterMultiplicity);
            }
        }

        /// <summary>
        /// Количество точек в растре для одной точки
        /// </summary>
        public int RasterMultiplicity
        {
            get
            {
                return _RasterMultiplicity;
            }
            set
            {
                // Values below 1 throw, and an unchanged value returns early. A new value takes
                // effect only at the next Raster assignment.
                if (value < 1)
                    throw new IndexOutOfRangeException();

                if (value == _RasterMultiplicity)
                    return;

                _RasterMultiplicity = value;
            }
        }

        /// <summary>
        /// KL файл с растром
        /// </summary>
        public string RasterPathFine
        {
            get { return _KlFilePath; }
            set
            {
                // Null is ignored and keeps the previous path. Any other value, including the same
                // path again, rereads the file.
                if (value == null)
                    return;

                _KlFilePath = value;
                Raster = SRCreader.ReadFile(RasterPathFine);
                // Runs after the Raster setter has already handed this list to
                // Selection.SetRaster. The reversal changes the same list objects in place.
                ConvertRasterToMeander(Raster);
            }
        }

        /// <summary>
        /// Turns a raster into a serpentine path, unless it already is one. A null raster or a
        /// single row is left unchanged. Only rows 0 and 1 are compared. If the end of row 0 is no
        /// farther from the start of row 1 than the start of row 0 is, the raster is left as it is.
        /// Otherwise rows 1, 3, 5 and so on are reversed in place. Example: row 0 runs from x=0 to
        /// x=100 and row 1 starts at x=0. The distances are 100 against 0, so row 1 is reversed to
        /// run from 100 to 0.
        /// </summary>
        public static void ConvertRasterToMeander(List<List<RasterPoint>> raster)
        {
            if (raster == null || raster.Count <= 1)
                return;
            var lastInd = raster[0].Count - 1;
            var lastOk = raster[0][lastInd].Distance(raster[1][0]) <= raster[0][0].Distance(raster[1][0]);
            if (lastOk)
                return;
            for (var i = 1; i < raster.Count; i += 2)
                raster[i].Reverse();
        }
        #endregion SELECTION_ALGORITHM

        /// <summary>
        /// Обновляем последнюю позицию
        /// </summary>
        /// <param name="message">Полученные данные</param>
        private void UpdateLastPosition(Trg0314DataMessage message)
        {
            LastPosition = message;
        }

        /// <summary>
        /// Присваивание и чтение массива позиций
        /// </summary>
        public Trg0314DataMessage LastPosition
        {
            get
            {
                lock (_LockLastPos)
                {
                    return _LastPosition;
                }
            }
            set
            {
                lock (_LockLastPos)
                {
                    _LastPosition = value;
                }
            }
        }
        #endregion INCAPSULATION

        #region COMMANDS
        # region START&STOP

        /// <summary>
        /// The flag is set before Start, so Start's module checks see automatic mode.
        /// </summary>
        public void StartTriggerAutomatic()
        {
            _IsAutomaticMode = true;
            Start();
        }

        public void StopTriggerAutomatic()
        {
            // Stop runs while the flag is still set, so it halts the same modules that Start
            // began.
            Stop();
            _IsAutomaticMode = false;
        }

        public void Start()
        {
            Trace.TraceInformation("TRG0314Wrapper: starting");
            // In automatic mode CTP and FSD cannot both be enabled. This is checked before any
            // connection is attempted.
            if (_AutomaticModeFSD && _IsAutomaticMode && _AutomaticModeCTP)
                throw new NotSupportedException("TRG0314Wrapper: CTP and FSD cannot be started together, only one of this module can be started");
            if (!Trg0314Client.Connected)
                Connect();

            _SetParams();
            // CTP always starts in manual mode, and in automatic mode only when its setting is on.
            // FSD starts only in automatic mode. PT follows its setting in either mode.
            if (_AutomaticModeCTP || !_IsAutomaticMode)
            {
                Trg0314Client.CtpStart();
            }
            if (_AutomaticModeFSD && _IsAutomaticMode)
            {
                // FSD is brought up in this order: hello, PGM mode, adjustment factor from
                // settings, then start.
                Trg0314Client.FsdCommand(new HelloRequest());
                Trg0314Client.FsdCommand(new ModeSetRequest(FSDMode.PGM));
                Trg0314Client.FsdCommand(new AdjustmentSetRequest(Settings.Default.FSDAdjustmentFactor));
                Trg0314Client.FsdStart();
            }
            if (_AutomaticModePT)
            {
                Trg0314Client.PtStart();
            }
        }

        public void Stop()
        {
            Trace.TraceInformation("TRG0314Wrapper: stopping");
            // When the client is not connected, no module is stopped and only a warning is traced.
            if (Trg0314Client.Connected)
            {
                if (_AutomaticModeCTP || !_IsAutomaticMode)
                    Trg0314Client.CtpStop();
                if (_AutomaticModeFSD && _IsAutomaticMode)
                {
                    // FSD shutdown order: scan off, module stop, then the stop request.
                    Trg0314Client.FsdCommand(new ScanOffRequest());
                    Trg0314Client.FsdStop();
                    Trg0314Client.FsdCommand(new StopRequest());
                }
                if (_AutomaticModePT)
                    Trg0314Client.PtStop();
            }
            else
                Trace.TraceWarning("TRG0314Wrapper: trying stop while trigger is not connected");

            // Disconnect, and with it the emulator stop, happens only while the client reports a
            // connection.
            if (Trg0314Client.Connected)
                Disconnect();
        }

        # endregion START&STOP

        # region DISPOSE

        public void Dispose()
        {
            Trace.TraceInformation("TRG0314Wrapper: disposing");
            try
            {
                // Assigning null through the property also detaches the packet handler. Any
                // exception here is reported through ErrorOccured and traced instead of being
                // thrown.
                if (Trg0314Client != null)
                {
                    Disconnect();
                    Trg0314Client.Dispose();
                    Trg0314Client.ErrorOccured -= RiseErrorOccured;
                    Trg0314Client = null;
                }

                // Detaching the selection events stops OnNewCoordinatesLine,
                // OnNewCoordinatesPortion and OnNotUsedCoordinates from firing after disposal.
                UnsubscribeSelectionEvents();
            }
            catch (Exception error)
            {
                RiseErrorOccured(error.Message);
                Trace.TraceWarning(error.ToString());
            }
        }
        # endregion DISPOSE
        #endregion COMMANDS
    }
}
