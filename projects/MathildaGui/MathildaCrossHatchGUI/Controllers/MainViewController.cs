/*
 * Drives the plot view models from incoming inspection data. OnReceived only queues each batch,
 * and the queue that Init creates and starts hands it to ProcessData, which refreshes the peak
 * statistics on a throttle and then draws an A-scan, H-t plot, B-scan or C-scan. The mode comes
 * from MainLogicControllerModel.VisualizationType. The drawn points go to whichever view model is
 * currently PlotViewModel, and a draw meant for the other kind of view model is dropped. Init must
 * run before OnReceived or any forwarding property, because it creates the view models and the
 * queue. Start and IP changes also need Settings to be assigned.
 */
#pragma warning disable 1591

namespace MathildaCrossHatchGUI.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using AcousticInspectionDataTypes;
    using OxyPlot;
    using Utilities;
    using ViewModels;

    public class MainViewController : IDisposable
    {
        /// <summary>
        /// Separates the caller of OnReceived from the drawing work, which runs when the queue
        /// hands a batch to ProcessData.
        /// </summary>
        private ProcessingQueue<AcousticInspectionData> _queue;
        private ViewModels.MainViewModel _mainViewModel;
        private ViewModels.AscanViewModel _ascanViewModel;
        private ViewModels.CscanViewModel _cscanViewModel;
        /// <summary>
        /// Maps position Ctp[1] to the first sample of the latest vector seen there, so a repeated
        /// position overwrites the older value.
        /// </summary>
        private Dictionary<int, int> _bScan = new Dictionary<int, int>();
        /// <summary>
        /// Accumulates vectors across calls until DrawCscan trims the oldest ones.
        /// </summary>
        private AcousticInspectionData _cScan = new AcousticInspectionData();
        /// <summary>
        /// One throttle shared by the A-scan, H-t plot and B-scan draws. A null value makes the
        /// next call draw at once.
        /// </summary>
        private Stopwatch _ascanUpdateStopwatch;
        private Stopwatch _ascanStatsUpdateStopwatch;
        public int HPlotSize { get; set; } = 2000;

        public int HPlotRefreshPeriodMilliseconds { get; set; } = 50;

        public int CscanRefreshPeriodMilliseconds { get; set; } = 500;

        public int AscanRefreshPeriodMilliseconds { get; set; } = 33; // ~30 fps

        public int AscanStatsRefreshPeriodMilliseconds { get; set; } = 250;


        /// <summary>
        /// A sliding window of HPlotSize averaged values, created on the first H-t plot draw.
        /// </summary>
        List<short> _hPlotVector;

        /// <summary>
        /// Integer running mean of sample 0 over the vectors received since the last plotted H-t
        /// point, and the count behind it.
        /// </summary>
        int _averageHplotValue;
        int _averageCount;

        public object MainViewDataContext { get; private set; }

        public event EventHandler ViewInput;

        /// <summary>
        /// These properties pass straight through to _mainViewModel, so using them before Init
        /// throws a NullReferenceException.
        /// </summary>
        public bool PlotControlsEnabled
        {
            get { return _mainViewModel.PlotControlsEnabled; }
            set { _mainViewModel.PlotControlsEnabled = value; }
        }

        public bool CorrectionControlsEnabled
        {
            get { return _mainViewModel.CorrectionControlsEnabled; }
            set { _mainViewModel.CorrectionControlsEnabled = value; }
        }

        public ITriggerController TriggerControllerModel
        {
            get { return _mainViewModel.TriggerControllerModel; }
            set { _mainViewModel.TriggerControllerModel = value; }
        }

        public A1560APICOM.IA1560 AcousticInspectionDeviceModel
        {
            get { return _mainViewModel._a1560; }
            set { _mainViewModel._a1560 = value; }
        }

        public void UpdateMainViewWidgets()
        {
            _mainViewModel.UpdateWidgets();
        }

        public ScanLineNumberingProcessor PreProcessingControllerModel
        {
            get { return _mainViewModel.PreProcessingControllerModel; }
            set { _mainViewModel.PreProcessingControllerModel = value; }
        }

        public IMainLogicController MainLogicControllerModel
        {
            get { return _mainViewModel.MainLogicControllerModel; }
            set { _mainViewModel.MainLogicControllerModel = value; }
        }

        /// <summary>
        /// Returns at once and does no drawing here. Init must already have created the queue.
        /// </summary>
        public void OnReceived(AcousticInspectionData data)
        {
            _queue.QueueData(data);
        }

        VisualizationType _visualizationType;

        private int _newPoints;

        /// <summary>
        /// Chooses which view model the plot shows: CSCAN uses the C-scan view model and every
        /// other mode shares the A-scan one. ProcessData dispatches on
        /// MainLogicControllerModel.VisualizationType, not on this property.
        /// </summary>
        public VisualizationType VisualizationType
        {
            get { return _visualizationType; }
            set
            {
                _visualizationType = value;
                switch (_visualizationType)
                {
#pragma warning disable 612
                    case VisualizationType.CSCAN:
#pragma warning restore 612
                        _mainViewModel.PlotViewModel = _cscanViewModel;
                        break;
                    default:
                        _mainViewModel.PlotViewModel = _ascanViewModel;
                        break;
                }
            }
        }

        private void ProcessData(AcousticInspectionData data)
        {
            // Statistics refresh at most once per AscanStatsRefreshPeriodMilliseconds, and on the
            // first batch because the stopwatch starts out null.
            if (_ascanStatsUpdateStopwatch == null ||
                _ascanStatsUpdateStopwatch.ElapsedMilliseconds >= AscanStatsRefreshPeriodMilliseconds)
            {
                _ascanStatsUpdateStopwatch = Stopwatch.StartNew();
                UpdateVectorStats(data);
            }

            switch (MainLogicControllerModel.VisualizationType)
            {
                case VisualizationType.ASCAN:
                    DrawAscans(data);
                    break;
                case VisualizationType.BSCAN:
                    DrawBscan(data);
                    break;
                case VisualizationType.CSCAN:
                    DrawCscan(data);
                    break;
                case VisualizationType.H_T_PLOT:
                    DrawHplot(data);
                    break;
                case VisualizationType.CORRECTION:
                    // Resetting the throttle and the position map on every batch makes each
                    // correction batch draw at once and show only its own points.
                    _ascanUpdateStopwatch = null;
                    _bScan = new Dictionary<int, int>();
                    DrawBscan(data);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void DrawAscans(AcousticInspectionData data)
        {
            // Batches that arrive inside the period are dropped, not buffered. With a 33 ms period
            // and batches every 10 ms, about one in four is drawn.
            if (_ascanUpdateStopwatch == null || _ascanUpdateStopwatch.ElapsedMilliseconds >= AscanRefreshPeriodMilliseconds)
            {
                _ascanUpdateStopwatch = Stopwatch.StartNew();
            }
            else
            {
                return;
            }

            // Only the first vector of the batch is plotted.
            PlotVector(data[0]);
        }

        /// <summary>
        /// X is the sample index and Y is the raw value. The list is assigned only when the current
        /// plot view model is an AscanViewModel.
        /// </summary>
        private void PlotVector(List<short> ascan)
        {
            List<DataPoint> dataPoints = new List<DataPoint>(ascan.Count);
            int index = 0;

            foreach (short s in ascan)
            {
                dataPoints.Add(new DataPoint(index++, s));
            }

            ViewModels.AscanViewModel viewModel = _mainViewModel.PlotViewModel as ViewModels.AscanViewModel;
            if (viewModel != null)
            {
                viewModel.DataPoints = dataPoints;
            }
        }

        public void DrawHplot(AcousticInspectionData data)
        {
            foreach (AcousticInspectionVector vector in data)
            {
                _averageCount++;
                // Integer running mean: with a mean of 10, a count that becomes 3 and a new value
                // of 20, the result is (10*2+20)/3 = 13. The averaging runs even when the draw
                // below is skipped, so each plotted point covers every vector since the previous
                // one.
                _averageHplotValue = (_averageHplotValue * (_averageCount - 1) + vector[0]) / _averageCount;
            }

            if (_ascanUpdateStopwatch == null || _ascanUpdateStopwatch.ElapsedMilliseconds >= HPlotRefreshPeriodMilliseconds)
            {
                _ascanUpdateStopwatch = Stopwatch.StartNew();
            }
            else
            {
                return;
            }

            // Filling the window with zeros makes the plot start as a flat line of HPlotSize
            // points. Changing HPlotSize after the first draw has no effect.
            if (_hPlotVector == null)
            {
                _hPlotVector = new List<short>(HPlotSize);
                for (int i = 0; i < _hPlotVector.Capacity; i++)
                {
                    _hPlotVector.Add(0);
                }
            }

            // Shifts the window left by one and discards the oldest value.
            for (int i = 1; i < _hPlotVector.Count; i++)
            {
                _hPlotVector[i - 1] = _hPlotVector[i];
            }

            _hPlotVector[_hPlotVector.Count - 1] = (short)_averageHplotValue;
            // Only the count is reset, but with a count of 1 the next mean becomes (old*0 + x)/1 =
            // x, so the old average is dropped.
            _averageCount = 0;

            PlotVector(_hPlotVector);
        }

        public void DrawBscan(AcousticInspectionData data)
        {
            if (CorrectionCurve != null)
            {
                // Correct changes the samples of these vectors in place before they are stored.
                CorrectionCurve.Correct(data);
            }

            // The foreach casts each element, so a vector of any other type throws
            // InvalidCastException.
            foreach (A1560V01AcousticInspectionVector vector in data)
            {
                _bScan[vector.Ctp[1]] = vector[0];
            } 

            // Uses the H-t plot period and the same stopwatch as the other modes. The map keeps
            // filling between draws.
            if (_ascanUpdateStopwatch == null || _ascanUpdateStopwatch.ElapsedMilliseconds >= HPlotRefreshPeriodMilliseconds)
            {
                _ascanUpdateStopwatch = Stopwatch.StartNew();
                // Points follow the dictionary's enumeration order and are not sorted by position.
                var dataPoints = new List<DataPoint>(_bScan.Count);
                foreach (KeyValuePair<int, int> pair in _bScan)
                {
                    dataPoints.Add(new DataPoint(pair.Key, pair.Value));
                }

                var viewModel = _mainViewModel.PlotViewModel as ViewModels.AscanViewModel;
                if (viewModel != null)
                {
                    viewModel.DataPoints = dataPoints;
                }
            }
        }

        /// <summary>
        /// Redraws once at least 1200 new vectors have arrived since the last redraw, and rebuilds
        /// the image from the whole buffer each time.
        /// </summary>
        public void DrawCscan(AcousticInspectionData data)
        {
            foreach (A1560V01AcousticInspectionVector vector in data)
            {
                _cScan.Add(vector);
                _newPoints++;
            }

            const int UpdateEveryNpoints = 1200;
            if (_newPoints >= UpdateEveryNpoints)
            {
                _newPoints = 0;

                var ctpMin = int.MaxValue;
                var ctpMax = Int32.MinValue;

                foreach (var vector in _cScan)
                {
                    var ctp = ((A1560V01AcousticInspectionVector)vector).Ctp[1];
                    if (ctp < ctpMin)
                    {
                        ctpMin = ctp;
                    }
                    if (ctp > ctpMax)
                    {
                        ctpMax = ctp;
                    }
                }

                const int Xdivider = 200;
                const int Ydivider = 1;

                // Each row covers Xdivider positions of Ctp[1]: with ctpMin 0 and ctpMax 999, y =
                // 999/200+1 = 5 rows.
                var y = (ctpMax - ctpMin) / Xdivider + 1;

                var result = new double[y,Xdivider];
                {
                    // The column advances every time Ctp[0] changes, because Ydivider is 1. ctp0
                    // starts at 0, so only leading vectors with Ctp[0] == 0 fall into column 0.
                    // Filling stops at 200 columns.
                    int xIndex = 0, ctp0 = 0;
                    foreach (A1560V01AcousticInspectionVector vector in _cScan)
                    {
                        int c0 = vector.Ctp[0];
                        if (ctp0 != c0)
                        {
                            ctp0 = c0;
                            if (ctp0%Ydivider == 0)
                            {
                                xIndex++;
                            }
                        }

                        if (xIndex >= Xdivider)
                        {
                            break;
                        }
                        var i = (vector.Ctp[1] - ctpMin)/Xdivider;
                        if (i >= y) continue;

                        // Rows are reversed, so the highest Ctp[1] bucket goes in row 0. Later
                        // vectors in the same cell overwrite earlier ones.
                        result[y - i - 1, xIndex] = vector[0];

                    }

                    // Keeps only the newest y*Xdivider vectors. With y = 5 and 1500 buffered,
                    // 1500/5 = 300 > 200, so 500 are removed. With 1004 buffered, the integer
                    // division gives 200 and nothing is trimmed.
                    if (_cScan.Count / y > Xdivider)
                    {
                        _cScan.RemoveRange(0, _cScan.Count - y * Xdivider);
                    }

                    var viewModel = _mainViewModel.PlotViewModel as ViewModels.CscanViewModel;
                    if (viewModel != null)
                    {
                        viewModel.Data = result;
                    }

                }
            }
        }

        /// <summary>
        /// Builds a new VectorStats for each vector and publishes it, so after the loop only the
        /// last vector's statistics remain visible.
        /// </summary>
        public void UpdateVectorStats(AcousticInspectionData data)
        {
            foreach (A1560V01AcousticInspectionVector vector in data)
            {
                VectorStats stats = new VectorStats
                {
                    SampleRateMhz = _mainViewModel.SamplingFrequency,
                    Gate = _mainViewModel.Gate,
                    MaxPointCalculated = _mainViewModel.PlotDisplayType == (int)PlotDisplayTypeEnum.MaxPoint ||
                                         _mainViewModel.PlotDisplayType == (int)PlotDisplayTypeEnum.Both,
                    MaxEnvelopeCalculated = _mainViewModel.PlotDisplayType == (int)PlotDisplayTypeEnum.MaxEnvelope ||
                                            _mainViewModel.PlotDisplayType == (int)PlotDisplayTypeEnum.Both
                };
                // Assigned after the initializer because the setter reads Gate and both flags when
                // it computes its results.
                stats.vector = vector;
                _ascanViewModel.Gate = _mainViewModel.Gate;
                _mainViewModel.VectorStats = stats;
                _ascanViewModel.VectorStats = stats;
            }

        }

        public CorrectionCurve CorrectionCurve { get; set; }

        public Properties.Settings Settings { get; set; }

        /// <summary>
        /// Starts with the C-scan view model as the plot. Calling it again rebuilds the view
        /// models, but the existing queue is kept.
        /// </summary>
        public void Init()
        {
            _mainViewModel = new ViewModels.MainViewModel();
            _ascanViewModel = new ViewModels.AscanViewModel();
            _cscanViewModel = new ViewModels.CscanViewModel();
            // Subscribed before PlotDisplayType and Gate are set, so any change notifications
            // those assignments raise reach the handler.
            _mainViewModel.PropertyChanged += _mainViewModel_PropertyChanged;
            _mainViewModel.PlotViewModel = _cscanViewModel;
            MainViewDataContext = _mainViewModel;
            _mainViewModel.PlotDisplayType = (int)PlotDisplayTypeEnum.Both;
            _mainViewModel.Gate = new Gate();
            _ascanViewModel.Gate = new Gate();

            if (_queue == null)
            {
                _queue = new ProcessingQueue<AcousticInspectionData>(-1, System.Threading.ThreadPriority.Normal, "Main View Controller Internal Queue");
                _queue.OnProcessData += ProcessData;
                // Starts the queue so that queued batches reach ProcessData.
                _queue.DoWork();
            }
        }

        /// <summary>
        /// Copies the selected main view model properties onto the A-scan view model. The IP is
        /// saved only when it differs from Settings.Ip, so the value copied in by Start does not
        /// trigger a save.
        /// </summary>
        private void _mainViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AscanUnits")
            {
                _ascanViewModel.AscanUnits = _mainViewModel.AscanUnits;
            }

            if (e.PropertyName == "PlotDisplayType")
            {
                _ascanViewModel.PlotDisplayType = _mainViewModel.PlotDisplayType;
            }

            if (e.PropertyName == "Gate")
            {
                _ascanViewModel.Gate = _mainViewModel.Gate;
            }
            if (e.PropertyName == "AcousticInspectionDeviceIp" && _mainViewModel.AcousticInspectionDeviceIp != Settings.Ip)
            {
                Settings.Ip = _mainViewModel.AcousticInspectionDeviceIp;
                Settings.Save();
            }
        }

        /// <summary>
        /// Unsubscribes before it stops and disposes. The null checks let a controller that never
        /// ran Init be disposed.
        /// </summary>
        public void Dispose()
        {
            if (_queue != null)
            {
                _queue.OnProcessData -= ProcessData;
            }
            _queue?.Stop();
            _queue?.Dispose();
            if (_mainViewModel != null)
            {
                _mainViewModel.PropertyChanged -= _mainViewModel_PropertyChanged;
            }
            _mainViewModel?.Dispose();
        }

        /// <summary>
        /// Pushes the saved IP into the view model. The change handler then finds it equal to
        /// Settings.Ip and does not save it again.
        /// </summary>
        public void Start()
        {
            _mainViewModel.AcousticInspectionDeviceIp = Settings.Ip;
        }
    }
}
