// Stand-in for the TRG0314 trigger board. Command port (TCP): lines "MODULE.PARAMETER[ value]" store or
// read a parameter (0 until set), lines "MODULE:COMMAND[ value]" are acknowledged and acted on; answers are
// "OK <MODULE><sep><COMMAND>[ <value>]\r\n" (a command's after it is acted on), an unknown module or command gets "ERROR <line>\r\n".
// Data port (TCP): after CTP:START it streams 40-byte CTP packets at CTP.PRR packets per second until
// CTP:STOP (ids from CTP.PACKET_ID_START by CTP.PACKET_ID_INCR; in CTP.MODE 2 the positions of the loaded
// raster, the robot staying at the last one; in the other modes at 0, as no robot positions reach this
// stand-in); the 32-byte raster records that the client writes to it are
// stored (RASTER:RESET clears them). FSD:SEND <hex> relays the datagram over UDP to COMM.FSD_IP1..4 :
// COMM.REMOTE_FSDPORT from COMM.LOCAL_FSDPORT (FSD:START relays a scan-on), every UDP answer comes back on
// the command connection that sent the last line as "FSD.ANSWER <hex>\r\n"; other answers on the line's own.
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
    public class Trg0314StandIn : IDisposable
    {
        private static readonly Dictionary<string, string> KnownParameters = new Dictionary<string, string>
        {
            { "COMM", " IP1 IP2 IP3 IP4 GW1 GW2 GW3 GW4 SN1 SN2 SN3 SN4 LANPORT DATAPORT KUKAPORT REMOTE_FSDPORT LOCAL_FSDPORT FSD_IP1 FSD_IP2 FSD_IP3 FSD_IP4 " },
            { "CTP", " PRR MODE PACKET_ID_INCR PACKET_ID_START WAIT_FOR_LANDALIA SHIFT DELAY SKIP_POINTS " },
            { "CTPP", " PRR PT_OFFSET " },
            { "FSD", " MODE " },
            { "QEI", " SKIP_POINTS " },
            { "RASTER", " I K " },
        };
        private static readonly Dictionary<string, string> KnownCommands = new Dictionary<string, string>
        {
            { "CTP", " START STOP RESET " },
            { "CTPP", " DEBUG_START DEBUG_STOP CONFIGURE " },
            { "FSD", " START STOP SEND " },
            { "PT", " START STOP " },
            { "QEI", " START STOP RESET " },
            { "RASTER", " RESET " },
            { "GPIO", " SET CLEAR GET " },
        };

        /// <summary>Stored parameters, e.g. "CTP.PRR" = "50".</summary>
        public readonly Dictionary<string, string> Parameters = new Dictionary<string, string>();
        /// <summary>Started modules (CTP, CTPP, FSD, PT, QEI).</summary>
        public readonly HashSet<string> Running = new HashSet<string>();
        /// <summary>Loaded raster records: id ((row &lt;&lt; 32) + column) and X, Y, Z, A, B, C.</summary>
        public readonly List<KeyValuePair<long, float[]>> Raster = new List<KeyValuePair<long, float[]>>();
        public int Gpio;

        private readonly object _Lock = new object();
        private readonly TcpListener _CommandListener, _DataListener;
        private TcpClient _CommandClient, _DataClient;
        private UdpClient _Fsd;
        private Thread _Stream;

        public int CommandPort { get { return ((IPEndPoint)_CommandListener.LocalEndpoint).Port; } }
        public int DataPort { get { return ((IPEndPoint)_DataListener.LocalEndpoint).Port; } }

        public Trg0314StandIn(int commandPort = 2000, int dataPort = 2001)
        {
            _CommandListener = new TcpListener(IPAddress.Loopback, commandPort);
            _DataListener = new TcpListener(IPAddress.Loopback, dataPort);
            _CommandListener.Start();
            _DataListener.Start();
            Program.Start(() => Program.Accept(_CommandListener, ServeCommands));
            Program.Start(() => Program.Accept(_DataListener, ServeData));
        }

        public int Value(string parameter)
        {
            lock (_Lock)
            {
                string value;
                return Parameters.TryGetValue(parameter, out value) ? (int)long.Parse(value) : 0;
            }
        }

        private void ServeCommands(TcpClient client)
        {
            try
            {
                var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                string line;
                while ((line = reader.ReadLine()) != null)
                    if (line.Length > 0)
                    {
                        lock (_Lock)
                            _CommandClient = client;
                        Execute(line, client);
                    }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        private void Answer(string answer, TcpClient client)
        {
            var bytes = Encoding.ASCII.GetBytes(answer + "\r\n");
            lock (_Lock)
                try { client.GetStream().Write(bytes, 0, bytes.Length); }
                catch (Exception) { }
        }

        private void Execute(string line, TcpClient client)
        {
            string command = line.Split(' ')[0];
            string value = line.Length > command.Length ? line.Substring(command.Length + 1) : null;
            string[] parts = command.Split('.', ':');
            string known;
            bool isParameter = command.Contains('.');
            if (parts.Length != 2 || !(isParameter ? KnownParameters : KnownCommands).TryGetValue(parts[0], out known) || !known.Contains(" " + parts[1] + " "))
            {
                Answer("ERROR " + line, client);
                return;
            }
            if (isParameter)
            {
                lock (_Lock)
                {
                    if (value != null)
                        Parameters[command] = value;
                    else
                        value = Parameters.ContainsKey(command) ? Parameters[command] : "0";
                }
                Answer("OK " + command + " " + value, client);
                return;
            }
            if (command == "GPIO:GET")
                value = ((Gpio >> int.Parse(value)) & 1).ToString();
            Act(parts[0], parts[1], value);
            Answer(value == null ? "OK " + command : "OK " + command + " " + value, client);
        }

        private void Act(string module, string command, string value)
        {
            lock (_Lock)
            {
                switch (command)
                {
                    case "START":
                    case "DEBUG_START":
                        Running.Add(module);
                        break;
                    case "STOP":
                    case "DEBUG_STOP":
                        Running.Remove(module);
                        break;
                    case "SET":
                        Gpio |= 1 << int.Parse(value);
                        break;
                    case "CLEAR":
                        Gpio &= ~(1 << int.Parse(value));
                        break;
                }
                if (module == "CTP" && command == "RESET")
                {
                    Running.Remove(module);
                    foreach (var key in Parameters.Keys.Where(k => k.StartsWith("CTP.")).ToList())
                        Parameters.Remove(key);
                }
                if (module == "RASTER" && command == "RESET")
                    Raster.Clear();
                if (module == "CTP" && command == "START" && (_Stream == null || !_Stream.IsAlive))
                {
                    _Stream = new Thread(StreamPackets) { IsBackground = true, Name = "TRG0314 stand-in data" };
                    _Stream.Start();
                }
            }
            if (module == "FSD" && command == "START")
                RelayToFsd(new byte[] { (byte)'F', (byte)'S', (byte)'D', (byte)'1', 0, 0, 0, 0 });
            if (module == "FSD" && command == "SEND")
            {
                string hex = value.Replace(" ", string.Empty);
                RelayToFsd(Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray());
            }
        }

        private void RelayToFsd(byte[] datagram)
        {
            var remote = new IPEndPoint(new IPAddress(new[] { 1, 2, 3, 4 }.Select(i => (byte)Value("COMM.FSD_IP" + i)).ToArray()), Value("COMM.REMOTE_FSDPORT"));
            int localPort = Value("COMM.LOCAL_FSDPORT");
            lock (_Lock)
            {
                if (_Fsd == null || ((IPEndPoint)_Fsd.Client.LocalEndPoint).Port != localPort)
                {
                    _Fsd?.Close();
                    _Fsd = new UdpClient(new IPEndPoint(IPAddress.Any, localPort));
                    var fsd = _Fsd;
                    Program.Start(() => ReceiveFromFsd(fsd));
                }
                _Fsd.Send(datagram, datagram.Length, remote);
            }
        }

        private void ReceiveFromFsd(UdpClient fsd)
        {
            try
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var answer = fsd.Receive(ref from);
                    Answer("FSD.ANSWER " + BitConverter.ToString(answer).Replace("-", " "), _CommandClient);
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void ServeData(TcpClient client)
        {
            lock (_Lock)
                _DataClient = client;
            try
            {
                var stream = client.GetStream();
                var record = new byte[32];
                while (true)
                {
                    for (int read = 0; read < record.Length; )
                    {
                        int count = stream.Read(record, read, record.Length - read);
                        if (count == 0)
                            return;
                        read += count;
                    }
                    lock (_Lock)
                        Raster.Add(new KeyValuePair<long, float[]>(BitConverter.ToInt64(record, 0), Enumerable.Range(0, 6).Select(i => BitConverter.ToSingle(record, 8 + 4 * i)).ToArray()));
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        private void StreamPackets()
        {
            ulong packetId = (ulong)Value("CTP.PACKET_ID_START");
            int index = 0;
            while (true)
            {
                byte[] packet;
                lock (_Lock)
                {
                    if (!Running.Contains("CTP"))
                        return;
                    var point = Value("CTP.MODE") == 2 && Raster.Count > 0 ? Raster[Math.Min(index++, Raster.Count - 1)] : new KeyValuePair<long, float[]>(0, new float[6]);
                    packet = BitConverter.GetBytes(1u).Concat(BitConverter.GetBytes((short)(point.Key >> 32))).Concat(BitConverter.GetBytes((ushort)0))
                        .Concat(BitConverter.GetBytes(packetId)).Concat(point.Value.SelectMany(BitConverter.GetBytes)).ToArray();
                    packetId += (ulong)Value("CTP.PACKET_ID_INCR");
                    try { _DataClient?.GetStream().Write(packet, 0, packet.Length); }
                    catch (Exception) { }
                }
                Thread.Sleep(1000 / Math.Max(Value("CTP.PRR"), 1));
            }
        }

        public void Dispose()
        {
            lock (_Lock)
            {
                Running.Clear();
                _CommandListener.Stop();
                _DataListener.Stop();
                _CommandClient?.Close();
                _DataClient?.Close();
                _Fsd?.Close();
            }
        }
    }
}
