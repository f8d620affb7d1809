using System;
using System.CodeDom;
using System.Diagnostics;
using System.Linq;
using System.Text;
using FastSendDriver.Enumerations;
using FastSendDriver.Responces;
using FastSendDriver.Requests;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;

namespace FastSendDriver
{
    /// <summary>
    /// Client for the laser scanner "Fast Send" driver to support direct position control 
    /// of the scanner. General interface descriptions and the individual UDP commands are defined 
    /// in the "Upto5D_FastSend_EN.pdf" document.
    /// </summary>
    public class FSDClient : IDisposable
    {
        #region Events

        /// <summary>
        /// Raised from the receive callback, so handlers run on a socket I/O thread, not on the
        /// caller's thread. An exception thrown by a handler is caught in Receive, reported through
        /// OnException, and receiving continues.
        /// </summary>
        public event Action<PositionData> OnPositionDataReceived;
        private void RiseOnPositionDataReceived(PositionData positionData)
        {
            if (OnPositionDataReceived != null)
            {
                OnPositionDataReceived(positionData);
            }
        }

        public event Action<int> OnScanStarted;
        private void RiseOnScanStarted(int startTime_ms)
        {
            if (OnScanStarted != null)
            {
                OnScanStarted(startTime_ms);
            }
        }

        public event Action<int> OnScanStopped;
        private void RiseOnScanStopped(int stopTime_ms)
        {
            if (OnScanStopped != null)
            {
                OnScanStopped(stopTime_ms);
            }
        }

        /// <summary>
        /// Raised on the I/O thread for any receive or handling failure other than disposal. The
        /// datagram that caused it is dropped, so if the failure happens before Set, the request
        /// waiting for that reply times out.
        /// </summary>
        public event Action<Exception> OnException;
        private void RiseOnException(Exception ex)
        {
            if (OnException != null)
            {
                OnException(ex);
            }
        }

        #endregion
        #region Params

        /// <summary>
        /// IP address of the star server (scanhead) to connect. This is 172.20.1.1:24674 by default
        /// depending on particular installation.
        /// </summary>
        public string RemoteIP 
        {  
            get
            {
                return _RemoteEP.Address.ToString();
            }
            set 
            {
                _RemoteEP.Address = IPAddress.Parse(value);
            }
        }

        /// <summary>
        /// Port of the star server (scanhead) to connect. This is 24674 by default depending on particular 
        /// installation.
        /// </summary>
        public int RemotePort
        {   
            get
            {
                return _RemoteEP.Port;
            }
            set
            {
                _RemoteEP.Port = value;
            }
        }

        /// <summary>
        /// Port to bind to to listen to emessages from the star server.
        /// </summary>
        public int LocalPort { get; set; }	//	int

        #endregion
        #region Attributes

        /// <summary>
        /// RemoteIP and RemotePort write into this endpoint. The socket is connected to it in
        /// Connect, so a change made after construction only takes effect at the next Connect.
        /// </summary>
        private IPEndPoint _RemoteEP = new IPEndPoint(IPAddress.Parse("172.20.1.1"), 24674);
        private UdpClient _Client;
        private IPEndPoint _LocalEP;
        private Dictionary<Packettype, AutoResetEvent> _WaitDict = new Dictionary<Packettype, AutoResetEvent>(); 

        /// <summary>
        /// Dictionary of actions to process incoming message from the star server. This depends
        /// on the function code of the message.
        /// </summary>
        Dictionary<Packettype, Action<byte[]>> _ActionDict;

        FSDRate _Rate;

        FSDMode _Mode;

        int _RasterSize;

        int _AdjustmentFactor;

        string _Version;

        PositionData _PositionData;

        #endregion
        #region Stuff

        /// <summary>
        /// Connects and sends the register message during construction, so a missing IPv4 address,
        /// a busy local port or a socket error is thrown from the constructor.
        /// </summary>
        public FSDClient(string remoteIP = "172.20.1.1", int remotePort = 24674, int localPort = 24673)
        {
            RemoteIP = remoteIP;
            RemotePort = remotePort;

            LocalPort = localPort;
            // The local endpoint is built only here; setting LocalPort later does not change which
            // port Connect binds to.
            _LocalEP = new IPEndPoint(IPAddress.Parse(GetLocalIPAddress()), LocalPort);

            Connect();
            Register();
        }

        private void Set(Packettype ptype)
        {
            var evt = CreateOrGet(ptype);
            evt.Set();
        }

        /// <summary>
        /// Takes the request's packet type but waits on the event of its response type. Throws
        /// TimeoutException when no matching reply has been processed within time_ms (500 ms by
        /// default).
        /// </summary>
        private void WaitOne(Packettype ptype, int time_ms = 500)
        {
            var evt = CreateOrGet(ptype.ResponseFunctionCode);
            if (ptype.ResponseFunctionCode != null)
            {
                if (!evt.WaitOne(time_ms))
                    throw new TimeoutException(String.Format("FSDClient: no answer to {0} within {1} ms", ptype, time_ms));
            }
        }

        /// <summary>
        /// One AutoResetEvent per response type, created on first use and then reused. The lock is
        /// needed because the receive thread and calling threads can both create entries. Because
        /// the instance is shared, a reply signalled just before WaitOne starts is not lost: the
        /// event stays set until one waiter consumes it.
        /// </summary>
        private AutoResetEvent CreateOrGet(Packettype ptype)
        {
            lock (_WaitDict)
            {
                AutoResetEvent evt = null;
                _WaitDict.TryGetValue(ptype, out evt);
                if (evt == null)
                {
                    evt = new AutoResetEvent(false);
                    _WaitDict.Add(ptype, evt);
                }
                return evt;
            }
        }

        /// <summary>
        /// Returns the first IPv4 entry in the order DNS lists them. On a host with several
        /// adapters, this choice decides which interface the client binds to.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("Local IP Address Not Found!");
        }    

        /// <summary>
        /// Exactly one receive is pending at a time, because each completion re-arms the next
        /// BeginReceive. ObjectDisposedException, raised once Disconnect closes the socket, ends
        /// the loop silently.
        /// </summary>
        void Receive(IAsyncResult ar)
        {
            try
            {
                UdpClient u = (UdpClient)ar.AsyncState;
                IPEndPoint remoteEP = null;
                Byte[] receiveBytes = u.EndReceive(ar, ref remoteEP);
                RiseOnReceived(receiveBytes);
                if (u != null)
                {
                    u.BeginReceive(new AsyncCallback(Receive), u);
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                RiseOnException(ex);
                // Re-arm after a failure so that one malformed datagram or failing handler does
                // not stop all later replies.
                UdpClient u = (UdpClient)ar.AsyncState;
                if (u.Client != null)
                    u.BeginReceive(new AsyncCallback(Receive), u);
            }
        }

        /// <summary>
        /// Built on first use. Codes not listed here are only traced, and OnReceived still gets the
        /// raw datagram.
        /// </summary>
        Dictionary<Packettype, Action<byte[]>> actionDict
        {
            get
            {
                if (_ActionDict == null)
                {
                    _ActionDict = new Dictionary<Packettype, Action<byte[]>>()
                    {
                        { Packettype.ISCR, ProcISCR },
					    { Packettype.IMOD, ProcIMOD },
					    { Packettype.IGRD, ProcIGRD },
					    { Packettype.IADJ, ProcIADJ },	
					    { Packettype.SCN1, ProcSCN1 },
                        { Packettype.SCN0, ProcSCN0 },
                        { Packettype.VERS, ProcVERS },
                        { Packettype.POSD, ProcPOSD },
                    };
                }
                return _ActionDict;
            }
        }

        /// <summary>
        /// Needs an open connection, because _Client is null after Disconnect. The datagram goes to
        /// the endpoint given to UdpClient.Connect.
        /// </summary>
        void SendCommand(RequestCommandBase cmd)
        {
            if (cmd.FunctionCode.ResponseFunctionCode != null)
                CreateOrGet(cmd.FunctionCode.ResponseFunctionCode).Reset(); // an answer that came too late to an earlier request is not this one's
            Byte[] bytes = cmd.GetDatagram();
            _Client.Send(bytes, bytes.Length);
        }

        /// <summary>
        /// The per-type handler runs before OnReceived, so OnReceived subscribers already see the
        /// cached value updated and any waiting request released.
        /// </summary>
        void RiseOnReceived(byte[] datagram)
        {
            Action<byte[]> action = null;
            Packettype ptype = GetPackettype(datagram);
            actionDict.TryGetValue(ptype, out action);

            if (action != null)
            {
                action(datagram);
            }
            else
            {
                Trace.TraceError("FSDClient: define action for the message with function code {0}", ptype);
            }

            if (OnReceived != null)
            {
                OnReceived(datagram);
            }
        }

        /// <summary>
        /// Reads the first 4 bytes in the reverse of BitConverter's order. On a little-endian host,
        /// the bytes 00 00 00 01 give 1. A datagram shorter than 4 bytes throws ArgumentException.
        /// </summary>
        public static Packettype GetPackettype(byte[] data)
        {
            return Packettype.GetFrom(FSDResponseBase.GetInt(FSDResponseBase.GetBytes(4, data), true));
        }

        public event Action<byte[]> OnReceived;

        #endregion
        #region Command, State

        /// <summary>
        /// Disconnect runs first so that a repeated Connect closes the old socket and frees the
        /// local port before binding again.
        /// </summary>
        public void Connect()
        {
            Disconnect();
            try
            {   
                _Client = new UdpClient(_LocalEP);
                // Connecting the UDP socket fixes the default destination for Send and makes the
                // socket drop datagrams from other sources.
                _Client.Connect(_RemoteEP);
                _Client.BeginReceive(new AsyncCallback(Receive), _Client);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Returns at once when not connected, so it can be called repeatedly. The unregister
        /// message is sent while the socket is still open.
        /// </summary>
        public void Disconnect()
        {
            if (_Client == null)
            {
                return;
            }
            try
            {
                Unregister();
                _Client.Close();
                _Client = null;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Each setter blocks until the device answers, so the scan starts only after all four
        /// settings have been confirmed.
        /// </summary>
        public void Test()
        {
            Register();
            Trace.TraceInformation(Version);

            Rate = FSDRate.Rate_1ms;
            RasterSize = 1000;
            AdjustmentFactor = 300;
            Mode = FSDMode.PGM;

            ScanOn();            
            Thread.Sleep(1000);
            ScanOff();

            Unregister();
        }

        #endregion
        #region Requests

        /// <summary>
        /// Send data, to register fast sederver client. Actually, every command is sent by registered client. 
        /// If for some reason client is disconnected/unregistered, connected/registered it again.
        /// </summary>
        public void Register()
        {
            // Sent without waiting for any reply, so registration is not confirmed here.
            SendCommand(new HelloRequest());
            Trace.TraceInformation("FSDClient: register client");
        }

        public void Unregister()
        {
            SendCommand(new StopRequest());
            Trace.TraceInformation("FSDClient: unregister client");
        }

        /// <summary>
        /// Blocks until SCN1 is processed. ProcSCN1 stores the timestamp before signalling, so the
        /// trace below shows the new value.
        /// </summary>
        public void ScanOn()
        {
            var r = new ScanOnRequest();
            SendCommand(r);
            WaitOne(r.FunctionCode);
            Trace.TraceInformation("FSDClient: scan on at {0} ms", ScanOnTimestamp);
        }

        public void ScanOff()
        {
            var r = new ScanOffRequest();
            SendCommand(r);
            WaitOne(r.FunctionCode);
            Trace.TraceInformation("FSDClient: scan off at {0} ms", ScanOffTimestamp);
        }

        /// <summary>
        /// Null until the first SCN1 reply. ScanOffTimestamp is cleared on every SCN1, so it stays
        /// null while a scan is running.
        /// </summary>
        public int? ScanOnTimestamp { get; private set; }	//	int

        public int? ScanOffTimestamp { get; private set; }	//	int

        /// <summary>
        /// The field is written before Set, so the getter or setter waiting on this reply returns
        /// the new value.
        /// </summary>
        void ProcISCR(byte[] datagram)
        {
            SamplingRateResponce resp = new SamplingRateResponce(datagram);
            _Rate = resp.Rate;
            Set(resp.FunctionCode);
        }

        /// <summary>
        /// Sampling rate of the fast send driver. The sampling rate can only be set, when scanning mode 
        /// is off. For the current device, the supported sampling rates are 1 ms, 2 ms, 4 ms, 
        /// 6 ms and 12 ms. WARNING: provide unsupported rate doesn't cause early return and error information.
        /// If you set unsupported or wrong rate, the device will ignore this message and state will 
        /// still be the same.
        /// </summary>
        public FSDRate Rate
        {
            // Every read is a network round trip. It blocks for up to 500 ms and throws
            // TimeoutException if the device does not answer.
            get 
            {
                var req = new SamplingRateGetRequest();
                SendCommand(req);
                WaitOne(req.FunctionCode);                
                Trace.TraceInformation("FSDClient: Rate.get = {0}", _Rate.Value);
                return _Rate; 
            }
            set 
            {
                var req = new SamplingRateSetRequest(value);
                SendCommand(req);
                WaitOne(req.FunctionCode);
                // The traced value comes from the device's reply, not from the requested value.
                Trace.TraceInformation("FSDClient: Rate.set = {0}", _Rate.Value);
            }
        }

        void ProcIMOD(byte[] datagram)
        {
            ModeResponce resp = new ModeResponce(datagram);
            _Mode = resp.Mode;
            Set(resp.FunctionCode);
        }

        /// <summary>
        /// Mode of the fast send driver. The mode can only be set, when scanning mode is off.
        /// </summary>
        public FSDMode Mode
        {
            get
            {
                var req = new ModeGetRequest();
                SendCommand(req);
                WaitOne(req.FunctionCode);
                Trace.TraceInformation("FSDClient: Mode.get = {0}", _Mode);
                return _Mode;
            }
            set
            {
                var req = new ModeSetRequest(value);
                SendCommand(req);
                WaitOne(req.FunctionCode);
                Trace.TraceInformation("FSDClient: Mode.set = {0}", _Mode);
            }
        }

        void ProcIGRD(byte[] datagram)
        {
            var resp = new RasterSizeResponce(datagram);
            _RasterSize = resp.Raster;
            Set(resp.FunctionCode);
        }

        /// <summary>
        /// The raster size of the fast send driver. The raster size can only be set, when scanning mode 
        /// is off. The range of available raster sizes depend on the connected hardware but will 
        /// typically be within a range from 50 μm to 32767 μm.
        /// </summary>
        public int RasterSize
        {
            get
            {
                var req = new RasterSizeGetRequest();
                SendCommand(req);
                WaitOne(req.FunctionCode);
                Trace.TraceInformation("FSDClient: RasterSize.get = {0} in μm", _RasterSize);
                return _RasterSize;
            }
            set
            {
                var req = new RasterSizeSetRequest(value);
                SendCommand(req);
                WaitOne(req.FunctionCode);
                Trace.TraceInformation("FSDClient: RasterSize.set = {0} in μm", _RasterSize);
            }
        }

        void ProcIADJ(byte[] datagram)
        {
            var resp = new AdjustmentFactorResponce(datagram);
            _AdjustmentFactor = resp.Adjustment;
            Set(resp.FunctionCode);
        }

        /// <summary>
        /// The adjustment factor of the fast send driver. The adjustment factor can only be set, when scanning mode
        /// is off. The adjustment factor defines how each circle diameter is changed in temporal sequence
        /// of scanning. Value is expected to be between 100 and 1000 depending on particular installation.
        /// </summary>
        public int AdjustmentFactor
        {
            get
            {
                var req = new AdjustmentGetRequest();
                SendCommand(req);
                WaitOne(req.FunctionCode);
                Trace.TraceInformation("FSDClient: AdjustmentFactor.get = {0}", _AdjustmentFactor);
                return _AdjustmentFactor;
            }
            set
            {
                var req = new AdjustmentSetRequest(value);
                SendCommand(req);
                WaitOne(req.FunctionCode);
                Trace.TraceInformation("FSDClient: AdjustmentFactor.set = {0}", _AdjustmentFactor);
            }
        }

        void ProcSCN1(byte[] datagram)
        {
            var resp = new ScanOnResponce(datagram);
            ScanOnTimestamp = resp.TimeStamp;
            ScanOffTimestamp = null;
            // The event is raised before Set, so ScanOn returns only after the OnScanStarted
            // handlers have finished.
            RiseOnScanStarted((int)ScanOnTimestamp);
            Set(resp.FunctionCode);
        }

        void ProcSCN0(byte[] datagram)
        {
            var resp = new ScanOffResponce(datagram);
            ScanOffTimestamp = resp.TimeStamp;
            RiseOnScanStopped((int)ScanOffTimestamp);
            Set(resp.FunctionCode);
        }

        void ProcVERS(byte[] datagram)
        {
            var resp = new VersionResponce(datagram);
            _Version = string.Format("{0}.{1}:{2}", resp.Major, resp.Minor, resp.Build);
            Set(resp.FunctionCode);
        }

        public string Version
        {
            get
            {
                var req = new VersionRequest();
                SendCommand(req);
                WaitOne(req.FunctionCode);
                Trace.TraceInformation("FSDClient: Version.get = {0}", _Version);
                return _Version;
            }
        }

        void ProcPOSD(byte[] datagram)
        {
            var resp = new PositionDataResponce(datagram);
            _PositionData = resp.PositionData;
            // Raised for every POSD datagram, whether or not a PositionData read is waiting for
            // it.
            RiseOnPositionDataReceived(resp.PositionData);
            Set(resp.FunctionCode);
        }
        
        public PositionData PositionData
        {
            get
            {
                var req = new PositionDataRequest();
                SendCommand(req);
                WaitOne(req.FunctionCode);
                Trace.TraceInformation("FSDClient: PositionData.get = {0}", _PositionData);
                return _PositionData;
            }
        }

        #endregion
        #region IDisposable

        /// <summary>
        /// Every wait event is set first, so threads blocked in WaitOne return at once instead of
        /// running into the timeout. The waiting getters then return the last cached value.
        /// </summary>
        public void Dispose()
        {
            if (_WaitDict != null)
            {
                foreach (var k in _WaitDict)
                {
                    if (k.Value != null)
                    {
                        k.Value.Set();
                    }
                }
                _WaitDict.Clear();
                _WaitDict = null;
            }

            Disconnect();
        }

        #endregion         
    } // EOC
} // EON
