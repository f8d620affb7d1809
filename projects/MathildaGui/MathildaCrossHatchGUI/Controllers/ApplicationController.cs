/*
 * Creates the device, processing, view and storage controllers and joins them through three
 * replaceable stages. Device vectors go to the post-processor, which feeds storage and the
 * visualization pre-processor. That stage feeds the visualization processor, whose output goes to
 * the main view and is also kept for Save. Changing the public properties swaps a stage, and each
 * Set method links the new stage to whichever neighbours already exist. Init must run before the
 * other members, since it creates the objects they use.
 */
using System;
using System.IO;
using A1560APICOM;
using AcousticInspectionDataTypes;
using MathildaCrossHatchGUI.Properties;
using MathildaCrossHatchGUI.ViewModels;

namespace MathildaCrossHatchGUI.Controllers
{
    public class ApplicationController : IDisposable, IMainLogicController
    {
        private ProcessingController _processingController;
        private ITriggerController _triggerController;
        private A1560 _acousticInspectionDevice;
        private MainViewController _mainViewController;
        private StorageController _storageController;

        /// <summary>
        /// These are the three stages, in data order: post-processor, visualization pre-processor,
        /// visualization processor.
        /// </summary>
        private IAcousticInspectionDataProcessor _collectedDataPostProcessor;
        private IAcousticInspectionDataProcessor _visualizationPreProcessor;
        private IAcousticInspectionDataProcessor _visualizationProcessor;

        /// <summary>
        /// The old stage is unhooked from its source and its listeners before it is disposed, so no
        /// event reaches a disposed stage. The new stage is then hooked into the same places.
        /// </summary>
        private void SetCollectedDataPostProcessor(IAcousticInspectionDataProcessor newProcessor)
        {
            if (_collectedDataPostProcessor != null)
            {
                if (_acousticInspectionDevice != null)
                    _acousticInspectionDevice.DataReceived -= _collectedDataPostProcessor.OnVectorIn;
                if (_storageController != null) _collectedDataPostProcessor.DataOut -= _storageController.OnDataReceived;

                if (_visualizationPreProcessor != null)
                    _collectedDataPostProcessor.DataOut -= _visualizationPreProcessor.OnDataIn;

                _collectedDataPostProcessor.Dispose();
            }

            _collectedDataPostProcessor = newProcessor;

            if (_acousticInspectionDevice != null)
                _acousticInspectionDevice.DataReceived += _collectedDataPostProcessor.OnVectorIn;
            if (_storageController != null) _collectedDataPostProcessor.DataOut += _storageController.OnDataReceived;

            if (_visualizationPreProcessor != null) _collectedDataPostProcessor.DataOut += _visualizationPreProcessor.OnDataIn;
        }

        /// <summary>
        /// This follows the same unhook, dispose and rehook order as SetCollectedDataPostProcessor,
        /// with the post-processor as its source and the visualization processor as its listener.
        /// </summary>
        private void SetVisualizationPreProcessor(IAcousticInspectionDataProcessor newProcessor)
        {
            if (_visualizationPreProcessor != null)
            {
                if (_collectedDataPostProcessor != null)
                    _collectedDataPostProcessor.DataOut -= _visualizationPreProcessor.OnDataIn;

                if (_visualizationProcessor != null)
                    _visualizationPreProcessor.DataOut -= _visualizationProcessor.OnDataIn;

                _visualizationPreProcessor.Dispose();
            }

            _visualizationPreProcessor = newProcessor;

            if (_collectedDataPostProcessor != null) _collectedDataPostProcessor.DataOut += _visualizationPreProcessor.OnDataIn;

            if (_visualizationProcessor != null) _visualizationPreProcessor.DataOut += _visualizationProcessor.OnDataIn;
        }

        private void SetVisualizationProcessor(IAcousticInspectionDataProcessor newProcessor)
        {
            if (_visualizationProcessor != null)
            {
                if (_mainViewController != null)
                    _visualizationProcessor.DataOut -= _mainViewController.OnReceived;

                // The handler that records _lastData is removed too, so a replaced stage can no
                // longer overwrite it.
                _visualizationProcessor.DataOut -= _visualizationProcessor_DataOut;

                if (_visualizationPreProcessor != null)
                    _visualizationPreProcessor.DataOut -= _visualizationProcessor.OnDataIn;

                _visualizationProcessor.Dispose();
            }

            _visualizationProcessor = newProcessor;

            if (_mainViewController != null) _visualizationProcessor.DataOut += _mainViewController.OnReceived;

            if (_visualizationPreProcessor != null) _visualizationPreProcessor.DataOut += _visualizationProcessor.OnDataIn;

            _visualizationProcessor.DataOut += _visualizationProcessor_DataOut;
        }

        private AcousticInspectionData _lastData;

        /// <summary>
        /// Keeps the most recent batch the visualization stage produced. Save reads it.
        /// </summary>
        private void _visualizationProcessor_DataOut(AcousticInspectionData data)
        {
            _lastData = data;
        }

        /// <summary>
        /// Объект к которому полюбому привязан основной интерфейс.
        /// </summary>
        public object MainWindowDataContext { get; private set; }

        public void Init()
        {
            // The presence of internal.txt in the working directory turns on developer mode. It
            // decides whether a trigger controller exists and enables the correction and plot
            // controls and RAM storage of received data.
            bool devmode = File.Exists("internal.txt");
            
            if (devmode)
                _triggerController = new TriggerController();

            _acousticInspectionDevice = new A1560();
            _processingController = new ProcessingController();
            _mainViewController = new MainViewController();
            _mainViewController.Settings = MathildaCrossHatchGUI.Properties.Settings.Default;
            _mainViewController.Init();
            _mainViewController.CorrectionControlsEnabled = devmode;
            _mainViewController.PlotControlsEnabled = devmode;
            _storageController = new StorageController();
            _storageController.ReceivedDataRamStorageEnabled = devmode;


            // The view gets this controller, the trigger controller (null outside developer mode)
            // and the device.
            _mainViewController.MainLogicControllerModel = this;
            _mainViewController.TriggerControllerModel = _triggerController;
            _mainViewController.AcousticInspectionDeviceModel = _acousticInspectionDevice;

            MainWindowDataContext = _mainViewController.MainViewDataContext;

            // These property assignments install the first stages. They come last so the device,
            // storage and view controllers already exist for the wiring. Each setter links to
            // stages already present, so their order does not leave a link missing.
            VisualizationType = VisualizationType.ASCAN;
            PlotCorrected = false;
            ScanLineNumberStampingEnabled = true;
        }

        public void Dispose()
        {
            _acousticInspectionDevice.Dispose();
            _mainViewController?.Dispose();
            _triggerController?.Dispose();
            _storageController?.Dispose();
            _collectedDataPostProcessor?.Dispose();
            _visualizationPreProcessor?.Dispose();
            _visualizationProcessor?.Dispose();

        }

        private bool _scanLineNumberStampingEnabled;
        public bool ScanLineNumberStampingEnabled
        {
            get => _scanLineNumberStampingEnabled;
            set
            {
                _scanLineNumberStampingEnabled = value;

                // Every assignment builds a new stage and disposes the old one, even when the
                // value has not changed.
                if (_scanLineNumberStampingEnabled)
                    SetCollectedDataPostProcessor(new ScanLineNumberingProcessor());
                else
                    SetCollectedDataPostProcessor(new TransparentAcousticInspectionDataProcessor());
            }
        }

        private bool _plotCorrected;
        public bool PlotCorrected
        {
            get => _plotCorrected;
            set
            {
                _plotCorrected = value;

                // The processor receives the processing controller's CorrectionCurve as it is at
                // this moment and keeps that reference. The curve built by TakeToCorrection is
                // stored in a separate field.
                if (_plotCorrected)
                    SetVisualizationPreProcessor(new CorrectionCurveApplyingProcessor(_processingController.CorrectionCurve));
                else
                    SetVisualizationPreProcessor(new TransparentAcousticInspectionDataProcessor());
            }
        }

        private VisualizationType _visualizationType;
        private CorrectionCurve _correctionCurve;
        private long _gateStart;
        private long _gateEnd;

        public long GateStart
        {
            get => _gateStart;
            // The value is pushed to the current stage only when it is a gate filter. Otherwise it
            // is applied when VisualizationType next creates one. The narrowing cast to int keeps
            // only the low 32 bits.
            set
            {
                _gateStart = value;
                if (_visualizationProcessor is GateAmplitudeFilteringProcessor h)
                    h.GateStart = (int) _gateStart;
            }
        }

        public long GateEnd
        {
            get => _gateEnd;
            set
            {
                _gateEnd = value;
                if (_visualizationProcessor is GateAmplitudeFilteringProcessor h)
                    h.GateEnd = (int) _gateEnd;
            }
        }

        public void TakeToCorrection()
        {
            // Builds the curve from the data held in RAM storage and shows it in the view.
            _correctionCurve = new CorrectionCurve(_storageController.RamData);
            _mainViewController.CorrectionCurve = _correctionCurve;
        }

        public void StartTake()
        {
            // Clears the RAM storage so the next take starts from empty.
            _storageController.ReceivedDataRamStorageClear();
        }

        public void Save()
        {
            // Nothing is written until a visualization batch has arrived. Only the first vector of
            // the last batch is saved; in gated modes that is a single amplitude.
            if (_lastData == null || _lastData[0] == null) return;

            string text = string.Join(";", _lastData[0].ToArray());

            string name =
                "Mathilda_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv ";
            // Files go to a Mathilda folder under the user's Personal folder, which is created
            // when it does not exist. The name carries a timestamp down to the second.
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Mathilda");
            Directory.CreateDirectory(path);
            File.WriteAllText(Path.Combine(path, name), text);
        }

        public VisualizationType VisualizationType
        {
            get => _visualizationType;
            set
            {
                _visualizationType = value;
                _mainViewController.VisualizationType = _visualizationType;
                // C-scan, B-scan and H-T plot all use a gate filter seeded with the current gate
                // values. A-scan passes data through. Correction drops live data and shows the
                // stored curve once, if there is one.
                switch (_visualizationType)
                {
                    case VisualizationType.CSCAN:
                        SetVisualizationProcessor(new GateAmplitudeFilteringProcessor() {GateStart = (int) _gateStart, GateEnd = (int) _gateEnd});
                        break;
                    case VisualizationType.ASCAN:
                        SetVisualizationProcessor(new TransparentAcousticInspectionDataProcessor());
                        break;
                    case VisualizationType.BSCAN:
                        SetVisualizationProcessor(new GateAmplitudeFilteringProcessor() {GateStart = (int) _gateStart, GateEnd = (int) _gateEnd});
                        break;
                    case VisualizationType.CORRECTION:
                        SetVisualizationProcessor(new IgnoringAcousticInspectionDataProcessor());
                        if (_correctionCurve != null)
                            _mainViewController.OnReceived(_correctionCurve.Data);
                        break;
                    case VisualizationType.H_T_PLOT:
                        SetVisualizationProcessor(new GateAmplitudeFilteringProcessor() { GateStart = (int)_gateStart, GateEnd = (int)_gateEnd });
                        break;
                    default:
                        // The field and the view are updated before this throw, so an unknown
                        // value still reaches them.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public void Start()
        {
            // The trigger controller exists only in developer mode. It always gets the configured
            // address but is initialised only when the UseTrigger setting is on.
            if (_triggerController != null)
            {
                _triggerController.Ip = MathildaCrossHatchGUI.Properties.Settings.Default.TriggerIp;
                if (MathildaCrossHatchGUI.Properties.Settings.Default.UseTrigger)
                    _triggerController.Init();
            }

            _mainViewController.Start();
        }
    }
}
