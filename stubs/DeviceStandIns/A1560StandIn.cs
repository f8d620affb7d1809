// Stand-in for the A1560 ultrasonic acquisition device. Control port (TCP, 15600): one text line per
// command, "MNEMONIC?" reads and "MNEMONIC value" writes a parameter it holds ("OK[ value]", or
// "ERROR reason" for an unknown mnemonic, a read-only one or a value that is not a number). RUN 1 sends
// an A-scan frame every MEAS_INTERVAL_US until RUN 0, ONCE 1 sends one, CLEAN 1 restarts the packet
// numbering, TGC v,v,... stores a curve of ASCAN_SAMPLES points, TGC_APPLY 1 sets TGC_MODE (a gain
// write clears it), IP a.b.c.d stores a new address. Data port (TCP, 15601): the frames, laid out as
// A1560V01AcousticInspectionVector reads them: magic number, CTP counters, packet count and number,
// ASCAN_SAMPLES 16-bit samples of an echo whose amplitude follows pulse voltage and gain.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIns
{
    public class A1560StandIn : IDisposable
    {
        public const uint MagicNumber = 0x31487446;

        public readonly Dictionary<string, int> Parameters = new Dictionary<string, int>
        {
            { "HW_VERSION", 1560 }, { "PROTOCOL_VERSION", 1 }, { "COARSE_GAIN_DB", 20 }, { "FINE_GAIN_DB", 0 }, { "TGC_MODE", 0 },
            { "HIPASS_FILTER_NO", 0 }, { "ASCAN_SAMPLES", 1024 }, { "SAMPLING_MHZ", 100 }, { "ACC_COUNT", 1 }, { "ACC_INTERVAL_NS", 0 },
            { "ACC_RANDOM_NS", 0 }, { "MEAS_INTERVAL_US", 1000 }, { "IS_SLAVE", 1 }, { "SYNC_SOURCE", 0 }, { "PULSE_VPP", 100 },
            { "PULSE_HALF_CYCLES", 2 }, { "PULSE_DAMP_NS", 0 }, { "PULSE_KHZ", 5000 }, { "PULSE_ENABLED", 1 }, { "RXTX_COMBINED", 0 },
            { "PULSE_INVERTED", 0 }, { "DEBUG_UART", 1 }, { "ASCANS_PER_ACK", 1 },
        };
        private static readonly string[] ReadOnly = { "HW_VERSION", "PROTOCOL_VERSION" };

        public int[] TgcCurve = new int[0];
        public string Ip = "127.0.0.1";

        private readonly object _Lock = new object();
        private readonly TcpListener _Control, _Data;
        private TcpClient _DataClient;
        private bool _Running;
        private int _PacketNumber, _PacketCount;

        public A1560StandIn(int controlPort = 15600, int dataPort = 15601)
        {
            _Control = new TcpListener(IPAddress.Loopback, controlPort);
            _Data = new TcpListener(IPAddress.Loopback, dataPort);
            _Control.Start();
            _Data.Start();
            Program.Start(() => Program.Accept(_Control, Serve));
            Program.Start(() => Program.Accept(_Data, client => { lock (_Lock) _DataClient = client; }));
        }

        public bool Running { get { lock (_Lock) return _Running; } }

        private void Serve(TcpClient client)
        {
            try
            {
                var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\n" };
                string line;
                while ((line = reader.ReadLine()) != null)
                    lock (_Lock)
                        writer.WriteLine(Execute(line.Trim()));
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        private string Execute(string line)
        {
            if (line.EndsWith("?"))
            {
                string name = line.TrimEnd('?');
                if (name == "IP")
                    return "OK " + Ip;
                return Parameters.ContainsKey(name) ? "OK " + Parameters[name] : "ERROR unknown " + name;
            }
            int space = line.IndexOf(' ');
            string mnemonic = space < 0 ? line : line.Substring(0, space);
            string value = space < 0 ? string.Empty : line.Substring(space + 1);
            int number;
            switch (mnemonic)
            {
                case "IP":
                    IPAddress address;
                    if (!IPAddress.TryParse(value, out address))
                        return "ERROR not an address";
                    Ip = value;
                    return "OK";
                case "TGC":
                    var curve = value.Split(',').Select(v => int.TryParse(v, out number) ? number : -1).ToArray();
                    if (curve.Length != Parameters["ASCAN_SAMPLES"] || curve.Any(v => v < 0))
                        return "ERROR the curve needs one point per A-scan sample";
                    TgcCurve = curve;
                    return "OK";
            }
            if (!int.TryParse(value, out number))
                return "ERROR not a number";
            switch (mnemonic)
            {
                case "RUN":
                    if (number == 1 && !_Running)
                        Program.Start(Acquire);
                    _Running = number == 1;
                    return "OK";
                case "ONCE":
                    SendFrame();
                    return "OK";
                case "CLEAN":
                    _PacketNumber = 0;
                    return "OK";
                case "TGC_APPLY":
                    Parameters["TGC_MODE"] = 1;
                    return "OK";
            }
            if (!Parameters.ContainsKey(mnemonic) || ReadOnly.Contains(mnemonic))
                return "ERROR cannot write " + mnemonic;
            Parameters[mnemonic] = number;
            if (mnemonic.EndsWith("GAIN_DB"))
                Parameters["TGC_MODE"] = 0;
            return "OK";
        }

        private void Acquire()
        {
            while (true)
            {
                int intervalUs;
                lock (_Lock)
                {
                    if (!_Running)
                        return;
                    SendFrame();
                    intervalUs = Parameters["MEAS_INTERVAL_US"];
                }
                Thread.Sleep(Math.Max(1, intervalUs / 1000));
            }
        }

        // An echo in the middle of the A-scan: a burst of the pulse frequency, PULSE_HALF_CYCLES long,
        // of an amplitude of PULSE_VPP raised by the gain
        private short[] Echo()
        {
            int count = Parameters["ASCAN_SAMPLES"];
            double amplitude = Parameters["PULSE_ENABLED"] == 0 ? 0 : Parameters["PULSE_VPP"] * Math.Pow(10, (Parameters["COARSE_GAIN_DB"] + Parameters["FINE_GAIN_DB"]) / 20.0);
            double samplesPerCycle = (double)Parameters["SAMPLING_MHZ"] * 1000 / Parameters["PULSE_KHZ"];
            double width = Parameters["PULSE_HALF_CYCLES"] * samplesPerCycle / 2;
            int sign = Parameters["PULSE_INVERTED"] == 1 ? -1 : 1;
            return Enumerable.Range(0, count).Select(i => i - count / 2)
                .Select(t => (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, sign * amplitude * Math.Exp(-(t / width) * (t / width)) * Math.Cos(2 * Math.PI * t / samplesPerCycle))))
                .ToArray();
        }

        private void SendFrame()
        {
            int number = _PacketNumber++;
            var ctp = new[] { number, number / 16, 0 };
            var frame = BitConverter.GetBytes(MagicNumber).Concat(BitConverter.GetBytes(0)).Concat(ctp.SelectMany(BitConverter.GetBytes))
                .Concat(BitConverter.GetBytes(++_PacketCount)).Concat(BitConverter.GetBytes(number)).Concat(Echo().SelectMany(BitConverter.GetBytes)).ToArray();
            try { _DataClient?.GetStream().Write(frame, 0, frame.Length); }
            catch (Exception) { }
        }

        public void Dispose()
        {
            lock (_Lock)
            {
                _Running = false;
                _Control.Stop();
                _Data.Stop();
                _DataClient?.Close();
            }
        }
    }
}
