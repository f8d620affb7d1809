/*
 * View models for an ultrasonic inspection GUI built on WPF bindings and OxyPlot. CscanViewModel
 * owns a heat-map plot whose data array is replaced wholesale through its Data setter.
 * MainViewModel exposes the settings of the _a1560 device as bindable properties: getters read the
 * device live, and setters write to it and raise PropertyChanged so the view re-reads the result.
 * Gate positions are converted between display units and samples by AscanUnitsHelper and pushed to
 * MainLogicControllerModel. A 50 ms timer re-raises notifications for live statistics. _a1560 and
 * MainLogicControllerModel are dereferenced without null checks in most members, so they must be
 * assigned before bindings read them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using A1560APICOM;
using AcousticInspectionDataTypes;
using MathildaCrossHatchGUI.Controllers;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using WPFShared;

namespace MathildaCrossHatchGUI.ViewModels
{
    /// <summary>
    /// Shows a two-dimensional array as an interpolated heat map on a colour axis running from 0 to
    /// 2048.
    /// </summary>
    public class CscanViewModel : ViewModelBase
    {
        private  double [,] _data = null;
        private HeatMapSeries heatMapSeries;
        /// <summary>
        /// Write-only. The series extent is set to the array's dimensions so that cell (i, j) sits
        /// at plot coordinate (i, j). For example, a 200×50 array gives X1 = 200 and Y1 = 50. The
        /// value must not be null, because its dimensions are read before it is stored.
        /// InvalidatePlot(true) makes OxyPlot re-read the new data rather than redraw cached
        /// content.
        /// </summary>
        public double[,] Data  {
            set {
                heatMapSeries.X1 = value.GetLength(0);
                heatMapSeries.Y1 = value.GetLength(1);
                heatMapSeries.Data = value;
                CscanPlotModel.InvalidatePlot(true);
            }
        }


        public PlotModel CscanPlotModel { get; set; }
        public CscanViewModel()
        {
            this.Init();
        }

        private void Init()
        {
            var myOxyPalette = new[] {
                OxyColor.FromArgb(255, 255, 255, 255),
                OxyColor.FromArgb(255, 205, 202, 255),
                OxyColor.FromArgb(255, 147, 149, 255),
                OxyColor.FromArgb(255, 99,  101, 255),
                OxyColor.FromArgb(255, 49,  48 , 255),
                OxyColor.FromArgb(255, 0,   0,   255),
                OxyColor.FromArgb(255, 255, 255,   0),
                OxyColor.FromArgb(255, 255, 145 ,  0),
                OxyColor.FromArgb(255, 255, 80,    0),
                OxyColor.FromArgb(255, 255, 48 ,   0),
                OxyColor.FromArgb(255, 255, 0,     0),
            };
            var monochrome = new[]
            {
                OxyColor.FromArgb(255, 0x00, 0x00, 0x00),
                OxyColor.FromArgb(255, 0x10, 0x10, 0x10),
                OxyColor.FromArgb(255, 0x20, 0x20, 0x20),
                OxyColor.FromArgb(255, 0x40, 0x40, 0x40),
                OxyColor.FromArgb(255, 0x60, 0x60, 0x60),
                OxyColor.FromArgb(255, 0x80, 0x80, 0x80),
                OxyColor.FromArgb(255, 0xA0, 0xA0, 0xA0),
                OxyColor.FromArgb(255, 0xC0, 0xC0, 0xC0),
                OxyColor.FromArgb(255, 0xE0, 0xE0, 0xE0),
            };
            
            // The color axis is built with the Jet palette. The two local palettes above are not
            // attached to anything.
            CscanPlotModel = new PlotModel();
            CscanPlotModel.Axes.Add(new LinearColorAxis()
            {
                Minimum = 0,
                Maximum = 2048,
                Palette =OxyPalettes.Jet(31), 
                Position = AxisPosition.Top
            });
            // A zero-filled 100×100 array gives the series data to render before the first Data
            // assignment.
            double[,] data = new double[100, 100];
            heatMapSeries = new HeatMapSeries()
            {
                X0 = 0,
                X1 = 100,
                Y0 = 0,
                Y1 = 100,
                Interpolate = true,
                RenderMethod = HeatMapRenderMethod.Bitmap,
                Data = data
            };

            CscanPlotModel.Series.Add(heatMapSeries );

        }
    }


    public class AcousticInspectionDeviceControlsViewModel : ViewModelBase
    {
        public AcousticInspectionDeviceControlsViewModel()
        {
            
        }
    }

    public class TriggeringDeviceControlsViewModel : ViewModelBase
    {
        public TriggeringDeviceControlsViewModel()
        {
        }
    }

    /// <summary>
    /// Also implements INotifyDataErrorInfo, so failures from TrySetParam appear as validation
    /// errors on the bound fields.
    /// </summary>
    public class MainViewModel : ViewModelBase , INotifyDataErrorInfo
    {
        /// <summary>
        /// Raised only by the TransducerVoltage setter. Every other setter discards device
        /// exceptions silently.
        /// </summary>
        public event Action<Exception> ExceptionOccured;
        #region A1560

        #region RefreshStats
        private bool _triggerControlsEnabled;
        private Timer refreshStatsTimer;
        private bool _issueOnQei;
        private bool _issuePeriodically;
        private uint _gateStartUs;
        private uint _gateEndUs;
        private int _plotYUnit;
        private int _plotXUnit;
        public VectorStats VectorStats { get; set; }

        /// <summary>
        /// Runs on a thread-pool thread every 50 ms. It only raises notifications, so the view
        /// re-reads the live device counters and VectorStats through their getters. Properties not
        /// listed here refresh only when their own setters or UpdateWidgets notify.
        /// </summary>
        private void RefreshStats(object state)
        {
            OnPropertyChanged("Bitrate");
            OnPropertyChanged("BitrateText");
            OnPropertyChanged("VectorRate");
            OnPropertyChanged("VectorRateText");
            OnPropertyChanged("VectorCTPText");
            OnPropertyChanged("VectorMaxOffset");
            OnPropertyChanged("EnvelopeMaxOffset");
            OnPropertyChanged("VectorMaxValue");
            OnPropertyChanged("EnvelopeMaxValue");
            OnPropertyChanged("VectorNumText");
            OnPropertyChanged("ConnectionStatusText");
            OnPropertyChanged("A1560ControlsEnabled");
        }


        #endregion

        public ViewModelBase Control1VM { get; set; }
        public ViewModelBase PlotViewModel
        {
            get { return _plotViewModel;}
            set
            {
                _plotViewModel = value;
                OnPropertyChanged("PlotViewModel");
            }
        }

        public RelayCommand<object> ButtonClickRelayCommand { get; }

        /// <summary>
        /// Enum values double as list indices: PlotDisplayType stores the int of one of these
        /// members.
        /// </summary>
        public enum PlotDisplayTypes
        {
            Ascan,
            Envelope,
            Both
        }
        /// <summary>
        /// Built from the enum in declaration order, so index n in this list names enum value n.
        /// </summary>
        public List<string> PlotDisplayTypeNames { get; } = new List<string>
        {
            PlotDisplayTypes.Ascan.ToString(),
            PlotDisplayTypes.Envelope.ToString(),
            PlotDisplayTypes.Both.ToString()
        };
        /// <summary>
        /// Starts at Both, so both traces are selected until the user changes it.
        /// </summary>
        private int _plotDisplayType = (int)PlotDisplayTypes.Both;
         public int PlotDisplayType
        {
            get { return _plotDisplayType; }
            set
            {
                _plotDisplayType = value;

                OnPropertyChanged("PlotDisplayType");
            }
        }

        /// <summary>
        /// UpdateWidgets replaces this list with {20, 100, 200} once a device is refreshed.
        /// </summary>
        public List<int> TransducerVoltages { get; private set; } = new List<int> { 20, 50, 100, 200 };
        public List<int> SamplingFrequencies { get; private set; } = new List<int> { 1, 2, 5, 10, 25, 50, 100 };
        /// <summary>
        /// Filter choices for units whose UnitVersion is not 4. The device stores an index into
        /// whichever list is active, not the value itself.
        /// </summary>
        private static readonly List<int> FilterValuesLf = new List<int> { 10, 20, 40, 100 };
        private static readonly List<int> FilterValuesHf = new List<int> {400, 800, 1600, 3200};
        /// <summary>
        /// Switched between the LF and HF lists by UpdateWidgets. FilterValue maps device indices
        /// through whichever list is current.
        /// </summary>
        public List<int> FilterValues { get; private set; } = FilterValuesLf;
        public List<string> TransducerTypes { get; } = new List<string> { "Double", "Single" ,"Off" };
        public List<string> TransducerModes { get; } = new List<string> { "Normal", "Inverted" };
        public List<string> PlotYUnits { get; } = new List<string> { "%", "ADC units" };
        /// <summary>
        /// XUnitText indexes this list by the integer value of PlotXUnitsEnum, so its order is read
        /// against that enum.
        /// </summary>
        public List<string> PlotXUnits { get; } = new List<string> { "μS", "mm", "samples" };

        private int _speedOfSound = 5900;
        public Gate Gate
        {
            get { return _gate; }
            set
            {
                _gate = value;
                OnPropertyChanged("Gate");
            }
        }
       

        private AscanUnitsHelper _ascanUnits = new AscanUnitsHelper();
        private Gate _gate = new Gate();
        private List<DataPoint> _vector = new List<DataPoint>();
        private ViewModelBase _plotViewModel;

        public ObservableCollection<DataPoint> SelectedVector1DLineSeriesItemsSource { get; set; } = new ObservableCollection<DataPoint>();


        /// <summary>
        /// The setter is reused as a broadcast: after changing a field of the helper in place,
        /// callers assign it to itself so that every unit-dependent label, gate value and offset is
        /// re-notified.
        /// </summary>
        public AscanUnitsHelper AscanUnits
        {
            get
            {
                return _ascanUnits;
            }
            set
            {
                _ascanUnits = value;
                OnPropertyChanged("YUnitText");
                OnPropertyChanged("XUnitText");
                OnPropertyChanged("ShowSpeed");
                OnPropertyChanged("GateStart");
                OnPropertyChanged("GateEnd");
                OnPropertyChanged("EnvelopeMaxOffset");
                OnPropertyChanged("VectorMaxOffset");
                OnPropertyChanged("AscanUnits");
            }
        }

        /// <summary>
        /// Stored in AscanUnits rather than in _plotYUnit. The self-assignment below triggers the
        /// dependent notifications.
        /// </summary>
        public int PlotYUnit
        {
            get { return (int) AscanUnits.PlotYUnits; }
            set
            {
                AscanUnits.PlotYUnits = (PlotYUnitsEnum)value;
                AscanUnits = AscanUnits;

            }
        }
        public int PlotXUnit
        {
            get { return (int)AscanUnits.PlotXUnits; }
            set
            {
                AscanUnits.PlotXUnits = (PlotXUnitsEnum)value;
                AscanUnits = AscanUnits;
            }
        }

         /// <summary>
         /// Speed of sound in m/s, kept in AscanUnits and passed to the offset conversions.
         /// </summary>
         public int SpeedOfSound
        {
            get { return AscanUnits.SpeedOfSoundMetersPerSec; }
            set
            {
                AscanUnits.SpeedOfSoundMetersPerSec = value;
                AscanUnits = AscanUnits;
            }
        }

        public bool ShowSpeed
        {
            // The speed field is shown only when the X axis is in millimetres.
            get { return AscanUnits.PlotXUnits == PlotXUnitsEnum.mm; }
        }

        public string YUnitText
        {
            get
            {
                // ADC units have no suffix. Any other enum value throws rather than returning a
                // label.
                switch (AscanUnits.PlotYUnits)
                {
                    case PlotYUnitsEnum.Percent:  return "%";                        
                    case PlotYUnitsEnum.AdcValue: return "";                        
                    default: throw new ArgumentOutOfRangeException();                    
                }
            }
        }

        public string XUnitText
        {
            get
            {
                return PlotXUnits[(int)AscanUnits.PlotXUnits];
            }
        }

        //imp/0,5 perioda
        public double NumberOfPeriods
        {
            // The device counts half-periods, so 5 reads as 2.5 periods.
            get { return (Convert.ToDouble(_a1560.BurstLengthNumber)) / 2.0; }
            set
            {
                // Converted back to half-periods: 2.5 becomes 5. Convert.ToInt32 rounds halves to
                // even, so 1.25 periods (2.5 half-periods) is written as 2. Failures surface as
                // validation errors through TrySetParam.
                TrySetParam("NumberOfPeriods", () => _a1560.BurstLengthNumber = (Convert.ToInt32(value * 2)));
            }
        }

        public int FilterValue
        {
            // The device keeps an index. ElementAt throws if it lies outside the active
            // FilterValues list.
            get { int index =_a1560.InputFilterNumber;
                return FilterValues.ElementAt(index);
            }
            set
            {
                try
                {
                    // A value missing from FilterValues gives index -1, which is written as is.
                    // Any exception is discarded, and the notification is still raised so the view
                    // shows whatever the device now reports.
                    int index = FilterValues.IndexOf(value);
                    _a1560.InputFilterNumber = index;
                }
                catch (Exception e)
                {
                }
                OnPropertyChanged("FilterValue");
            }
        }

        public int TransducerType
        {
            get { return _a1560.TransducerType; }
            set
            {
                // Unchanged values skip the device write. This setter raises no notification;
                // UpdateWidgets re-notifies the value.
                if (_a1560.TransducerType == value) return;
                try
                {
                    _a1560.TransducerType = value;
                }
                catch (Exception e)
                {
                }
            }
        }

        public int TransducerMode
        {
            get { return _a1560.TransducerMode; }
            set
            {
                try
                {
                    _a1560.TransducerMode = value;
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Damping time in nanoseconds. Like TransducerType, it skips writes that match the current
        /// device value.
        /// </summary>
        public int TransducerDamping
        {
            get { return _a1560.BurstDampDurationNs; }
            set
            {
                if (_a1560.BurstDampDurationNs == value) return;
                try
                {
                    _a1560.BurstDampDurationNs = value;
                }
                catch (Exception e)
                {
                }
            }
        }
        public int TransducerVoltage
        {
            get { return _a1560.PulseVoltage; }
            set
            {
                try
                {
                    _a1560.PulseVoltage = value;
                }
                catch (Exception e)
                {
                    // The notification below still fires after a failure, so the control snaps
                    // back to the device's actual voltage.
                    ExceptionOccured?.Invoke(e);
                }
                OnPropertyChanged("TransducerVoltage");
            }
        }

        /// <summary>
        /// Display captions for the visualization selector, keyed by the enum the controller uses.
        /// </summary>
        public Dictionary<VisualizationType, string> VisualizationTypes { get; } = new Dictionary<VisualizationType, string>
        {
            {VisualizationType.ASCAN, "A-Scan"},        
            {VisualizationType.CSCAN, "C-Scan"},        
            {VisualizationType.BSCAN, "B-Scan"},        
            {VisualizationType.H_T_PLOT, "Ap-p(t)"},        
            {VisualizationType.CORRECTION, "H(x)corr"},        
        };

        /// <summary>
        /// Passes straight through to MainLogicControllerModel without a notification of its own.
        /// </summary>
        public VisualizationType VisualizationType
        {
            get { return this.MainLogicControllerModel.VisualizationType; }
            set { MainLogicControllerModel.VisualizationType = value; }
        }

    #endregion

        /// <summary>
        /// Validation messages per property name. An empty list means the property's last write
        /// succeeded.
        /// </summary>
        private Dictionary<string, List<string>> _propErrors = new Dictionary<string, List<string>>();



        public MainViewModel()
        {
            this.ButtonClickRelayCommand = new RelayCommand<object>(this.SomeButtonPressedAction, this.CanExecuteSomeButton);
            // The stats timer starts 50 ms after construction and then repeats every 50 ms until
            // Dispose.
            refreshStatsTimer = new Timer(RefreshStats, null, 50, 50);
        }


        public bool A1560ControlsEnabled
        {
            // Null-safe, so the controls stay disabled until a connected device is assigned.
            get { return _a1560?.Connected == true; }
        }
        
        public bool TriggerControlsEnabled
        {
            get { return _triggerControllerModel?.Connected == true; }
        }
        
        public bool CorrectionControlsEnabled { get; set; }
        public bool PlotControlsEnabled { get; set; }

        private string _acousticInspectionDeviceIp;

        public string AcousticInspectionDeviceIp
        {
            get
            { return this._acousticInspectionDeviceIp; }
            set
            {
                // Trimmed before storing, so surrounding spaces never reach Connect. A null value
                // throws here. Every assignment triggers a reconnect, even when the address is
                // unchanged.
                this._acousticInspectionDeviceIp = value.Trim();
                OnPropertyChanged("AcousticInspectionDeviceIp");
                this.Reconnect();
            }
        }

        /// <summary>
        /// Connects to the stored address and then pulls every setting back into the view. Any
        /// exception from connecting or refreshing is caught and dropped, so callers see no error.
        /// </summary>
        public void Reconnect()
        {
            try
            {
                _a1560?.Connect(this._acousticInspectionDeviceIp);
                UpdateWidgets();

            }
            catch (Exception ee)
            {
            }

        }

        /// <summary>
        /// These Acquire* properties act as a radio group: each getter compares the device
        /// triggering mode with one TriggeringModeType value.
        /// </summary>
        public bool AcquireOnce
        {
            get {
                return this._a1560.TriggeringMode == (int)TriggeringModeType.Manual;
                        
            }
            set
            {
                // Manual mode stops acquisition and does not restart it. A single acquisition is
                // then started by the "Scan" command. Setting false changes nothing except
                // re-notifying the property.
                if (value)
                {
                    try
                    {
                        this._a1560.Stop();
                        this._a1560.TriggeringMode = (int)TriggeringModeType.Manual; // once
                    }
                    catch (Exception e) { }
                }
                OnPropertyChanged("AcquireOnce");
            }
        }
        
        public bool AcquireOnCtp
        {
            get
            {
                return this._a1560.TriggeringMode == (int)TriggeringModeType.Ctp;

            }
            set
            {
                // Unselecting is ignored; only selecting a mode acts. The device is stopped before
                // the mode changes, and MainLogicControllerModel.StartTake runs before the device
                // starts again. No notification is raised here; UpdateWidgets re-notifies all
                // modes.
                if (!value) return;
                try
                {
                    this._a1560.Stop();
                    this._a1560.TriggeringMode = (int)TriggeringModeType.Ctp; // on CTP
                    this.MainLogicControllerModel.StartTake();
                    this._a1560.Start();
                    
                }
                catch (Exception e) { }
            }
        }
        public bool AcquireOnTtl
        {
            get
            {
                return this._a1560.TriggeringMode == (int)TriggeringModeType.Pulse;

            }
            set
            {
                if (!value) return;
                try
                {
                    this._a1560.Stop();
                    this._a1560.TriggeringMode = (int)TriggeringModeType.Pulse; // on TTL
                    this.MainLogicControllerModel.StartTake();
                    this._a1560.Start();

                }
                catch (Exception e) { }
            }
        }
        public bool AcquireOnSync
        {
            get
            {
                return this._a1560.TriggeringMode == (int)TriggeringModeType.Slave;

            }
            set
            {
                if (!value) return;
                try
                {
                    this._a1560.Stop();
                    this._a1560.TriggeringMode = (int)TriggeringModeType.Slave; // on sync
                    this.MainLogicControllerModel.StartTake();
                    this._a1560.Start();

                }
                catch (Exception e) { }
            }
        }
        public bool AcquireOnEncoder
        {
            get
            {
                return this._a1560.TriggeringMode == (int)TriggeringModeType.Sensor;
                
            }
            set
            {
                if (!value) return;
                try
                {
                    this._a1560.Stop();
                    this._a1560.TriggeringMode = (int)TriggeringModeType.Sensor; // on encoder
                    this.MainLogicControllerModel.StartTake();
                    this._a1560.Start();

                }
                catch (Exception e) { }
            }
        }
        public bool AcquirePeriodically
        {
            get
            {
                return this._a1560.TriggeringMode == (int)TriggeringModeType.Timed;                
            }
            set
            {
                if (!value) return;
                try
                {
                    this._a1560.Stop();
                    this._a1560.TriggeringMode = (int)TriggeringModeType.Timed; // periodically
                    this.MainLogicControllerModel.StartTake();
                    this._a1560.Start();

                }
                catch (Exception e) { }
            }
        }

        public int Bitrate
        {
            get { return _a1560.CurrentBitRate; }
        }
        public string BitrateText
        {
            // Bytes per second divided by 1024² with two decimals. For example, 3145728 gives
            // "3.00 Mb/s", with the decimal separator taken from the current culture.
            get { return (_a1560.CurrentBitRate/(1024.0*1024.0)).ToString("F") + " Mb/s"; }
        }

        
        public int VectorRate
        {
            get { return _a1560.CurrentVectorRate; }
        }

        public double VectorMaxValue
        {
            get
            {
               // Without stats yet, an ADC value of 0 is converted into the current Y unit.
               return AscanUnits.FromAdcValue(VectorStats?.MaxPointValue ?? 0);
            }
        }
        public double EnvelopeMaxValue
        {
            get
            {
               return AscanUnits.FromAdcValue(VectorStats?.MaxEnvelopeValue ?? 0);
            }
        }



        public double VectorMaxOffset
        {
            get
            {
                // Converts a sample offset into the chosen X unit. When no stats exist, it uses
                // offset 0 and assumes 100 MHz sampling.
                return AscanUnitsHelper.FromSamples(VectorStats?.MaxPointOffset ?? 0,
                                                    AscanUnits.PlotXUnits, VectorStats?.SampleRateMhz ?? 100, AscanUnits.SpeedOfSoundMetersPerSec);
            }
        }
        public double EnvelopeMaxOffset
        {
            get
            {
                return AscanUnitsHelper.FromSamples(VectorStats?.MaxEnvelopeOffset ?? 0, 
                                                    AscanUnits.PlotXUnits, VectorStats?.SampleRateMhz ?? 100, AscanUnits.SpeedOfSoundMetersPerSec);
            }
        }
        

        public string VectorCTPText
        {
            get
            {
                // Formats the first three CTP words as eight-digit hex separated by colons, for
                // example {1, 255, 0} gives "00000001:000000FF:00000000". Ctp needs at least three
                // elements.
                if (VectorStats?.Ctp!= null)
                return $"{VectorStats.Ctp[0]:X8}:{VectorStats.Ctp[1]:X8}:{VectorStats.Ctp[2]:X8}";                
                return "";
            }
        }
        public event EventHandler ViewInput;


        public string VectorRateText
        {
            get { return _a1560.CurrentVectorRate + " Meas./s"; }
        }

        public string VectorNumText
        {
            get { return VectorStats == null ? "" : VectorStats.No.ToString(); }
        }

        public int CtpEmuPeriodUs
        {
            get { return _a1560.TriggeringIntervalUs; }
            set
            {
                try
                {
                    _a1560.TriggeringIntervalUs = value;
                }
                catch (Exception e)
                {
                }
                OnPropertyChanged("CtpEmuPeriodUs");
            }
        }

        public double CtpEmuFrequencyHz
        {
            // The interval is in microseconds, so 50000 µs reads as 20 Hz. An interval of 0 reads
            // as 0 Hz instead of dividing by zero.
            get { return _a1560.TriggeringIntervalUs == 0 ? 0.0 : (1000000.0 / _a1560.TriggeringIntervalUs); }
            set
            {
                try
                {
                    // Inverse conversion truncated to whole microseconds: 20 Hz becomes 50000 and
                    // 3 Hz becomes 333333. Both properties are notified because they share one
                    // device field.
                    _a1560.TriggeringIntervalUs = (int)(1000000.0 / value);
                }
                catch (Exception e)
                {
                }
                OnPropertyChanged("CtpEmuFrequencyHz");
                OnPropertyChanged("CtpEmuPeriodUs");
            }
        }

        public int Frequency
        {
            get { return _a1560.BurstFrequencyKhz; }
            set
            {
                try
                {
                    _a1560.BurstFrequencyKhz = value;
                }
                catch (Exception e)
                {
                }
                // Period is also notified so that both burst fields are re-read from the device
                // after either one is written.
                OnPropertyChanged("Frequency");
                OnPropertyChanged("Period");
            }
        }

        public int Period
        {
            get { return _a1560.BurstPeriodNs; }
            set
            {
                try
                {
                    _a1560.BurstPeriodNs = value;
                }
                catch (Exception e)
                {
                }
                OnPropertyChanged("Period");
                OnPropertyChanged("Frequency");
            }
        }


        public string ConnectionStatusText
        {
            get { return _a1560.Connected ? "Connected" : "Disconnected"; }                            
        }


        public int SamplingFrequency
        {
            get { return _a1560.SamplingFrequencyMhz; }
            set
            {
                // Read before the write so the gate can be rescaled by the ratio of new to old
                // rate. If the device rejects the value, the ratio is 1 and the gate is unchanged.
                var oldSampleFrequency = SamplingFrequency;
                try
                {
                    _a1560.SamplingFrequencyMhz = value;
                }
                catch
                {
                }
                // Keeps the gate at the same time position. Multiplying before dividing keeps
                // precision: a start of 500 samples at 100 MHz becomes 500 × 50 / 100 = 250 at 50
                // MHz.
                Gate.StartSamples = Gate.StartSamples*SamplingFrequency/oldSampleFrequency;
                Gate.EndSamples = Gate.EndSamples*SamplingFrequency/oldSampleFrequency;
                // The unit helper and the controller are updated after the gate, so both see the
                // rescaled sample positions.
                AscanUnits.SampleRateMhz = SamplingFrequency;
                AscanUnits = AscanUnits;
                MainLogicControllerModel.GateEnd = Gate.EndSamples;
                MainLogicControllerModel.GateStart = Gate.StartSamples;
            }
        }


        public string SamplingWidth
        {
            get { return _a1560.VectorLengthSamples.ToString(); }
            // Text input is parsed here. A parse failure is caught by TrySetParam and shown as a
            // validation error like a device rejection.
            set { TrySetParam("SamplingWidth", () => _a1560.VectorLengthSamples = int.Parse(value)); }
        }

        /// <summary>
        /// Clears old errors and raises ErrorsChanged before the write, so a stale message
        /// disappears even if the new write also fails. On failure it stores the exception message
        /// and skips PropertyChanged; on success it notifies propName. Func&lt;int&gt; fits because
        /// an assignment expression yields the assigned value.
        /// </summary>
        private void TrySetParam(string propName, Func<int> setterFunc)
        {
            _propErrors[propName] = new List<string>();
            RaiseErrorsChanged(propName);
            try
            {
                setterFunc();
            }
            catch (Exception e)
            {
                _propErrors[propName] = new List<string>(){e.Message};
                RaiseErrorsChanged(propName);
                return;
            }
            OnPropertyChanged(propName);
        }

        public int Gain
        {
            get { return _a1560.GainDb; }
            set
            {
                try
                {
                    _a1560.GainDb = value;
                }
                catch (Exception e)
                {
                }
                OnPropertyChanged("Gain");
            }
        }

        public int AveragingFactor
        {
            get { return _a1560.AveragingFactor; }
            set
            {
                try
                {
                    _a1560.AveragingFactor = value;
                }
                catch (Exception e)
                {
                }
                OnPropertyChanged("AveragingFactor");
            }
        }

        public int AveragingPeriodNs
        {
            get { return _a1560.AveragingPeriodNs; }
            set
            {
                try
                {
                    _a1560.AveragingPeriodNs = value;
                }
                catch (Exception e)
                {
                }
                OnPropertyChanged("AveragingPeriodNs");
            }
        }

        public int AveragingRandomValueNs
        {
            get { return _a1560.AveragingRandomValueNs; }
            set
            {
                try
                {
                    _a1560.AveragingRandomValueNs = value;
                }
                catch (Exception e)
                {
                }
                OnPropertyChanged("AveragingRandomValueNs");
            }
        }

        /// <summary>
        /// Commit any temporarily uncommitted widget data and update widgets
        /// </summary>
        public void UpdateWidgets()
        {
            // Order matters: SampleRateMhz is copied from the device before the gate is
            // re-notified, so gate values convert with the current rate.
            this.OnPropertyChanged("SamplingFrequencies");
            this.OnPropertyChanged(nameof(SamplingFrequency));
            AscanUnits.SampleRateMhz = SamplingFrequency;
            AscanUnits = AscanUnits;
            this.OnPropertyChanged(nameof(Gate));
            this.OnPropertyChanged("SamplingWidth");

            // Unit version 4 selects the HF filter list. The switch happens before FilterValue is
            // notified, so its getter indexes the right list.
            FilterValues = _a1560.UnitVersion == 4 ?
                FilterValuesHf :
                FilterValuesLf;
            this.OnPropertyChanged(nameof(FilterValues));

            this.OnPropertyChanged(nameof(Gain));
            this.OnPropertyChanged(nameof(NumberOfPeriods));
            this.OnPropertyChanged(nameof(Frequency));
            this.OnPropertyChanged(nameof(Period));
            this.OnPropertyChanged(nameof(TransducerType));

            this.TransducerVoltages = new List<int> { 20, 100, 200 };
            this.OnPropertyChanged(nameof(TransducerVoltages));
            this.OnPropertyChanged(nameof(TransducerVoltage));
            this.OnPropertyChanged("AcquireOnCtp");
            this.OnPropertyChanged("AcquireOnTtl");
            this.OnPropertyChanged("AcquireOnSync");
            this.OnPropertyChanged("AcquireOnEncoder");
            this.OnPropertyChanged("AcquireOnce");
            this.OnPropertyChanged("AcquirePeriodically");
            // A zero interval is replaced by 50000 µs (20 Hz) so the frequency field never shows 0
            // after a refresh.
            if (this.CtpEmuPeriodUs == 0)
            {
                this.CtpEmuPeriodUs = 50000;
            }
            this.OnPropertyChanged(nameof(CtpEmuPeriodUs));
            this.OnPropertyChanged(nameof(CtpEmuFrequencyHz));
            this.OnPropertyChanged(nameof(FilterValue));

            this.OnPropertyChanged(nameof(AveragingRandomValueNs));
            this.OnPropertyChanged(nameof(AveragingFactor));
            this.OnPropertyChanged(nameof(AveragingPeriodNs));
            this.OnPropertyChanged(nameof(TransducerDamping));
        }


        #region Commands
        /// <summary>
        /// Implementation a a command to do something when users clicks a specific button. Depending on how you set up things multiple widgets can get mapped to 
        /// same or different commands.
        /// </summary>
        private bool CanExecuteSomeButton(Object arg)
        {
            return true;
        }
        /// <summary>
        /// Dispatches on the string passed as the command parameter. Non-string parameters and
        /// unknown strings do nothing.
        /// </summary>
        private void SomeButtonPressedAction(Object obj)
        {
            if (obj is String)
            {
                String arg = (obj as String);

                switch (arg)
                {
                    case "Reconnect":
                        this.Reconnect();
                        break;
                    case "Scan":
                        try
                        {
                            // Only starts the device in Manual mode; the other modes are already
                            // running once selected. Errors are dropped.
                            if (_a1560.TriggeringMode == (int)TriggeringModeType.Manual)
                            {
                                _a1560?.Start();
                            }
                        }
                        catch (Exception e)
                        {
                        }
                        break;
                    case "Save":
                        MainLogicControllerModel.Save();
                        break;                        
                    case "ResetCTP":
                        TriggerControllerModel?.Reset();
                        break;
                    case "BuildCurve":
                        MainLogicControllerModel.TakeToCorrection(); 
                        break;
                    case "TestTgc":
                              // Loads a fixed two-point gain curve, 20 dB at 0 µs and 30 dB at 10
                              // µs, and switches TGC on. Exceptions from the device are not caught
                              // here.
                              List<TgcPoint> _tgcVarChartDotList = new List<TgcPoint>();

                              _tgcVarChartDotList.Add(new TgcPoint() { GainDb = 20, OffsetUs = 0 });
                              _tgcVarChartDotList.Add(new TgcPoint() { GainDb = 30, OffsetUs = 10 });
                        this._a1560.TgcCurve = _tgcVarChartDotList.ToArray();
                        this._a1560.TgcActive = true;


                        break;

                }
            }
        }
        #endregion

        public bool PlotCorrected
        {
            get { return MainLogicControllerModel.PlotCorrected; }
            set
            {
                MainLogicControllerModel.PlotCorrected = value;
                OnPropertyChanged("PlotCorrected");
            }
        }

        #region Trigger

        /// <summary>
        /// Selecting this clears IssuePeriodically, so the two flags stay mutually exclusive. The
        /// flags change even when no trigger controller is assigned, and no notification is raised.
        /// </summary>
        public bool IssueOnQei
        {
            get { return _issueOnQei; }
            set
            {
                if (!value) return;
                if (_triggerControllerModel != null)
                    _triggerControllerModel.TriggerMode = TriggerMode.QEI;
                _issuePeriodically = false;
                _issueOnQei = true;
            }
        }

        public bool IssuePeriodically
        {
            get { return _issuePeriodically; }
            set
            {
                if (!value) return;
                if (_triggerControllerModel != null)
                    _triggerControllerModel.TriggerMode = TriggerMode.Timed;
                _issueOnQei = false;
                _issuePeriodically = true;
            }
        }


        public UInt32 QeiIssueDivider
        {
            // Reads 0 and ignores writes while no trigger controller is assigned.
            get { return _triggerControllerModel?.QeiSkipPoints ?? 0; }
            set
            {
                if (_triggerControllerModel != null)
                    _triggerControllerModel.QeiSkipPoints = value;
            }
        }

        public UInt32 CtppIssuePeriodUs
        {
            get { return this._triggerControllerModel?.TimerPeriodUs ?? 0; }
            set
            {
                if(_triggerControllerModel !=null)
                this._triggerControllerModel.TimerPeriodUs = value;
            }
        }

        #endregion

        
        /// <summary>
        /// Shown in the current X unit but stored in samples. The setter converts, stores the value
        /// in Gate, and forwards it to the controller so processing uses the same gate.
        /// </summary>
        public double GateStart
        {
            get
            {
                return AscanUnits.FromSamples(Gate.StartSamples);
            }
            set { Gate.StartSamples = AscanUnits.ToSamples(value);
                MainLogicControllerModel.GateStart = Gate.StartSamples;
                OnPropertyChanged("GateStart");
                OnPropertyChanged("Gate");
            }
        }

        public double GateEnd
        {
            get
            {
                return AscanUnits.FromSamples(Gate.EndSamples);
            }
            set { Gate.EndSamples = AscanUnits.ToSamples(value);
                MainLogicControllerModel.GateEnd = Gate.EndSamples;
                OnPropertyChanged("GateEnd");
                OnPropertyChanged("Gate");
            }
        }

        /// <summary>
        /// Stored as an ADC value. Unlike the gate limits, the level is not forwarded to
        /// MainLogicControllerModel.
        /// </summary>
        public double GateLevel
        {
            get
            {
                return AscanUnits.FromAdcValue(Gate.LevelADC);
            }
            set { Gate.LevelADC = AscanUnits.ToAdcValue(value);
                OnPropertyChanged("GateLevel");
                OnPropertyChanged("Gate");
            }
        }


        public ITriggerController TriggerControllerModel
        {
            get { return _triggerControllerModel; }
            set
            {
                // The previous controller is disposed before the new one is stored, so an assigned
                // controller is owned by this view model.
                _triggerControllerModel?.Dispose();
                _triggerControllerModel = value;
            }
        }

        #region Misc Models

        public ScanLineNumberingProcessor PreProcessingControllerModel { get; set; }
        #endregion


        public IMainLogicController MainLogicControllerModel { get; set; }
        public ITriggerController _triggerControllerModel;
        public IA1560 _a1560 { set; get; }


        /// <summary>
        /// Stops the stats timer so no further notifications fire. The device and controllers are
        /// not disposed here.
        /// </summary>
        public override void Dispose()
        {
            refreshStatsTimer?.Dispose();
        }

        protected virtual void OnViewInput()
        {
            ViewInput?.Invoke(this, EventArgs.Empty);
        }
        #region INotifyDataErrorInfo;
        /// <summary>
        /// A null name returns null. An unknown name also yields null, because TryGetValue sets its
        /// out argument to null on a miss.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            List<string> errorsForName = new List<string>();
            if (propertyName != null)
            {
                _propErrors.TryGetValue(propertyName, out errorsForName);
                return errorsForName;
            }
            return null;
        }

        public bool HasErrors
        {
            get
            {
                // True as soon as any property has a non-empty error list. If enumerating the
                // dictionary throws, errors are assumed.
                try
                {
                    if (_propErrors.Values.FirstOrDefault(r =>r.Count >0 ) != null) {
                        return true;
                    }
                    return false;
                }
                catch { }
                return true;
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion

        public class Info
        {
            public event Action<AcousticInspectionVector> VectorToDisplay;
        }



    }
}
