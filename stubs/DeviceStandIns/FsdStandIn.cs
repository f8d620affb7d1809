// Stand-in for the "Fast Send Driver" (FSD) of a KUKA robot controller: a UDP server answering the
// requests of FastSendDriver.Enumerations.Packettype as the comments there and the Responces classes
// describe. It holds sampling rate, mode, raster size, adjustment factor and scan state, moves the
// robot along X while scanning and computes every answer from that. Function codes go as ASCII
// (big-endian), lengths and values little-endian. Only registered clients (HELO, until STOP) are answered.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIns
{
    public class FsdStandIn : IDisposable
    {
        public const short Major = 5, Minor = 2;
        public const int Build = 17;

        public int Rate = 1;            // ms
        public int Mode;                // 0 = time base, 1 = position grid
        public int RasterSize = 10000;  // µm
        public int Adjustment = 300;    // µs
        public int Speed = 100;         // µm/ms of the robot along X while scanning
        public int X, Y, Z, A, B, C;

        private readonly UdpClient _Udp;
        private readonly Stopwatch _Clock = Stopwatch.StartNew();
        private readonly HashSet<IPEndPoint> _Clients = new HashSet<IPEndPoint>();
        private bool _Scanning, _SyncIn, _Disposed;
        private int _ScanStart, _ScanStartX, _Count;

        public int Port { get { return ((IPEndPoint)_Udp.Client.LocalEndPoint).Port; } }
        public int ClientCount { get { lock (_Clients) return _Clients.Count; } }

        public FsdStandIn(int port = 24674)
        {
            _Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            Program.Start(Run);
        }

        private int Now { get { return (int)_Clock.ElapsedMilliseconds; } }

        private void Run()
        {
            while (!_Disposed)
            {
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var request = _Udp.Receive(ref from);
                    byte[] answer;
                    lock (_Clients)
                        answer = Answer(request, from);
                    if (answer != null)
                        _Udp.Send(answer, answer.Length, from);
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }
        }

        private byte[] Answer(byte[] request, IPEndPoint from)
        {
            if (request.Length < 8)
                return null;
            string name = Encoding.ASCII.GetString(request, 0, 4);
            int value = request.Length >= 12 ? BitConverter.ToInt32(request, 8) : 0;
            if (name == "HELO")
                _Clients.Add(from);
            else if (name == "STOP")
                _Clients.Remove(from);
            else if (!_Clients.Contains(from))
                return null;
            UpdatePosition();

            switch (name)
            {
                case "HELO":
                case "VERQ":
                    return Reply("VERS", BitConverter.GetBytes(Major).Concat(BitConverter.GetBytes(Minor)).Concat(BitConverter.GetBytes(Build)).ToArray());
                case "SSCR":
                    if (value >= 1 && value <= 20) Rate = value;
                    return Reply("ISCR", Rate);
                case "RSCR":
                    return Reply("ISCR", Rate);
                case "SMOD":
                    if (value == 0 || value == 1) Mode = value;
                    return Reply("IMOD", Mode);
                case "RMOD":
                    return Reply("IMOD", Mode);
                case "SGRD":
                    if (value > 0) RasterSize = value;
                    return Reply("IGRD", RasterSize);
                case "RGRD":
                    return Reply("IGRD", RasterSize);
                case "SADJ":
                    if (value >= -5000 && value <= 5000) Adjustment = value;
                    return Reply("IADJ", Adjustment);
                case "RADJ":
                    return Reply("IADJ", Adjustment);
                case "FSD1":
                    _Scanning = true;
                    _ScanStart = Now;
                    _ScanStartX = X;
                    _Count = 0;
                    return Reply("SCN1", _ScanStart);
                case "FSD0":
                    _Scanning = false;
                    return Reply("SCN0", Now);
                case "POSQ":
                    int ios = (_Scanning ? 1 : 0) | (Mode == 0 ? 16 : 32) | (_SyncIn ? 64 : 0);
                    // STATUS 0: no error
                    return Reply("POSD", 1, X, 2, Y, 4, Z, 16, A, 32, B, 64, C, 0x400, 0, 0x800, _Count, 0x1000, Now, 0x4000, ios);
                case "RORI":
                    return Reply("ORID", _ScanStartX, _ScanStartX % RasterSize);
                case "SYNC":
                    _SyncIn = true;
                    return null;
                default:
                    return null;
            }
        }

        // While scanning the robot moves along X; scan events come every Rate ms (time base) or every RasterSize µm (position grid).
        private void UpdatePosition()
        {
            if (!_Scanning)
                return;
            int elapsed = Now - _ScanStart;
            X = _ScanStartX + Speed * elapsed;
            _Count = Mode == 0 ? elapsed / Rate : (X - _ScanStartX) / RasterSize;
        }

        private static byte[] Reply(string name, params int[] values)
        {
            return Reply(name, values.SelectMany(BitConverter.GetBytes).ToArray());
        }

        private static byte[] Reply(string name, byte[] payload)
        {
            return Encoding.ASCII.GetBytes(name).Concat(BitConverter.GetBytes(payload.Length)).Concat(payload).ToArray();
        }

        public void Dispose()
        {
            _Disposed = true;
            _Udp.Close();
        }
    }
}
