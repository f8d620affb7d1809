// Starts one device stand-in as a process: DeviceStandIns.exe fsd [port] | trg0314 [commandPort dataPort] | a1560
using System;
using System.Net.Sockets;
using System.Threading;

namespace DeviceStandIns
{
    public static class Program
    {
        internal static void Start(ThreadStart work)
        {
            new Thread(work) { IsBackground = true, Name = "device stand-in" }.Start();
        }

        /// <summary>Serves each client that connects, on a thread of its own, until the listener stops.</summary>
        internal static void Accept(TcpListener listener, Action<TcpClient> serve)
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    Start(() => serve(client));
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private static int Arg(string[] args, int index, int fallback)
        {
            return args.Length > index ? int.Parse(args[index]) : fallback;
        }

        public static int Main(string[] args)
        {
            IDisposable standIn;
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "fsd":
                    standIn = new FsdStandIn(Arg(args, 1, 24674));
                    break;
                case "trg0314":
                    standIn = new Trg0314StandIn(Arg(args, 1, 2000), Arg(args, 2, 2001));
                    break;
                case "a1560":
                    standIn = new A1560StandIn();
                    break;
                default:
                    Console.Error.WriteLine("usage: DeviceStandIns.exe fsd [port] | trg0314 [commandPort dataPort] | a1560");
                    return 1;
            }
            Console.WriteLine("{0} stand-in running on 127.0.0.1; Enter or end of input stops it", args[0]);
            Console.ReadLine();
            standIn.Dispose();
            return 0;
        }
    }
}
