/*
 * Keeps one TCP connection to a device, sends raw bytes and reads the replies asynchronously as
 * ASCII lines ended by CR and LF. Connect creates the client and then starts a chain of BeginRead
 * callbacks, each of which appends received bytes to a shared list until both a 13 and a 10 byte
 * have been seen, then wraps the text in a Trg0314CommandMessage. Each finished line is stored as
 * the last answer, signals a wait handle and is raised through OnPacketReceived. SendReceive
 * relies on that handle: it resets it, sends, and blocks until the next finished line or the
 * receive timeout. Connect must run before Send or SendReceive.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;
using System.Threading;

namespace Trg0314.Communication
{
    public class Commander : IDisposable
    {
        /// <summary>
        /// Replaced by a new instance on every connect and set to null by Disconnect, so readers go
        /// through the null checks in Connected and ClientStream.
        /// </summary>
        private TcpClient _Client { get; set; }

        public string IP { get; private set; }
        public int Port { get; private set; }

        /// <summary>
        /// Null whenever the connection is not established; Send turns that into an exception.
        /// </summary>
        private Stream ClientStream { get { return (_Client != null && Connected) ? _Client.GetStream() : null; } }
        /// <summary>
        /// With no client the ?. yields null, which never equals Established, so this is false
        /// before the first Connect and after Disconnect.
        /// </summary>
        public bool Connected { get { return _Client?.GetState() == TcpState.Established; } }

        /// <summary>
        /// Milliseconds; applied to the socket in Connect_Int and also used by SendReceive as the
        /// time it waits for an answer line.
        /// </summary>
        protected int _ReceiveTimeout = 5000;
        protected int _SendTimeout = 5000;
        protected int _ReceiveBufferSize = Int32.MaxValue;
        protected int _SendBufferSize = Int32.MaxValue;

        private AutoResetEvent _WaitMsg = new AutoResetEvent(false);

        /// <summary>
        /// Reused by every BeginRead; OnBeginRead copies the received bytes out before issuing the
        /// next read.
        /// </summary>
        protected byte[] _Buffer = new byte[1024 * 1024 * 10];

        /// <summary>
        /// Bytes of the line being assembled; kept across reads, so a line split over two TCP reads
        /// is joined here.
        /// </summary>
        private List<byte> last = new List<byte>();
        /// <summary>
        /// Set separately when byte 13 or byte 10 is seen; a line ends only once both are set, in
        /// either order, and both are cleared after each line.
        /// </summary>
        private bool _RByteFlag = false;
        private bool _NByteFlag = false;

        /// <summary>
        /// Written on the read callback's thread and read by SendReceive after _WaitOKMessage
        /// fires.
        /// </summary>
        private string _LastOkMessage = string.Empty;
        private AutoResetEvent _WaitOKMessage = new AutoResetEvent(false);

        public Commander()
        {
            Trace.TraceInformation("Commander: creating");
        }

        public Commander(string ip, int port)
        {
            IP = ip;
            Port = port;
            Trace.TraceInformation("Commander: creating with IP={0} and Port={1}", ip, port);
        }

        public void Connect()
        {
            Connect(IP, Port);
        }
        /// <summary>
        /// Stores the endpoint first, so the parameterless overload and later log lines use it; an
        /// open connection is closed before the new client connects synchronously and reading
        /// starts.
        /// </summary>
        public void Connect(string ip, int port)
        {
            IP = ip;
            Port = port;
            Trace.TraceInformation("Commander: connecting to IP={0}:{1}", IP, Port);
            if (Connected)
                Disconnect();

            Connect_Int();

            StartListening();
        }

        /// <summary>
        /// TcpClient.Connect blocks and throws on failure, in which case StartListening is never
        /// reached.
        /// </summary>
        private void Connect_Int()
        {
            _Client = new TcpClient();
            _Client.ReceiveTimeout = _ReceiveTimeout;
            _Client.SendTimeout = _SendTimeout;
            _Client.ReceiveBufferSize = _ReceiveBufferSize;
            _Client.SendBufferSize = _SendBufferSize;
            _Client.Connect(IP, Port);
        }

        public void Disconnect()
        {
            if (IP != null && IP.Length > 0 && Port != 0)
                Trace.TraceInformation("Commander: disconnecting from {0}:{1}", IP, Port);

            if (ClientStream != null && ((NetworkStream)ClientStream).DataAvailable)
                _WaitMsg.WaitOne(500);

            ClientStream?.Dispose();

            if (_Client != null)
            {
                _Client.Close();
                _Client = null;
            }
        }



        /// <summary>
        /// Writes the whole array synchronously. ObjectDisposedException is only traced, so a write
        /// racing with Disconnect returns silently; any other failure, including the not-connected
        /// case, is traced and rethrown.
        /// </summary>
        public void Send(byte[] data)
        {
            try
            {
                Stream stream = ClientStream;
                if (stream != null && stream.CanWrite)
                {
                    stream.Write(data, 0, data.Length);
                }
                else
                    throw (new Exception("Commander: Cannot write to network stream."));
            }
            catch (ObjectDisposedException)
            {
                Trace.TraceWarning(string.Format($"TRG0314Wrapper: ObjectDisposedException after sending"));
            }

            catch (Exception)
            {
                Trace.TraceWarning(string.Format($"TRG0314Wrapper: Exception after sending"));
                throw;
            }
        }

        /// <summary>
        /// Issues only the first read; OnBeginRead re-arms itself until the peer closes or an
        /// exception ends the chain.
        /// </summary>
        private void StartListening()
        {
            if (ClientStream.CanRead)
                ClientStream.BeginRead(_Buffer, 0, _Buffer.Length, OnBeginRead, ClientStream);
            else
                Trace.TraceWarning("Commander: cannot read from stream");
        }

        protected virtual void OnBeginRead(IAsyncResult ar)
        {
            try
            {
                var _stream = (NetworkStream)ar.AsyncState;
                if (_stream.CanRead)
                {
                    // A count of 0 means the peer closed; returning here stops the chain without
                    // re-arming.
                    int byteCount = _stream.EndRead(ar);
                    if (byteCount == 0)
                        return; // the device closed the connection
                    // A copy is taken because _Buffer is overwritten by the next BeginRead.
                    byte[] buffer = new byte[byteCount];
                    Buffer.BlockCopy(_Buffer, 0, buffer, 0, byteCount);

                    for (int i = 0; i < buffer.Length; i++)
                    {
                        var character = buffer[i];

                        // Example: the bytes O, K, 13, 10 set the CR flag at index 2 and the LF
                        // flag at index 3, so one message is emitted after the fourth byte.
                        if (character == 13)
                            _RByteFlag = true;
                        if (character == 10)
                            _NByteFlag = true;

                        last.Add(character);

                        if (_RByteFlag && _NByteFlag)
                        {
                            _RByteFlag = _NByteFlag = false;

                            // The text keeps its CR and LF bytes.
                            var text = Encoding.ASCII.GetString(last.ToArray());
                            var message = new Trg0314CommandMessage(text);

                            // Each CR LF pair in the message's text is stored as the visible
                            // characters backslash-r backslash-n.
                            _LastOkMessage = message.Message.Replace("\r\n", "\\r\\n");
                            // Signalled before the event handlers run, so a caller blocked in
                            // SendReceive may resume while handlers are still running on the read
                            // thread.
                            _WaitOKMessage.Set();
                            RiseOnPacketReceived(message);

                            last.Clear();
                        }
                    }
                    if (_stream.CanRead)
                        _stream.BeginRead(_Buffer, 0, _Buffer.Length, OnBeginRead, _stream);
                }
            }
            catch (ObjectDisposedException)
            {
                // No exception path re-arms BeginRead, so after any of them nothing more is
                // received until Connect runs again.
                Trace.TraceWarning(string.Format($"TRG0314Wrapper: ObjectDisposedException on begin read"));
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format($"TRG0314Wrapper: Exception on begin read: {ex}"));
            }
        }

        #region Public lib members

        public event Action<Trg0314CommandMessage> OnPacketReceived;
        /// <summary>
        /// Handlers run on the thread that completes the read, one line at a time in arrival order.
        /// </summary>
        protected void RiseOnPacketReceived(Trg0314CommandMessage message)
        {
            OnPacketReceived?.Invoke(message);
        }

        /// <summary>
        /// The command is sent as ASCII exactly as given, with no terminator added. The result is
        /// whichever line finishes first after the send; if none does within _ReceiveTimeout a
        /// TimeoutException is thrown.
        /// </summary>
        public string SendReceive(string cmd)
        {
            byte[] b = Encoding.ASCII.GetBytes(cmd);
            _WaitOKMessage.Reset(); // a line that came before is not this command's answer
            Send(b);
            if (!_WaitOKMessage.WaitOne(_ReceiveTimeout))
                throw new TimeoutException(string.Format("Commander: no answer to {0} within {1} ms", cmd, _ReceiveTimeout));

            return _LastOkMessage;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Disconnect();
            Trace.TraceInformation("Commander: disposing");
        }

        #endregion
    }
}
