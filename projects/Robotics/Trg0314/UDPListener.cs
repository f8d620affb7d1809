/*
 * Receives UDP datagrams on a bound port in a self-rearming asynchronous loop and raises
 * OnPacketReceived with each datagram's bytes. The constructor binds the socket and Start arms the
 * first receive. Each Received callback delivers the data and arms the next receive. Stop closes
 * the socket, which ends the loop through ObjectDisposedException. Start after Stop throws because
 * the socket is disposed, so the emulator builds a new listener for every run.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;

namespace Trg0314
{
    public class UDPListener
    {
        public string IP
        {
            get;
            set;
        }
        public int Port
        {
            get;
            set;
        }

        UdpClient _Client;
        /// <summary>
        /// EndReceive overwrites this with the sender of each datagram.
        /// </summary>
        IPEndPoint _RemoteEndPoint;

        /// <summary>
        /// Binds to every local address on the port; UdpClient throws here if the port is already
        /// in use.
        /// </summary>
        public UDPListener(int port)
        {
            Port = port;
            Trace.TraceInformation("UDPListener: creating with port={0}", Port);
            _Client = new UdpClient(Port);
        }

        /// <summary>
        /// Binds to the given address only; IPAddress.Parse throws FormatException on text that is
        /// not an IP address.
        /// </summary>
        public UDPListener(string ipString, int port)
        {
            IP = ipString;
            Port = port;
            Trace.TraceInformation("UDPListener: creating with ip={0} port={1}", IP, Port);
            _RemoteEndPoint = new IPEndPoint(IPAddress.Parse(IP), Port);
            _Client = new UdpClient(new IPEndPoint(IPAddress.Parse(IP), Port));
        }

        public void Start()
        {
            try
            {
                Trace.TraceInformation("UDPListener: starting (receiving)");
                _Client.BeginReceive(Received, null);
            }
            catch (Exception e)
            {
                Trace.TraceError("(UDPListener): Exception after starting: {0}", e);
                throw e;
            }
        }

        private void Received(IAsyncResult ar)
        {
            try
            {
                byte[] data = _Client.EndReceive(ar, ref _RemoteEndPoint);
                // The handler runs synchronously on this callback thread before the next receive
                // is armed, so datagrams arriving meanwhile wait in the socket buffer.
                RiseOnPacketReceived(data);
                if (_Client != null)
                    _Client.BeginReceive(Received, null);
            }
            catch (ObjectDisposedException)
            {
                Trace.TraceWarning("(UDPListener): ObjectDisposedException after receiving");
                return;
            }
            catch (Exception e)
            {
                // Any other receive failure, such as a SocketException, is logged, and receiving
                // resumes as long as the underlying socket still exists.
                Trace.TraceError("(UDPListener): Exception after end/begin read: {0}", e);
                if (_Client.Client != null)
                    _Client.BeginReceive(Received, null); // go on receiving
                return;
            }
        }


        /// <summary>
        /// Only an ObjectDisposedException from Close is swallowed; other exceptions reach the
        /// caller.
        /// </summary>
        public void Stop()
        {
            Trace.TraceInformation("UDPListener: stopping (receiving) and close connection");
            try
            {
                if (_Client != null)
                    _Client.Close();
            }
            catch (ObjectDisposedException)
            {
                Trace.TraceWarning("(UDPListener): ObjectDisposedException after stopping");
            }
            catch (Exception e)
            {
                Trace.TraceError("(UDPListener): Exception after end/begin read: {0}", e);
                throw e;
            }
        }
        
        private void RiseOnPacketReceived(byte[] data)
        {
            if (OnPacketReceived != null)
                OnPacketReceived(data);
        }
        public event Action<byte[]> OnPacketReceived;
    }
}
