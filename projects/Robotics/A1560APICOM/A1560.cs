using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using A1560ProtoV01LL;
using AcousticInspectionDataTypes;
using Utilities;

namespace A1560APICOM
{
    /// <summary>
    /// Triggering mode
    /// </summary>
    public enum TriggeringModeType { Manual = 0, Timed, Ctp, Sensor, Slave, Pulse }

    /// <summary>
    /// Transducer type
    /// </summary>
    public enum TransducerTypes { Double = 0, Single, Off}

    /// <summary>
    /// Interface of the acquisition library exposed to COM
    /// </summary>
    [ComVisible(true)]
    [Guid("204C559C-87ED-4C2C-A16F-FCD3929D58C9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IA1560
    {
        /// <summary>
        /// Acquires connection to A1560 acquisition device
        /// </summary>
        /// <param name="ip">IP address of the acquisition device</param>
        [DispId(1)]
        void Connect(string ip);

        /// <summary>
        /// Starts acquisition
        /// </summary>
        [DispId(2)]
        void Start();

        /// <summary>
        /// Stops acquisition
        /// </summary>
        [DispId(3)]
        void Stop();

        /// <summary>
        /// Flushes the queues of the acquisition
        /// </summary>
        [DispId(4)]
        void Flush();

        /// <summary>
        /// Closes the connection to the acquisition device
        /// </summary>
        [DispId(5)]
        void Disconnect();

        /// <summary>
        /// Sets and reads triggering mode
        /// </summary>
        [DispId(6)]
        int TriggeringMode { get; set; }

        /// <summary>
        /// Sets or reads triggering interval
        /// </summary>
        [DispId(7)]
        int TriggeringIntervalUs { get; set; }
        
        /// <summary>
        /// Sets or reads the gain of the device
        /// </summary>
        [DispId(8)]
        int GainDb { get; set; }

        /// <summary>
        /// Sets or reads the input filter cut-off number
        /// </summary>
        [DispId(9)]
        int InputFilterNumber { get; set; }

        /// <summary>
        /// Sets or reads the sampling frequency
        /// </summary>
        [DispId(10)]
        int SamplingFrequencyMhz { get; set; }

        /// <summary>
        /// Sets or reads the length of the returned vector within the acquisition
        /// </summary>
        [DispId(11)]
        int VectorLengthSamples { get; set; }

        /// <summary>
        /// Sets or reads the signal averaging factor
        /// </summary>
        [DispId(12)]
        int AveragingFactor { get; set; }

        /// <summary>
        /// Sets or reads the averaging period of each sample
        /// </summary>
        [DispId(13)]
        int AveragingPeriodNs { get; set; }

        /// <summary>
        /// Sets or reads the averaging randomization of the gaussian distribution
        /// </summary>
        [DispId(14)]
        int AveragingRandomValueNs { get; set; }

        /// <summary>
        /// Sets or reads the voltage of the transducer pulse
        /// </summary>
        [DispId(15)]
        int PulseVoltage { get; set; }

        /// <summary>
        /// Sets or reads the frequency of the transducer pulse
        /// </summary>
        [DispId(16)]
        int BurstFrequencyKhz { get; set; }

        /// <summary>
        /// Alternatively set or reads the frequency of the transducer pulse
        /// </summary>
        [DispId(17)]
        int BurstPeriodNs { get; set; }

        /// <summary>
        /// Sets or reads the number of carrier wave cycles in the transducer pulse
        /// </summary>
        [DispId(18)]
        int BurstLengthNumber { get; set; }

        /// <summary>
        /// Sets or reads the damping duration of the transducer pulse
        /// </summary>
        [DispId(32)] 
        int BurstDampDurationNs { get; set; }

        /// <summary>
        /// Sets or reads the transducer connectivity mode
        /// </summary>
        [DispId(19)]
        int TransducerType { get; set; }

        /// <summary>
        /// Normal or inverse polarity mode of transducer pulse
        /// </summary>
        [DispId(33)]
        int TransducerMode { get; set; }

        /// <summary>
        /// Get the rate of data bits incoming from acquisition device
        /// </summary>
        [DispId(20)]
        int CurrentBitRate { get; }

        /// <summary>
        /// Get the rate of vectors per second incoming from acquisition device
        /// </summary>
        [DispId(21)]
        int CurrentVectorRate { get; }

        /// <summary>
        /// Get the device variant
        /// </summary>
        [DispId(22)]
        int UnitVersion { get; }

        /// <summary>
        /// Get the device protocol version
        /// </summary>
        [DispId(23)]
        int ProtocolVersion { get; }

        /// <summary>
        /// Get the connected state of the device
        /// </summary>
        [DispId(24)]
        bool Connected { get; }

        /// <summary>
        /// Set the time delay of the start of the TGC curve
        /// </summary>
        [DispId(25)]
        int TgcOffsetUs { get; set; }

        /// <summary>
        /// Combined get/set on-board TGC curve using an array
        /// </summary>
        [DispId(26)]
        TgcPoint[] TgcCurve { get; set; }

        /// <summary>
        /// get or set the on-board TGC application mode
        /// </summary>
        [DispId(27)]
        bool TgcActive { get; set; }

        /// <summary>
        /// Set a new IP for acquisition device
        /// </summary>
        /// <param name="newIp">The IP to be set</param>
        [DispId(28)]
        void SetNewIp(string newIp);

        /// <summary>
        /// Get/Set the high pass digital filter cut-off frequency in KHz. When value zero is set, the filter is deactivated.
        /// </summary>
        [DispId(29)]
        int DigitalFilterHiPassKhz { get; set; }

        /// <summary>
        /// Get/Set the low pass digital filter cut-off frequency in KHz. When value zero is set, the filter is deactivated.
        /// </summary>
        [DispId(30)]
        int DigitalFilterLoPassKhz { get; set; }

        /// <summary>
        /// Combined get/set hardware specific (native) TGC curve values of 131072 length
        /// </summary>
        [DispId(31)]
        int[] TgcRawCurve { get; set; }
    }

    /// <summary>
    /// Provides a way for the outside world to receive data
    /// </summary>
    [ComVisible(true)]
    [Guid("EA7C3DAE-E00E-402F-9E9F-FC73BD6E3DB7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IA1560Events
    {
        /// <summary>
        /// COM clients receive this through the class's DataReceived event. The event name and the
        /// delegate signature must keep matching this method, or clients stop receiving it.
        /// </summary>
        [DispId(1)]
        // ReSharper disable once MemberCanBeInternal
        void DataReceived(AcquisitionData data);
    }

    /// <summary>
    /// Implementation of the IA1560 within the A1560ApiCom library
    /// </summary>
    [ComVisible(true)]
    [Guid("67E54FBD-A34A-4404-BBBB-DDADC4376714")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IA1560Events))]
    [ProgId("A1560.API.1.0")]
    public class A1560:IA1560
    {
        // ReSharper disable once InconsistentNaming
        /// <summary>
        /// A <b>very important</b> constant used by any of the API systems to determine if an API call which returns an
        /// integer was successful.
        /// </summary>
        public const int Ok = 0;

        /// <summary>
        /// The exact value of digital count which corresponds to 0 Volt for 12-bit DAC
        /// </summary>
        public const int tgc0VoltsValue = 8200;

        /// <summary>
        /// The exact value of digital count which corresponds to 6.928 Volt for 12-bit DAC
        /// </summary>
        public const int tgcHalfRangeValue = 6928;

        /// <summary>
        /// The exact value of digital count which corresponds to 0 dB acquisition device gain
        /// </summary>
        public const int tgc0DbValue = 15128;

        /// <summary>
        /// The exact value of digital count which corresponds to 40 dB acquisition device gain
        /// </summary>
        public const int tgc40DbValue = 1272;

        /// <summary>
        /// The length of the TGC full-length curve in raw points
        /// </summary>
        public const int tgcPointsCount = 131072;

        /// <summary>
        /// The instance of the low level API class
        /// </summary>
        private A1560ProtoV01Ll _a1560;

        /// <summary>
        /// Incoming queue for received data
        /// </summary>
        private ProcessingQueue<AcousticInspectionData> _receivedDataQueue;

        /// <summary>
        /// Object holding received data in <c>AcquisitionData</c> implementation of <c>IAcquisitionData</c> interface
        /// </summary>
        public delegate void DataReceivedDelegate(AcquisitionData data);

        /// <summary>
        /// An event generated by the API to provide received data to the external world
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public event DataReceivedDelegate DataReceived;

        public short[] TestArray { get; } = { 5, 6, 7 };

        /// <summary>
        /// Processes data which was sent to the incoming queue by low level library and redirects it to the external world client
        /// </summary>
        /// <param name="data">The received and processed by low level library data</param>
        private void OnAcousticInspectionDataReceived(AcousticInspectionData data)
        {
            // This runs on the low-level receive thread, whose next read waits until it returns.
            // Queuing the packet means client handlers run from OnProcessData, which the queue
            // calls, and not on that thread.
            _receivedDataQueue.QueueData(data);
        }

        /// <summary>
        /// Send the processed data items one-by-one to the external world consumer of the <c>DataReceived</c> event
        /// </summary>
        /// <param name="data">The acousting inspection data packet</param>
        private void OnProcessData(AcousticInspectionData data)
        {
            // Items that are not A1560 vectors are skipped. Each vector raises its own event.
            foreach (var item in data)
            {
                if (!(item is A1560V01AcousticInspectionVector flawVect)) continue;

                // With no subscriber, the rest of the packet is dropped rather than kept for a
                // later subscriber.
                if (DataReceived == null)
                    return;
                DataReceived(new AcquisitionData(flawVect));
            }
        }

        /// <summary>
        /// Next fields are copies of the acquisition device parameters
        /// </summary>
        // ReSharper disable once InconsistentNaming
        private bool _running;
        /// <summary>
        /// These are cached device values: getters return them without talking to the device.
        /// Connect fills them, and each setter refreshes its own value, mostly by reading the
        /// device back.
        /// </summary>
        private TriggeringModeType _mode;
        private int _pulseFrequencyKhz;
        private int _samplingFrequencyMhz;
        private int _triggeringIntervalUs;
        private int _samplesPerAscan;
        private int _averagingRandIntervalNs;
        private int _burstLengthNumber;
        private int _inputGainDb;
        private bool _tgcActive;
        /// <summary>
        /// Both start as empty arrays, so the getters never return null before the first set.
        /// </summary>
        private TgcPoint[] _tgcCurve = new TgcPoint[0];
        private int[] _tgcRawCurve = new int[0];
        private int _averagingFactor;
        private int _averagingConstIntervalNs;
        private int _transducerVoltage;
        private int _inputFilterNumber;
        private int _deviceVariant;
        private int _protocolVersion;
        private int _transducerType;
        private int _burstDampDurationNs;
        private int _transducerMode;

        /// <summary>
        /// Reads certain acquisition device parameters and copies their values into local variables
        /// </summary>
        private void ReadAllPropsFromHardware()
        {
            // Does nothing before Connect. ExceptUnconnected is not used here.
            if (_a1560 == null)
                return;
            _deviceVariant = _a1560.HardwareVersion.Read();
            _protocolVersion = _a1560.ProtocolVersion.Read();
            // The overall gain is stored as the sum of the two stages, the inverse of the split in
            // GainDb (coarse 40 + fine 15 = 55).
            _inputGainDb = _a1560.CoarseGainDb.Read() + _a1560.FineGainDb.Read();
            _tgcActive = (_a1560.TgcMode.Read() == 1);
            _inputFilterNumber = _a1560.HiPassFilterNo.Read();
            _samplesPerAscan = _a1560.AscanSamples.Read();
            _samplingFrequencyMhz = _a1560.SamplingFrequencyMhz.Read();
            _averagingFactor = _a1560.AccumulationsCount.Read();
            _averagingConstIntervalNs = _a1560.AccumulationsMeasuringIntervalNs.Read();
            _averagingRandIntervalNs = _a1560.AccumulationsMeasuringIntervalRandomizationNs.Read();
            _triggeringIntervalUs = _a1560.MeasuringIntervalUs.Read();
            // IS_SLAVE 0 means Slave, as the TriggeringMode setter writes it. Manual is never
            // derived here: it writes the same IS_SLAVE 1 as the other modes, so a device left in
            // Manual reads back as whatever SYNC_SOURCE holds.
            if (_a1560.IsSlave.Read() == 0)
            {
                _mode = TriggeringModeType.Slave;
            }
            else
            {
                // A SYNC_SOURCE value outside 0–3 leaves _mode unchanged.
                switch (_a1560.SynchronizationSource.Read())
                {
                    // These numbers must match the ones the TriggeringMode setter writes (0 Timed,
                    // 1 Ctp, 2 Sensor, 3 Pulse).
                    case 0:
                        _mode = TriggeringModeType.Timed;
                        break;
                    case 2:
                        _mode = TriggeringModeType.Sensor;
                        break;
                    case 1:
                        _mode = TriggeringModeType.Ctp;
                        break;
                    case 3:
                        _mode = TriggeringModeType.Pulse;
                        break;
                }
            }

            _transducerVoltage = _a1560.PulseAmplitudeVpp.Read();
            _burstLengthNumber = _a1560.PulseDurationHalfCycles.Read();
            _burstDampDurationNs = _a1560.PulseDampDurationNs.Read();
            _pulseFrequencyKhz = _a1560.PulseFrequencyKhz.Read();
            // A disabled pulse reads as Off. Otherwise RXTX_COMBINED 0 or 1 maps directly to
            // Double or Single.
            _transducerType = (_a1560.PulseEnabled.Read() == 0) ? (int)TransducerTypes.Off : _a1560.RxTxCombined.Read();
            _transducerMode = _a1560.PulseInverted.Read();
        }

        /// <summary>
        /// check if acquisition is running and throw exception if it is
        /// </summary>
        private void ExceptRunning()
        {
            // Only Start sets _running, and only in a non-Manual mode. Stop clears it.
            if (_running)
                throw new InvalidOperationException("Requested action is possible only when acquisition is stopped");
        }

        /// <summary>
        /// check if connection is established and throw exception if not
        /// </summary>
        private void ExceptUnconnected()
        {
            if (_a1560 == null)
                throw new InvalidOperationException("Connection to device was not established");
        }

        /// <summary>
        /// Ensures that the driver instance is connected to the acquisition device
        /// </summary>
        /// <param name="ip">Device IP</param>
        public void Connect(string ip)
        {
            // A repeated Connect first releases the previous device and queue.
            Disconnect();

            // The queue and the subscription must exist before Init, because Init starts the
            // receive thread. A frame arriving earlier would reach a null queue.
            _receivedDataQueue =
                new ProcessingQueue<AcousticInspectionData>(-1, ThreadPriority.Normal, "_ReceivedDataQueue");
            _receivedDataQueue.OnProcessData += OnProcessData;
            _receivedDataQueue.DoWork();

            _a1560 = new A1560ProtoV01Ll();
            _a1560.DataReceived += OnAcousticInspectionDataReceived;
            try
            {
                _a1560.Init(ip);
            }
            catch (Exception)
            {
                // Tears down the half-made device and the queue, leaving _a1560 null so the object
                // reads as not connected.
                Disconnect();
                throw;
            }

            try
            {
                _a1560.DebugUart.Write(0); // Disable debug
                _a1560.AscansPerAcknowledge.Write(0);
                // Fills the cache from the device, so getters reflect its current state rather
                // than defaults.
                ReadAllPropsFromHardware();
            }
            catch (Exception)
            {
                // Failures in this block are rethrown without Disconnect, so _a1560 stays set.
                throw;
            }
        }

        /// <summary>
        /// Starts acquisition
        /// </summary>
        public void Start()
        {
            ExceptUnconnected();

            // Manual mode takes one A-scan per Start call and does not set _running, so setters
            // guarded by ExceptRunning stay usable.
            if (_mode == TriggeringModeType.Manual)
            {
                _a1560.Once();
            }
            else
            {
                _a1560.Start();
                _running = true;
            }
        }

        /// <summary>
        /// Stops acquisition
        /// </summary>
        public void Stop()
        {
            ExceptUnconnected();
            // Sends RUN 0 even in Manual mode or when acquisition is not running.
            _a1560.Stop();
            _running = false;
        }

        /// <summary>
        /// Flushes the queues of the acquisition
        /// </summary>
        public void Flush()
        {
            ExceptUnconnected();
            // The device memory is cleaned first, then the host queue is emptied. Packets already
            // queued are discarded, not delivered.
            _a1560?.CleanMemory();
            _receivedDataQueue?.ClearQueue();
        }

        /// <summary>
        /// Terminates the communication with the acquisition device
        /// </summary>
        public void Disconnect()
        {
            // Connect creates both the device and the queue, so the queue is torn down only
            // together with the device. A second call does nothing.
            if (_a1560 != null)
            {
                // Unhooked before Dispose, so frames read while closing are not pushed into a
                // queue that is being stopped.
                _a1560.DataReceived -= OnAcousticInspectionDataReceived;
                _a1560.Dispose();
                // ExceptUnconnected and Connected both treat null as disconnected.
                _a1560 = null;

                _receivedDataQueue.Stop();
                _receivedDataQueue.OnProcessData -= OnProcessData;
                _receivedDataQueue.Dispose();
                _receivedDataQueue = null;
            }
        }

        /// <summary>
        /// Changes the IP of acquisition device
        /// </summary>
        /// <param name="newIp">New device IP</param>
        public void SetNewIp(string newIp)
        {
            ExceptUnconnected();
            _a1560?.ReprogramIp(newIp);
        }

        /// <summary>
        /// Reads/writes the triggering mode
        /// </summary>
        public int TriggeringMode
        {
            get => (int)_mode;
            set
            {
                ExceptUnconnected();
                ExceptRunning();
                // The cast accepts any int. Values outside the enum reach the default branch and
                // throw before anything is written.
                var mode = (TriggeringModeType)value;
                switch (mode)
                {
                    // Manual only sets IS_SLAVE. SYNC_SOURCE keeps its previous value, and Start
                    // then sends ONCE instead of RUN.
                    case TriggeringModeType.Manual:
                        _a1560.IsSlave.Write(1);
                        break;
                    case TriggeringModeType.Timed:
                        _a1560.IsSlave.Write(1);
                        _a1560.SynchronizationSource.Write(0);
                        // Reuses the cached interval. The check keeps a value below the device
                        // minimum of 100 from being written.
                        if (TriggeringIntervalUs >= 100)
                            _a1560.MeasuringIntervalUs.Write(TriggeringIntervalUs);
                        break;
                    case TriggeringModeType.Ctp:
                        _a1560.IsSlave.Write(1);
                        _a1560.SynchronizationSource.Write(1);
                        break;
                    case TriggeringModeType.Sensor:
                        _a1560.IsSlave.Write(1);
                        _a1560.SynchronizationSource.Write(2);
                        break;
                    case TriggeringModeType.Pulse:
                        _a1560.IsSlave.Write(1);
                        _a1560.SynchronizationSource.Write(3);
                        break;
                    case TriggeringModeType.Slave:
                        _a1560.IsSlave.Write(0);
                        // Slave writes 100 µs to the device without changing
                        // _triggeringIntervalUs, so the getter keeps reporting the earlier
                        // interval.
                        _a1560.MeasuringIntervalUs.Write(100);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(TriggeringMode));
                }
                // Updated only after all writes succeed. A failing write keeps the old mode cached
                // even if IS_SLAVE has already changed.
                _mode = mode;
            }
        }
        
        /// <summary>
        /// Set/get the triggering interval in microseconds. The value cannot be smaller than 100 microseconds.
        /// </summary>
        public int TriggeringIntervalUs
        {
            get => _triggeringIntervalUs;
            set
            {
                ExceptUnconnected();
                // 100 µs is also the lower bound of MEAS_INTERVAL_US. This setter is not blocked
                // while running.
                if(value< 100)
                    throw new ArgumentOutOfRangeException(nameof(TriggeringIntervalUs));

                // Outside Timed mode the value is only cached. Switching to Timed writes it at
                // that point.
                if (_mode == TriggeringModeType.Timed)
                    _a1560.MeasuringIntervalUs.Write(value);
                
                // Cached as requested, not read back.
                _triggeringIntervalUs = value;
            }
        }

        /// <summary>
        /// Set/get the overall device gain in dB
        /// </summary>
        public int GainDb
        {
            get => _inputGainDb;
            set
            {
                ExceptUnconnected();
                var coarseGain = 0;

                // Clamped to −20…80 dB. The coarse stage takes the largest of −20, 0, 20, 40 not
                // above the value, and the fine stage takes the remainder. Examples: 55 → 40 + 15,
                // 19 → 0 + 19, −5 → −20 + 15, 80 → 40 + 40. Fine therefore stays within 0…40.
                if (value < -20) value = -20;
                if (value > 80) value = 80;
                if (value < 0) coarseGain = -20;
                if (value >= 20) coarseGain = 20;
                if (value >= 40) coarseGain = 40;
                var fineGain = value - coarseGain;
                _a1560.FineGainDb.Write(fineGain);
                _a1560.CoarseGainDb.Write(coarseGain);
                // Cached from the device, so an adjusted write shows in the getter.
                _inputGainDb = _a1560.CoarseGainDb.Read() + _a1560.FineGainDb.Read();
            }
        }

        /// <summary>
        /// Set/get sensitivity filter number
        /// </summary>
        public int InputFilterNumber
        {
            get => _inputFilterNumber;
            set
            {
                ExceptUnconnected();
                _a1560.HiPassFilterNo.Write(value);
                // Read back, as most setters here do, so the cache holds what the device accepted.
                _inputFilterNumber = _a1560.HiPassFilterNo.Read();
            }
        }

        /// <summary>
        /// Set/get device sampling frequency
        /// </summary>
        public int SamplingFrequencyMhz
        {
            get => _samplingFrequencyMhz;
            set
            {
                ExceptUnconnected();
                _a1560.SamplingFrequencyMhz.Write(value);
                _samplingFrequencyMhz = _a1560.SamplingFrequencyMhz.Read();
            }
        }

        /// <summary>
        /// Set/get vector length in samples
        /// </summary>
        public int VectorLengthSamples
        {
            get => _samplesPerAscan;
            set
            {
                ExceptUnconnected();
                // Blocked while running: the receive thread sizes each incoming frame from
                // ASCAN_SAMPLES.
                ExceptRunning();
                _a1560.AscanSamples.Write(value);
                _samplesPerAscan = _a1560.AscanSamples.Read();
            }
        }

        /// <summary>
        /// Set/get signal averaging factor of a single sample (ADC point)
        /// </summary>
        public int AveragingFactor
        {
            get => _averagingFactor;
            set
            {
                ExceptUnconnected();
                _a1560.AccumulationsCount.Write(value);
                // Cached as requested, without the read-back the neighbouring setters do.
                _averagingFactor = value;
            }
        }

        /// <summary>
        /// Set/get each sample averaging duration in nanoseconds
        /// </summary>
        public int AveragingPeriodNs
        {
            get => _averagingConstIntervalNs;
            set
            {
                ExceptUnconnected();
                _a1560.AccumulationsMeasuringIntervalNs.Write(value);
                _averagingConstIntervalNs = _a1560.AccumulationsMeasuringIntervalNs.Read();
            }
        }

        /// <summary>
        /// Set or get the average frequency randomization in nanoseconds
        /// </summary>
        public int AveragingRandomValueNs
        {
            get => _averagingRandIntervalNs;
            set
            {
                ExceptUnconnected();
                _a1560.AccumulationsMeasuringIntervalRandomizationNs.Write(value);
                _averagingRandIntervalNs = _a1560.AccumulationsMeasuringIntervalRandomizationNs.Read();
            }
        }

        /// <summary>
        /// Set or get the transducer signal pulse peak-to-peak voltage
        /// </summary>
        public int PulseVoltage
        {
            get => _transducerVoltage;
            set
            {
                ExceptUnconnected();
                _a1560.PulseAmplitudeVpp.Write(value);
                // Every set blocks the caller for a full second before the voltage is read back.
                Thread.Sleep(1000);
                _transducerVoltage = _a1560.PulseAmplitudeVpp.Read();
            }
        }

        /// <summary>
        /// Set or get the burst frequency in KHz
        /// </summary>
        public int BurstFrequencyKhz
        {
            get => _pulseFrequencyKhz;
            set
            {
                ExceptUnconnected();
                _a1560.PulseFrequencyKhz.Write(value);
                _pulseFrequencyKhz = _a1560.PulseFrequencyKhz.Read();
            }
        }

        /// <summary>
        /// Set or get the burst duration in nanoseconds
        /// </summary>
        public int BurstPeriodNs
        {
            // Period in ns from frequency in kHz is 1,000,000 / kHz, truncated: 5000 kHz → 200 ns,
            // 3000 kHz → 333 ns. Reads 0 when the frequency is 0.
            get => (BurstFrequencyKhz == 0) ? 0 : 1000000 / BurstFrequencyKhz;
            set
            {
                // Zero would divide by zero below. Other values go through BurstFrequencyKhz,
                // which does the connection check. For example, 300 ns → 3333 kHz, which reads
                // back as 300 ns. Periods above 1,000,000 ns give 0 kHz.
                if(value == 0)
                    throw new ArgumentOutOfRangeException(nameof(BurstPeriodNs));
                BurstFrequencyKhz = 1000000 / value;
            }
        }

        /// <summary>
        /// Set or get the burst signal length (or number of carrier wave cycles)
        /// </summary>
        public int BurstLengthNumber
        {
            get => _burstLengthNumber;
            set
            {
                ExceptUnconnected();
                // The count goes to PULSE_HALF_CYCLES unchanged (device range 1–64).
                _a1560.PulseDurationHalfCycles.Write(value);
                _burstLengthNumber = _a1560.PulseDurationHalfCycles.Read();
            }
        }

        /// <summary>
        /// Set or get the duration of the burst electric scenario
        /// </summary>
        public int BurstDampDurationNs
        {
            get => _burstDampDurationNs;
            set
            {
                ExceptUnconnected();
                _a1560.PulseDampDurationNs.Write(value);
                _burstDampDurationNs = _a1560.PulseDampDurationNs.Read();
            }
        }

        /// <summary>
        /// Set or get the phase of the transducer pulse
        /// </summary>
        public int TransducerMode
        {
            get => _transducerMode;
            set
            {
                ExceptUnconnected();
                _a1560.PulseInverted.Write(value);
                _transducerMode = _a1560.PulseInverted.Read();
            }
        }

        /// <summary>
        /// Set or get the transducer connectivity type
        /// </summary>
        public int TransducerType
        {
            get => _transducerType;
            set
            {
                ExceptUnconnected();
                // Off only disables the pulse and leaves RXTX_COMBINED as it was. Double (0) and
                // Single (1) are written to RXTX_COMBINED before the pulse is enabled. Values
                // above 2 are not checked here.
                if(value == (int)TransducerTypes.Off)
                    _a1560.PulseEnabled.Write(0);
                else
                {
                    _a1560.RxTxCombined.Write(value);
                    _a1560.PulseEnabled.Write(1);
                }
                // Same derivation as in ReadAllPropsFromHardware.
                _transducerType = (_a1560.PulseEnabled.Read() == 0) ? (int)TransducerTypes.Off : _a1560.RxTxCombined.Read();
            }
        }

        /// <summary>
        /// Get the real-time incoming data bit rate
        /// </summary>
        public int CurrentBitRate => _a1560?.IncomingDataBitRate ?? 0;

        /// <summary>
        /// Get the real-time acquisition rate in Vectors/second
        /// </summary>
        public int CurrentVectorRate => _a1560?.IncomingVectorRate ?? 0;

        /// <summary>
        /// Get the acquisition device version
        /// </summary>
        public int UnitVersion => _deviceVariant;

        /// <summary>
        /// Get the communication protocol version with the acquisition device
        /// </summary>
        public int ProtocolVersion => _protocolVersion;

        /// <summary>
        /// Get the connectivity status
        /// </summary>
        public bool Connected => _a1560?.Connected ?? false;

        /// <summary>
        /// Set or get the time delay of the TGC curve on-board of the API
        /// </summary>
        public int TgcOffsetUs { get; set; }

        /// <summary>
        /// Get and set real values of software TGC curve defined by array of points with time and gain dBs
        /// </summary>
        public TgcPoint[] TgcCurve
        {
            get => _tgcCurve;
            set
            {
                // The curve is stored before the connection check, so a set while disconnected
                // keeps it and still throws.
                _tgcCurve = value;
                ExceptUnconnected();

                // Converts using the cached sampling frequency and uploads through TgcRawCurve. A
                // later SamplingFrequencyMhz change does not recompute the curve.
                TgcRawCurve = CalculateRawCurve(TgcCurve, SamplingFrequencyMhz, GainDb);
            }
        }

        /// <summary>
        /// Pre-calculate the full-length array of TGC
        /// </summary>
        /// <param name="tgcCurve">The reference user TGC curve</param>
        /// <param name="samplingFrequencyMhz">The sampling frequency of the acquisition</param>
        /// <param name="gainDb">The gain of the acquisition</param>
        /// <returns></returns>
        private int[] CalculateRawCurve(TgcPoint[] tgcCurve, int samplingFrequencyMhz, int gainDb)
        {

            // Always the full 131072 entries, independent of VectorLengthSamples.
            var rawCurve = new int[tgcPointsCount];

            var interpolationCache = new SortedDictionary<int, int>();

            foreach (var pt in _tgcCurve)
            {
                // Microseconds × MHz gives the sample index: 10 µs at 100 MHz → 1000.
                var arrayIndex = pt.OffsetUs * samplingFrequencyMhz;
                // Maps 0…40 dB onto 15128…1272, at 13856 counts per 40 dB. So 0 dB → 15128, 10 dB
                // → 11664, 20 dB → 8200, 40 dB → 1272; counts fall as gain rises.
                var intVal = (int) (tgc0DbValue - pt.GainDb * tgcHalfRangeValue*2 / 40);

                // A single point outside the buffer or outside 0…40 dB fails the whole conversion,
                // and nothing is uploaded.
                if (arrayIndex < 0 || arrayIndex >= tgcPointsCount)
                    throw new ArgumentOutOfRangeException();

                if (intVal < tgc40DbValue || intVal > tgc0DbValue)
                    throw new ArgumentOutOfRangeException();

                // Points are sorted by index whatever the input order. When two points land on the
                // same index, the later one wins.
                interpolationCache[arrayIndex] = intVal;
            }

            // linear between the points, the first point's value before it and the last one's after it
            int lastIndex = -1, lastValue = 0;
            foreach (var kvp in interpolationCache)
            {
                // The integer interpolation stays within int range: the value difference is at
                // most 13856 and the distance at most 131071, a product of about 1.82e9. Example:
                // 0 → 15128 and 1000 → 1272 give 8200 at index 500.
                for (var i = lastIndex + 1; i <= kvp.Key; i++)
                    rawCurve[i] = lastIndex < 0 ? kvp.Value : lastValue + (kvp.Value - lastValue) * (i - lastIndex) / (kvp.Key - lastIndex);
                lastIndex = kvp.Key;
                lastValue = kvp.Value;
            }
            // With no points both loops above do nothing, and every entry becomes 0.
            for (var i = lastIndex + 1; i < tgcPointsCount; i++)
                rawCurve[i] = lastValue;

            return rawCurve;
        }

        /// <summary>
        /// Get and set the full-range (131.072 points) TGC of the device in device-native format
        /// </summary>
        public int[] TgcRawCurve
        {
            get => _tgcRawCurve;
            set
            {
                ExceptUnconnected();
                // Stored before the upload, so a failed upload still leaves the new array in the
                // getter. The length is not checked here.
                _tgcRawCurve = value;

                // The upload runs with ASCAN_SAMPLES set to 131072, one TGC point per sample. The
                // previous length is saved so it can be restored.
                var srcLen = _a1560.AscanSamples.Read();

                _a1560.AscanSamples.Write(tgcPointsCount);
                try
                {
                    _a1560.UploadTgc(_tgcRawCurve);
                    // Waits one second after the upload before the length is restored.
                    Thread.Sleep(1000);
                }
                finally
                {
                    // Restored even when the upload throws.
                    _a1560.AscanSamples.Write(srcLen);
                }
            }
        }

        /// <summary>
        /// Set or get the mode of the on-board TGC programming
        /// </summary>
        public bool TgcActive
        {
            get => _tgcActive;
            set
            {
                ExceptUnconnected();
                // true applies the uploaded curve; false re-sends the cached GainDb. Nothing here
                // writes TGC_MODE: the cache takes whatever mode the device then reports.
                if (value)
                    _a1560.ApplyTgc();
                else
                    GainDb = _inputGainDb;

                _tgcActive = (_a1560.TgcMode.Read() == 1);
            }
        }

        /// <summary>
        /// Set or Get the high pass digital filter cut off frequency
        /// </summary>
        public int DigitalFilterHiPassKhz { get; set; }

        /// <summary>
        /// Set or Get the low pass digital filter cut off frequency
        /// </summary>
        public int DigitalFilterLoPassKhz { get; set; }

        /// <summary>
        /// Calls the disconnect method
        /// </summary>
        public void Dispose()
        {
            // Same as Disconnect. Once disconnected, further calls do nothing.
            Disconnect();
        }
    }
}
