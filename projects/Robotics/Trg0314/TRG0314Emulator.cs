/*
 * Emulates a controller over three sockets: a TCP command port answering CRLF-terminated CTP text
 * commands, a TCP data port streaming binary position packets, and a UDP port receiving Rob XML
 * poses from LANDALIA. OnCmdReceived writes settings and run state into the shared TRG0314Actor.
 * OnLandaliaReceived writes the pose and queues points. A BackgroundWorker loop reads both and
 * sends packets at PRR per second according to Mode. These three paths run on different threads
 * and share _Lock. Start rebuilds everything after a Stop, and socket failures or worker errors
 * lead back to Stop.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;
using System.Xml.XPath;
using System.Threading;
using System.Windows.Forms;
using Trg0314.Converters;
using System.Threading.Tasks;

namespace Trg0314
{
    public class TRG0314Emulator
    {
        /// <summary>
        /// ServerCmd carries the text commands and their replies; ServerData carries the binary
        /// position packets.
        /// </summary>
        private Server ServerCmd;
        private Server ServerData;
        private UDPListener ListenerLANDALIA;
        private string Ip;
        private int PortCmd;
        private int PortData;
        private int PortLANDALIA;
        private TRG0314Actor Trg0314Actor;

        public event Action OnEmulatorStopped;

        /// <summary>
        /// Static, so every emulator instance in the process shares this one lock. It guards the
        /// actor's settings and pose and the IsLandaliaStartedSending flag across the command
        /// callback, the UDP callback and the data worker.
        /// </summary>
        private static readonly object _Lock = new object();
        BackgroundWorker BWData;
        /// <summary>
        /// Recorded by DoWorkData so that BWDataStop can tell when it is being called from the
        /// worker itself.
        /// </summary>
        private Thread _WorkerThread;

        /// <summary>
        /// These names are used as unanchored regular expressions. A command matches if the pattern
        /// occurs anywhere in the line, and each '.' matches any single character.
        /// </summary>
        private static string _CtpDelay = "CTP.DELAY";
        private static string _CtpDebug = "CTP.DEBUG";
        private static string _CtpPrr = "CTP.PRR";
        private static string _CtpPacketIdStart = "CTP.PACKET_ID_START";
        private static string _CtpPacketIdIncr = "CTP.PACKET_ID_INCR";
        private static string _CtpMode = "CTP.MODE";
        private static string _CtpWaitForLandalia = "CTP.WAIT_FOR_LANDALIA";
        private static string _CtpStart = "CTP:START";
        private static string _CtpStop = "CTP:STOP";
        private static string _CtpReset = "CTP:RESET";
        /// <summary>
        /// Gates data packets when WaitForLandalia is 1. Every valid LANDALIA packet sets it and
        /// Stop clears it.
        /// </summary>
        private bool IsLandaliaStartedSending = false;

        /// <summary>
        /// DoWorkData waits on this with a timeout to pace its sending loop.
        /// </summary>
        private AutoResetEvent _Waiter = new AutoResetEvent(false);

        /// <summary>
        /// Commands are split on CRLF; see OnCmdReceived for how a trailing partial line is
        /// handled.
        /// </summary>
        private string[] _EndOfCommand = new[] { "\r\n" };

        /// <summary>
        /// Passes the actor as the worker argument. DoWork is attached here on each start and
        /// detached in BWDataStop, which keeps one handler across restarts.
        /// </summary>
        private void BWDataStart()
        {
            Trace.TraceInformation("TRG0314Emulator: background worker starting");
            if (BWData == null)
            {
                BWData = new BackgroundWorker();
            }

            BWData.WorkerSupportsCancellation = true;
            BWData.DoWork += DoWorkData;
            if (!BWData.IsBusy)
            {
                BWData.RunWorkerAsync(Trg0314Actor);
            }
        }

        /// <summary>
        /// After the worker ends, the pose and packet id are zeroed so a later run starts from the
        /// origin; Start then reloads CurPacketId from PacketIdStart.
        /// </summary>
        private void BWDataStop()
        {
            Trace.TraceInformation("TRG0314Emulator: background worker stopping");

            if (BWData != null)
            {
                if (BWData.IsBusy) 
                    BWData.CancelAsync();

                while (BWData.IsBusy && Thread.CurrentThread != _WorkerThread) // a send of the worker's own that failed stops the emulator on its thread
                    Application.DoEvents();

                BWData.DoWork -= DoWorkData;
            }
            
            if (Trg0314Actor != null)
            {
                Trg0314Actor.CurPosA = 0;
                Trg0314Actor.CurPosB = 0;
                Trg0314Actor.CurPosC = 0; 
                Trg0314Actor.CurPosX = 0;
                Trg0314Actor.CurPosY = 0;
                Trg0314Actor.CurPosZ = 0;
                Trg0314Actor.CurPacketId = 0;
            }
        }


        private void DoWorkData(object sender, DoWorkEventArgs e)
        {
            try
            {
                _WorkerThread = Thread.CurrentThread;
                var trg0314Actor = (TRG0314Actor)e.Argument;
                Trace.TraceInformation("TRG0314Emulator: background worker working");
                // Sending happens only while CurState is 1. CTP:START sets it; CTP:STOP and
                // CTP:RESET set it back to 0.
                while (!BWData.CancellationPending)
                {
                    if (trg0314Actor.CurState == 1)
                    {
                        // Mode 0 zeroes the pose on every tick and sends it, so the controller
                        // receives a stationary point at the origin whatever LANDALIA reports.
                        if (trg0314Actor.Mode == 0)
                        {
                            uint CtpState = 1;
                            trg0314Actor.CurPosA = 0;
                            trg0314Actor.CurPosB = 0;
                            trg0314Actor.CurPosC = 0;
                            trg0314Actor.CurPosX = 0;
                            trg0314Actor.CurPosY = 0;
                            trg0314Actor.CurPosZ = 0;
                            lock (_Lock)
                            {
                                Trg0314DataMessage dmessage = new Trg0314DataMessage(
                                    CtpState,
                                    Trg0314Actor.Path,
                                    0,
                                    trg0314Actor.CurPacketId,
                                    trg0314Actor.CurPosX,
                                    trg0314Actor.CurPosY,
                                    trg0314Actor.CurPosZ,
                                    trg0314Actor.CurPosA,
                                    trg0314Actor.CurPosB,
                                    trg0314Actor.CurPosC);

                                // A WaitForLandalia value other than 0 or 1 blocks sending
                                // entirely. The packet id advances only when a packet is sent, so
                                // ids step by PacketIdIncr: start 100 with increment 5 gives 100,
                                // 105, 110.
                                if (Trg0314Actor.WaitForLandalia == 0 || //dont wait for landalia
                                    (Trg0314Actor.WaitForLandalia == 1 && IsLandaliaStartedSending))//wait for landalia and landalia is started sending
                                {
                                    ServerData.Send(dmessage.GetPacketAsBytes());
                                    trg0314Actor.CurPacketId += trg0314Actor.PacketIdIncr;
                                }
                            }
                        }
                        else if (trg0314Actor.Mode == 1)
                        {
                            uint CtpState = 1;
                            //emulator follow landalia moving
                            lock (_Lock)
                            {
                                // Takes one queued point per tick, so a LANDALIA sender faster
                                // than PRR builds a backlog that plays back at PRR.
                                Trg0314DataMessage trgMessage = Trg0314Actor.Dequeue();//get a point from a queue. If it is empty - send the current position to LANDALIA
                                Trg0314DataMessage dmessage;
                                // With an empty queue the pose from the last LANDALIA packet is
                                // repeated, and the path comes from the actor rather than from a
                                // queued message.
                                if (trgMessage == null)
                                    dmessage = new Trg0314DataMessage(
                                        CtpState,
                                        Trg0314Actor.Path,
                                        0,
                                        trg0314Actor.CurPacketId,
                                        trg0314Actor.CurPosX,
                                        trg0314Actor.CurPosY,
                                        trg0314Actor.CurPosZ,
                                        trg0314Actor.CurPosA,
                                        trg0314Actor.CurPosB,
                                        trg0314Actor.CurPosC);
                                else
                                    dmessage = new Trg0314DataMessage(
                                        CtpState,
                                        trgMessage.Path,
                                        0,
                                        trg0314Actor.CurPacketId,
                                        trgMessage.Ctp_x, 
                                        trgMessage.Ctp_y, 
                                        trgMessage.Ctp_z,
                                        trgMessage.Ctp_a, 
                                        trgMessage.Ctp_b, 
                                        trgMessage.Ctp_c);
                                if (Trg0314Actor.WaitForLandalia == 0 ||//dont wait for landalia 
                                    (Trg0314Actor.WaitForLandalia == 1 && IsLandaliaStartedSending))//wait for landalia and landalia is started sending
                                {
                                    ServerData.Send(dmessage.GetPacketAsBytes());
                                    trg0314Actor.CurPacketId += trg0314Actor.PacketIdIncr;
                                }
                            }

                        }
                        else if (trg0314Actor.Mode != 4) // repeat: the LANDALIA handler sends each position as it comes
                        {
                            Trace.TraceError("TRG0314Emulator: mode={0} is unknown", Trg0314Actor.Mode);
                            throw new Exception(string.Format("TRG0314Emulator: mode={0} is unknown", Trg0314Actor.Mode));
                        }
                        // Paces the loop at PRR packets per second. PRR = 25 gives 1000 / 25 = 40
                        // ms, and PRR = 2000 gives 0, which Math.Max raises to 1 ms. PRR = 0
                        // throws DivideByZeroException, which the catch below turns into a stop.
                        // In mode 4 this wait still runs but nothing is sent.
                        _Waiter.WaitOne(Math.Max(1000 / (int)Trg0314Actor.PRR, 1));
                    }
                }
            }
            catch (Exception ex)
            {
                // Unknown modes, division by zero and Send failures all land here. A failed
                // ServerData.Send has already run Stop on this thread through OnRequireStop, and
                // that Stop's CancelAsync set CancellationPending. Otherwise Stop runs on a
                // separate task, because it waits in BWDataStop for this worker, and the worker
                // can only finish once this method returns.
                Trace.TraceError("TRG0314Emulator: Exception after do work: {0}", ex.ToString());
                if (!BWData.CancellationPending) // else stopping already
                    Task.Factory.StartNew(Stop);
            }
        }






        /// <summary>
        /// Only records the ports and creates the actor; no socket opens until Start.
        /// </summary>
        public TRG0314Emulator(string ip, int portCmd, int portData, int portLANDALIA)
        {
            Ip = ip;
            PortCmd = portCmd;
            PortData = portData;
            PortLANDALIA = portLANDALIA;

            Trace.TraceInformation("TRG0314Emulator: creating emulator with ip={0}, command port={1}, data port={2}, landalia port={3}", ip, PortCmd, PortData, PortLANDALIA);

            Trg0314Actor = new TRG0314Actor();
        }

        public void Start()
        {
            Trace.TraceInformation("TRG0314Emulator: starting emulator with ip={0}, command port={1}, data port={2}, landalia port={3}", Ip, PortCmd, PortData, PortLANDALIA);

            lock (_Lock)
            {
                // Stop, called just below, clears this flag again. After Start it therefore stays
                // false until a LANDALIA packet arrives. That Stop also raises OnEmulatorStopped,
                // so subscribers see that event on every Start.
                IsLandaliaStartedSending = true;
            }

            Stop();

            ServerCmd = new Server(Ip, PortCmd);
            ServerData = new Server(Ip, PortData);
            // Failures on either server go to the same handler, which stops the whole emulator.
            ServerData.OnRequireStop += ServerCmd_OnStop;
            // The UDPListener constructor binds its socket, so a UDP port already in use fails
            // here, before either TCP server starts.
            ListenerLANDALIA = new UDPListener(PortLANDALIA);
            
            ServerCmd.OnPacketReceived += OnCmdReceived;
            ServerCmd.OnRequireStop += ServerCmd_OnStop;
            ListenerLANDALIA.OnPacketReceived += OnLandaliaReceived;

            ServerCmd.Start();
            ServerData.Start();
            ListenerLANDALIA.Start();

            // Each server accepts a single client; taking a new connection needs a full Stop and
            // Start.
            ServerCmd.Listen();
            ServerData.Listen();

            Thread.Sleep(100);

            // Packet numbering restarts from the configured start value; CTP:START and CTP:STOP
            // reset it the same way.
            Trg0314Actor.CurPacketId = Trg0314Actor.PacketIdStart;

            BWDataStart();

            Thread.Sleep(100);
        }

        /// <summary>
        /// Each resource is null-checked and nulled after stopping, so a second Stop, or a Stop
        /// before Start, only repeats the worker wait and the event.
        /// </summary>
        public void Stop()
        {
            Trace.TraceInformation("TRG0314Emulator: stopping emulator with ip={0}, command port={1}, data port={2}, landalia port={3}", Ip, PortCmd, PortData, PortLANDALIA);

            lock (_Lock)
            {
                IsLandaliaStartedSending = false;
            }

            BWDataStop(); // the worker ends before the servers it sends on go
            if (ServerCmd != null)
            {
                ServerCmd.Stop();
                ServerCmd.OnPacketReceived -= OnCmdReceived;
                ServerCmd.OnRequireStop -= ServerCmd_OnStop;
                ServerCmd = null;
            }
            if (ServerData != null)
            {
                ServerData.Stop();
                ServerData.OnRequireStop -= ServerCmd_OnStop;
                ServerData = null;
            }
            if (ListenerLANDALIA != null)
            {
                ListenerLANDALIA.Stop();
                ListenerLANDALIA.OnPacketReceived -= OnLandaliaReceived;
                ListenerLANDALIA = null;
            }

            Thread.Sleep(100);
            // Raised on whichever thread called Stop: the caller of Start or Stop, a server read
            // callback through OnRequireStop, the data worker, or a thread-pool task.
            if (OnEmulatorStopped != null)
                OnEmulatorStopped();
        }

        /// <summary>
        /// Subscribed to the OnRequireStop event of both servers.
        /// </summary>
        private void ServerCmd_OnStop()
        {
            Stop();
        }

        /// <summary>
        /// Runs on the command server's read callback thread. One TCP read can hold several
        /// commands, and only complete lines are processed. "CTP:START\r\nCTP.PRR 50\r\nCTP" splits
        /// into three pieces, and the trailing "CTP" is not handled because the loop stops before
        /// the last piece.
        /// </summary>
        private void OnCmdReceived(byte[] request)
        {
            var ack = false;
            string strBuf = ByteToStringConverters.GetString(request);
            Trace.TraceInformation("TRG0314Emulator: commands {0} received", strBuf.Replace("\r\n", ""));
            var splitArray = strBuf.Split(_EndOfCommand, StringSplitOptions.None);
            for (var i = 0; i < splitArray.Length - 1; i++)
            {
                var curStr = splitArray[i];
                ack = false;
                Trace.TraceInformation("TRG0314Emulator: processing {0}", curStr);
                
                // Each command is applied under _Lock so the worker never sees a half-applied
                // command.
                lock (_Lock)
                {
                    string strCmd = string.Empty;

                    // The settings commands share one form. The name, one space and digits at the
                    // end of the line set the value and echo the line; anything else matching the
                    // name reports the current value. "CTP.PRR 50" sets PRR and replies "OK
                    // CTP.PRR 50", while "CTP.PRR" after a reset replies "OK CTP.PRR 25".
                    if (Regex.IsMatch(curStr, _CtpDelay))
                    {
                        ack = true;
                        if (Regex.IsMatch(curStr, string.Format("{0} [0-9]+$", _CtpDelay)))
                        {
                            // UInt32.Parse throws OverflowException above 4294967295. The
                            // exception leaves this handler into Server.OnBeginRead's catch, which
                            // raises OnRequireStop and stops the emulator.
                            Trg0314Actor.Delay = UInt32.Parse(
                                Regex.Match(curStr, string.Format("{0} ([0-9]+)", _CtpDelay)).Groups[1].
                                Value);
                            strCmd = curStr;
                        }
                        else
                        {
                            strCmd = string.Format("{0} {1}", curStr, Trg0314Actor.Delay);
                        }
                    }
                    if (Regex.IsMatch(curStr, _CtpDebug))
                    {
                        ack = true;
                        if (Regex.IsMatch(curStr, string.Format("{0} [0-9]+$", _CtpDebug)))
                        {
                            Trg0314Actor.Debug = UInt32.Parse(
                                Regex.Match(curStr, string.Format("{0} ([0-9]+)", _CtpDebug)).Groups[1].
                                Value);
                            strCmd = curStr;
                        }
                        else
                        {
                            strCmd = string.Format("{0} {1}", curStr, Trg0314Actor.Debug);
                        }
                    }
                    if (Regex.IsMatch(curStr, _CtpPrr))
                    {
                        ack = true;
                        if (Regex.IsMatch(curStr, string.Format("{0} [0-9]+$", _CtpPrr)))
                        {
                            Trg0314Actor.PRR = UInt32.Parse(
                                Regex.Match(curStr, string.Format("{0} ([0-9]+)", _CtpPrr)).Groups[1].
                                Value);
                            strCmd = curStr;
                        }
                        else
                        {
                            strCmd = string.Format("{0} {1}", curStr, Trg0314Actor.PRR);
                        }
                    }
                    if (Regex.IsMatch(curStr, _CtpPacketIdStart))
                    {
                        ack = true;
                        if (Regex.IsMatch(curStr, string.Format("{0} [0-9]+$", _CtpPacketIdStart)))
                        {
                            // The value is parsed as UInt32 although PacketIdStart is 64-bit, so
                            // the same 4294967295 limit applies here.
                            Trg0314Actor.PacketIdStart = UInt32.Parse(
                                Regex.Match(curStr, string.Format("{0} ([0-9]+)", _CtpPacketIdStart)).Groups[1].
                                    Value);
                            strCmd = curStr;
                        }
                        else
                        {
                            strCmd = string.Format("{0} {1}", curStr, Trg0314Actor.PacketIdStart);
                        }
                    }
                    if (Regex.IsMatch(curStr, _CtpPacketIdIncr))
                    {
                        ack = true;
                        if (Regex.IsMatch(curStr, string.Format("{0} [0-9]+$", _CtpPacketIdIncr)))
                        {
                            Trg0314Actor.PacketIdIncr = UInt32.Parse(
                                Regex.Match(curStr, string.Format("{0} ([0-9]+)", _CtpPacketIdIncr)).Groups[1].
                                    Value);
                            strCmd = curStr;
                        }
                        else
                        {
                            strCmd = string.Format("{0} {1}", curStr, Trg0314Actor.PacketIdIncr);
                        }
                    }
                    // Any number is accepted here. Once CurState is 1, the data worker throws on
                    // values other than 0, 1 and 4, which stops the emulator.
                    if (Regex.IsMatch(curStr, _CtpMode))
                    {
                        ack = true;
                        if (Regex.IsMatch(curStr, string.Format("{0} [0-9]+$", _CtpMode)))
                        {
                            Trg0314Actor.Mode = UInt32.Parse(
                                Regex.Match(curStr, string.Format("{0} ([0-9]+)", _CtpMode)).Groups[1].
                                Value);
                            strCmd = curStr;
                        }
                        else
                        {
                            strCmd = string.Format("{0} {1}", curStr, Trg0314Actor.Mode);
                        }
                    }
                    if (Regex.IsMatch(curStr, _CtpWaitForLandalia))
                    {
                        ack = true;
                        if (Regex.IsMatch(curStr, string.Format("{0} [0-9]+$", _CtpWaitForLandalia)))
                        {
                            Trg0314Actor.WaitForLandalia = UInt32.Parse(
                                Regex.Match(curStr, string.Format("{0} ([0-9]+)", _CtpWaitForLandalia)).Groups[1].
                                Value);
                            strCmd = curStr;
                        }
                        else
                        {
                            strCmd = string.Format("{0} {1}", curStr, Trg0314Actor.WaitForLandalia);
                        }
                    }
                    // Starting also resets the packet id to PacketIdStart, so each run numbers
                    // packets from the configured value.
                    if (Regex.IsMatch(curStr, _CtpStart))
                    {
                        ack = true;
                        strCmd = curStr;
                        Trg0314Actor.CurState = 1;
                        Trg0314Actor.CurPacketId = Trg0314Actor.PacketIdStart;
                    }
                    // Stopping returns CurState to 0, which pauses the worker's sends without
                    // closing any connection.
                    if (Regex.IsMatch(curStr, _CtpStop))
                    {
                        ack = true;
                        strCmd = curStr;
                        Trg0314Actor.CurState = 0;
                        Trg0314Actor.CurPacketId = Trg0314Actor.PacketIdStart;
                    }
                    if (Regex.IsMatch(curStr, _CtpReset))
                    {
                        ack = true;
                        strCmd = curStr;
                        // Restores defaults and empties the queue but keeps Mode, WaitForLandalia
                        // and Debug; see TRG0314Actor.Reset.
                        Trg0314Actor.Reset();
                    }
                    // The checks are separate ifs, so a line matching several names is
                    // acknowledged once, with strCmd taken from the last match.
                    if (ack)
                    {
                        Trace.TraceInformation("TRG0314Emulator: command {0} accepted", curStr);
                        ServerCmd.SendStr(string.Format("OK {0}\r\n", strCmd));
                    }
                    else
                    {
                        Trace.TraceWarning("TRG0314Emulator: command {0} rejected", curStr);
                        // Unrecognised lines also get a reply, but without the OK prefix.
                        ServerCmd.SendStr(string.Format("TRG0314Emulator: unknown command {0}\r\n", curStr));
                    }
                }
            }
        }


        /// <summary>
        /// Runs on the UDP receive callback. The packet is parsed as an XML fragment with a Rob
        /// root holding float PX through PC and an integer SL. Malformed XML or any missing or
        /// unparsable element discards the whole packet without changing state.
        /// </summary>
        private void OnLandaliaReceived(byte[] landaliaData)
        {
            if (landaliaData == null)
                return;
            var s = ByteToStringConverters.GetString(landaliaData);
            if (s == null || s.Length < 1)
                return;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            XPathDocument xpdoc;
            try
            {
                xpdoc = new XPathDocument(XmlReader.Create(new StringReader(s), settings));
            }
            catch (Exception)
            {
                Trace.TraceWarning("TRG0314Emulator: wrong packet from LANDALIA");
                return;
            }
            XPathNavigator nav = xpdoc.CreateNavigator();
            float x, y, z, a, b, c;
            int path;
            if (!TryReadFloat(nav, "/Rob/PX", out x) ||
                !TryReadFloat(nav, "/Rob/PY", out y) ||
                !TryReadFloat(nav, "/Rob/PZ", out z) ||
                !TryReadFloat(nav, "/Rob/PA", out a) ||
                !TryReadFloat(nav, "/Rob/PB", out b) ||
                !TryReadFloat(nav, "/Rob/PC", out c) ||
                !TryReadInt(nav, "/Rob/SL", out path))
            {
                Trace.TraceWarning("TRG0314Emulator: wrong packet from LANDALIA");
                return;
            }
            
            // The pose, path and sending flag change together under the lock, so the worker sends
            // either the old pose or the new one, never a mix.
            lock(_Lock)
            {
                Trg0314Actor.CurPosX = x;
                Trg0314Actor.CurPosY = y;
                Trg0314Actor.CurPosZ = z;
                Trg0314Actor.CurPosA = a;
                Trg0314Actor.CurPosB = b;
                Trg0314Actor.CurPosC = c;
                Trg0314Actor.Path = path;
                IsLandaliaStartedSending = true;
                
                //Если Режим Repeat, то при приеме пакета от Кука тут же отсылаем данный пакет обратно в Кука
                //без ожидания окончания интервала PRR. Это нужно для того, чтобы движение Repeat было более плавным
                if (Trg0314Actor.Mode == 4 && Trg0314Actor.CurState == 1)
                {
                    // In mode 4 this callback sends instead of the worker, once per LANDALIA
                    // packet, so the data rate follows the LANDALIA send rate. The inner lock on
                    // the same object just re-enters, since Monitor locks are reentrant on the
                    // owning thread.
                    uint CtpState = 1;
                    lock (_Lock)
                    {
                        Trg0314DataMessage dmessage = new Trg0314DataMessage(
                            CtpState,
                            Trg0314Actor.Path,
                            0,
                            Trg0314Actor.CurPacketId,
                            Trg0314Actor.CurPosX,
                            Trg0314Actor.CurPosY,
                            Trg0314Actor.CurPosZ,
                            Trg0314Actor.CurPosA,
                            Trg0314Actor.CurPosB,
                            Trg0314Actor.CurPosC);
                        // The flag was set true just above under the same lock, so this send
                        // always takes place. WaitForLandalia is not consulted on this path.
                        if (IsLandaliaStartedSending)
                            ServerData.Send(dmessage.GetPacketAsBytes());
                    }
                    Trg0314Actor.CurPacketId += Trg0314Actor.PacketIdIncr;
                }
            }
            // Every valid packet is queued whatever the mode, with state 0 and the packet id
            // current at this moment. This runs outside the lock. Only the worker's mode 1 branch
            // and Reset remove items.
            Trg0314Actor.Enqueue(new Trg0314DataMessage(0, Trg0314Actor.Path, 0, Trg0314Actor.CurPacketId, x, y, z, a, b, c));
        }

        /// <summary>
        /// Leaves value at 0 and returns false when the node is missing or its text does not parse.
        /// float.TryParse uses the current culture, as does the formatting in CoordPlus.
        /// </summary>
        private static bool TryReadFloat(XPathNavigator nav, string xpath, out float value)
        {
            value = 0;
            XPathNavigator node = nav.SelectSingleNode(xpath);
            return node != null && float.TryParse(node.ToString(), out value);
        }

        /// <summary>
        /// Works like TryReadFloat, for the integer SL element.
        /// </summary>
        private static bool TryReadInt(XPathNavigator nav, string xpath, out int value)
        {
            value = 0;
            XPathNavigator node = nav.SelectSingleNode(xpath);
            return node != null && int.TryParse(node.ToString(), out value);
        }
    }
}
