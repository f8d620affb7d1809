using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using AcousticInspectionDataTypes;
using ParameterProperties;
using PortClientLibrary;
using PortClientLibrary.Ports;
using ValidValueRange;

namespace A1560ProtoV01LL
{
    /// <summary>
    /// An integer parameter of the A1560 device, known on its control port by its mnemonic
    /// </summary>
    public class A1560Parameter : ParameterProp
    {
        /// <summary>
        /// The mnemonic names the parameter in control-port commands. Each instance carries its own
        /// valid-value set.
        /// </summary>
        private readonly string _mnemonic;

        public A1560Parameter(string mnemonic, IKnowValidValues<int> validValues)
        {
            _mnemonic = mnemonic;
            ValidValueSet = validValues;
        }

        protected override string Mnemonic => _mnemonic;
    }

    /// <summary>
    /// Low-level library of the A1560 acquisition device, protocol version 1: the parameters and commands
    /// go over the control port (<see cref="PortCommander"/>), the A-scan frames come over the data port,
    /// each laid out as <see cref="A1560V01AcousticInspectionVector"/> reads it.
    /// </summary>
    public class A1560ProtoV01Ll : IDisposable
    {
        /// <summary>
        /// TCP port of the device's control connection
        /// </summary>
        public const int ControlPort = 15600;

        /// <summary>
        /// TCP port of the device's data connection
        /// </summary>
        public const int DataPort = 15601;

        /// <summary>
        /// These ranges line up with the API's own rules. COARSE_GAIN_DB's steps match the GainDb
        /// split, ASCAN_SAMPLES tops out at tgcPointsCount, and MEAS_INTERVAL_US starts at the 100
        /// µs the API enforces.
        /// </summary>
        public A1560Parameter HardwareVersion { get; } = new A1560Parameter("HW_VERSION", new ValidValueRangeInt(0, int.MaxValue));
        public A1560Parameter ProtocolVersion { get; } = new A1560Parameter("PROTOCOL_VERSION", new ValidValueRangeInt(0, int.MaxValue));
        public A1560Parameter CoarseGainDb { get; } = new A1560Parameter("COARSE_GAIN_DB", new ValidValueListInt { -20, 0, 20, 40 });
        public A1560Parameter FineGainDb { get; } = new A1560Parameter("FINE_GAIN_DB", new ValidValueRangeInt(0, 40));
        public A1560Parameter TgcMode { get; } = new A1560Parameter("TGC_MODE", new ValidValueRangeInt(0, 1));
        public A1560Parameter HiPassFilterNo { get; } = new A1560Parameter("HIPASS_FILTER_NO", new ValidValueRangeInt(0, 7));
        public A1560Parameter AscanSamples { get; } = new A1560Parameter("ASCAN_SAMPLES", new ValidValueRangeInt(1, 131072));
        public A1560Parameter SamplingFrequencyMhz { get; } = new A1560Parameter("SAMPLING_MHZ", new ValidValueListInt { 10, 20, 25, 50, 100 });
        public A1560Parameter AccumulationsCount { get; } = new A1560Parameter("ACC_COUNT", new ValidValueRangeInt(1, 1024));
        public A1560Parameter AccumulationsMeasuringIntervalNs { get; } = new A1560Parameter("ACC_INTERVAL_NS", new ValidValueRangeInt(0, 1000000));
        public A1560Parameter AccumulationsMeasuringIntervalRandomizationNs { get; } = new A1560Parameter("ACC_RANDOM_NS", new ValidValueRangeInt(0, 100000));
        public A1560Parameter MeasuringIntervalUs { get; } = new A1560Parameter("MEAS_INTERVAL_US", new ValidValueRangeInt(100, 10000000));
        public A1560Parameter IsSlave { get; } = new A1560Parameter("IS_SLAVE", new ValidValueRangeInt(0, 1));
        /// <summary>
        /// 0…3 correspond to Timed, Ctp, Sensor and Pulse in the API.
        /// </summary>
        public A1560Parameter SynchronizationSource { get; } = new A1560Parameter("SYNC_SOURCE", new ValidValueRangeInt(0, 3));
        public A1560Parameter PulseAmplitudeVpp { get; } = new A1560Parameter("PULSE_VPP", new ValidValueRangeInt(0, 400));
        public A1560Parameter PulseDurationHalfCycles { get; } = new A1560Parameter("PULSE_HALF_CYCLES", new ValidValueRangeInt(1, 64));
        public A1560Parameter PulseDampDurationNs { get; } = new A1560Parameter("PULSE_DAMP_NS", new ValidValueRangeInt(0, 10000));
        public A1560Parameter PulseFrequencyKhz { get; } = new A1560Parameter("PULSE_KHZ", new ValidValueRangeInt(100, 25000));
        public A1560Parameter PulseEnabled { get; } = new A1560Parameter("PULSE_ENABLED", new ValidValueRangeInt(0, 1));
        public A1560Parameter RxTxCombined { get; } = new A1560Parameter("RXTX_COMBINED", new ValidValueRangeInt(0, 1));
        public A1560Parameter PulseInverted { get; } = new A1560Parameter("PULSE_INVERTED", new ValidValueRangeInt(0, 1));
        public A1560Parameter DebugUart { get; } = new A1560Parameter("DEBUG_UART", new ValidValueRangeInt(0, 1));
        public A1560Parameter AscansPerAcknowledge { get; } = new A1560Parameter("ASCANS_PER_ACK", new ValidValueRangeInt(0, 1024));

        /// <summary>
        /// Raised on the data connection's thread with each received A-scan
        /// </summary>
        public event Action<AcousticInspectionData> DataReceived;

        private PortCommander _commander;
        private TcpClient _data;
        /// <summary>
        /// Arrival time and byte count of each frame, used for the one-second rates.
        /// </summary>
        private readonly Queue<KeyValuePair<DateTime, int>> _arrivals = new Queue<KeyValuePair<DateTime, int>>();

        /// <summary>
        /// Opens the control and the data connection to the device
        /// </summary>
        /// <param name="ip">IP address of the device</param>
        public void Init(string ip)
        {
            // Every parameter gets the commander before any Read or Write.
            _commander = new PortCommander(ip, ControlPort);
            // Parameters are found by reflection, so any new public A1560Parameter property is
            // included automatically.
            foreach (var parameter in Parameters)
                parameter.Commander = _commander;
            _data = new TcpClient(ip, DataPort);
            // Read before the receive thread starts, since the thread sizes frames from
            // AscanSamples.LastValue.
            AscanSamples.Read();
            // A background thread, so it does not keep the process alive. It ends when the data
            // connection closes.
            new Thread(ReceiveData) { Name = "A1560 data", IsBackground = true }.Start(_data);
        }

        /// <summary>
        /// Evaluates every public property on each use, including the rate getters.
        /// </summary>
        private IEnumerable<A1560Parameter> Parameters => GetType().GetProperties().Select(p => p.GetValue(this)).OfType<A1560Parameter>();

        /// <summary>
        /// Both connections must be up.
        /// </summary>
        public bool Connected => (_commander?.Connected ?? false) && (_data?.Connected ?? false);

        /// <summary>
        /// Data bits per second received during the last second
        /// </summary>
        public int IncomingDataBitRate => Arrivals().Sum(a => a.Value) * 8;

        /// <summary>
        /// A-scans per second received during the last second
        /// </summary>
        public int IncomingVectorRate => Arrivals().Count;

        /// <summary>
        /// Drops entries older than one second and returns a copy, so callers sum outside the lock.
        /// For example, 100 frames of 2000 bytes in the last second give 100 vectors/s and
        /// 1,600,000 bit/s.
        /// </summary>
        private List<KeyValuePair<DateTime, int>> Arrivals()
        {
            lock (_arrivals)
            {
                while (_arrivals.Count > 0 && _arrivals.Peek().Key < DateTime.UtcNow.AddSeconds(-1))
                    _arrivals.Dequeue();
                return _arrivals.ToList();
            }
        }

        /// <summary>
        /// Runs until the stream ends. Closing the connection in Dispose raises one of the caught
        /// exceptions, which ends the thread silently.
        /// </summary>
        private void ReceiveData(object client)
        {
            try
            {
                var stream = ((TcpClient)client).GetStream();
                // Only the bytes before the samples, enough to check the magic number.
                var header = new byte[A1560V01AcousticInspectionVector.VectorOffset];
                while (ReadFully(stream, header, 0))
                {
                    // not a frame's start (the rest of a frame sent before a length change): find the next frame by its magic number
                    while (BitConverter.ToUInt32(header, A1560V01AcousticInspectionVector.MagicNumberOffset) != A1560V01AcousticInspectionVector.MagicNumber)
                    {
                        // Slides the header by one byte and reads one new byte, so
                        // resynchronisation advances one byte at a time.
                        Array.Copy(header, 1, header, 0, header.Length - 1);
                        if (!ReadFully(stream, header, header.Length - 1))
                            return;
                    }
                    // the header has come: the samples that follow are as many as the device was last set to
                    int samples = AscanSamples.LastValue;
                    // The header bytes already read become the start of the frame.
                    var frame = new byte[A1560V01AcousticInspectionVector.CalcVectorBytesCount(samples)];
                    header.CopyTo(frame, 0);
                    if (!ReadFully(stream, frame, header.Length))
                        return;
                    lock (_arrivals)
                        _arrivals.Enqueue(new KeyValuePair<DateTime, int>(DateTime.UtcNow, frame.Length));
                    // Subscribers run synchronously here, so the next frame is not read until they
                    // return.
                    DataReceived?.Invoke(new AcousticInspectionData(1) { new A1560V01AcousticInspectionVector(frame, samples) });
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        /// <summary>
        /// Fills the buffer from offset to the end. Returns false if the stream ends first, and the
        /// partial read is discarded.
        /// </summary>
        private static bool ReadFully(Stream stream, byte[] buffer, int offset)
        {
            while (offset < buffer.Length)
            {
                int count = stream.Read(buffer, offset, buffer.Length - offset);
                if (count == 0)
                    return false;
                offset += count;
            }
            return true;
        }

        private void Perform(string mnemonic, string value)
        {
            var command = Command.WriteCommand(mnemonic, value);
            _commander.PerformCommand(command);
            // A refused command reaches the command's caller as an IOException.
            if (!command.IsExecuted)
                throw new IOException(string.Format("A1560: the device refused {0}", mnemonic));
        }

        /// <summary>
        /// Acquires one A-scan
        /// </summary>
        public void Once() => Perform("ONCE", "1");

        /// <summary>
        /// Starts the continuous acquisition
        /// </summary>
        public void Start() => Perform("RUN", "1");

        /// <summary>
        /// Stops the continuous acquisition
        /// </summary>
        public void Stop() => Perform("RUN", "0");

        /// <summary>
        /// Drops the A-scans waiting in the device and restarts its packet numbering
        /// </summary>
        public void CleanMemory() => Perform("CLEAN", "1");

        /// <summary>
        /// Gives the device a new IP address
        /// </summary>
        public void ReprogramIp(string ip) => Perform("IP", ip);

        /// <summary>
        /// Uploads a device-native TGC curve, one point per A-scan sample
        /// </summary>
        public void UploadTgc(int[] curve) => Perform("TGC", string.Join(",", curve));

        /// <summary>
        /// Makes the device apply the uploaded TGC curve
        /// </summary>
        public void ApplyTgc() => Perform("TGC_APPLY", "1");

        /// <summary>
        /// Closing the data connection first ends the receive thread's pending read.
        /// </summary>
        public void Dispose()
        {
            _data?.Close();
            _commander?.Dispose();
            Trace.TraceInformation("A1560ProtoV01Ll: disconnected");
        }
    }
}
