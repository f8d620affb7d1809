/*
 * Wraps a TCP listener that accepts one client and then reads from it in a self-rearming
 * asynchronous loop. Each received chunk goes to OnPacketReceived and is optionally echoed back.
 * Start opens the listener and Listen arms one accept. ConnectionHandler stores the client stream
 * and starts a BackgroundWorker whose only job is to issue the first BeginRead; every later read
 * is issued from OnBeginRead. Send, SendStr and Receive use the same stream synchronously.
 * Failures in reading, sending or receiving raise OnRequireStop so the owner can tear everything
 * down.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace Trg0314
{
    public class Server
    {
        private string Ip;
        private int Port;
        private TcpListener Listener;
        private TcpClient Client;
        private NetworkStream Stream;
        private BackgroundWorker BWListener;

        public event Action<byte[]> OnPacketReceived;
        private void RiseOnPacketReceived(byte[] packet)
        {
            if (OnPacketReceived != null)
                OnPacketReceived(packet);
        }

        public event Action OnRequireStop;
        private void RiseStop()
        {
            if (OnRequireStop != null)
                OnRequireStop();
        }

        /// <summary>
        /// When true, OnBeginRead writes every received chunk back to the client before raising
        /// OnPacketReceived.
        /// </summary>
        public bool DoNeedAnswer
        {
            get
            {
                return _DoNeedAnswer;
            }
            set
            {
                _DoNeedAnswer = value;
            }
        }
        private bool _DoNeedAnswer = false;

        private Server()
        {
        }
        public Server(string ip, int port)
        {
            Ip = ip;
            Port = port;
        }
        /// <summary>
        /// Calls Stop first, so a second Start releases the previous listener, client and worker
        /// before binding the port again. The listener binds to every local address; the stored Ip
        /// is not used for it.
        /// </summary>
        public void Start()
        {
            Stop();
            Listener = new TcpListener(System.Net.IPAddress.Any, Port);
            Listener.Start(); 
        }
        public void Stop()
        {
            if (Stream != null)
            {
                Stream.Close();
                Stream.Dispose();
                Stream = null;
            }
            if (Client != null)
                Client.Close();
            if (Listener != null)
                Listener.Stop();

            Stream = null;
            Client = null;
            Listener = null;

            BWListenerStop();
        }
        /// <summary>
        /// Pumps Windows messages while the worker finishes. It then detaches DoWork so the next
        /// BWListenerStart does not attach a second copy of the handler.
        /// </summary>
        private void BWListenerStop()
        {
            if (BWListener != null)
            {
                if (BWListener.IsBusy)
                    BWListener.CancelAsync();
                while (BWListener.IsBusy)
                    Application.DoEvents();
                BWListener.DoWork -= DoWorkListener;
            }
        }
        /// <summary>
        /// Arms exactly one accept, and the handler does not re-arm it, so another client is
        /// accepted only after Start and Listen run again.
        /// </summary>
        public void Listen()
        {
            Listener.BeginAcceptTcpClient(new AsyncCallback(ConnectionHandler), null);
        }
        private void ConnectionHandler(IAsyncResult result)
        {
            try
            {
                // Stop may already have nulled the listener when this callback runs. If the
                // listener was stopped while the accept was pending, EndAcceptTcpClient throws
                // ObjectDisposedException, which is caught below.
                if (Listener != null)
                {
                    Client = Listener.EndAcceptTcpClient(result);
                    Stream = Client.GetStream();
                    BWListenerStart();
                }
            }
            catch (ObjectDisposedException)
            {
                Trace.TraceWarning("(Server): ObjectDisposedException after conneciton handling");
            }
        }
        
        private void BWListenerStart()
        {
            if (BWListener == null)
            {
                BWListener = new BackgroundWorker();
            }
            BWListener.WorkerSupportsCancellation = true;
            BWListener.DoWork += DoWorkListener;
            if (!BWListener.IsBusy)
            {
                BWListener.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Returns right after issuing the first BeginRead, so the worker is busy only briefly; the
        /// read loop continues through OnBeginRead callbacks.
        /// </summary>
        private void DoWorkListener(object sender, DoWorkEventArgs e)
        {
            try
            {
                Stream.BeginRead(buf, 0, buf.Length, OnBeginRead, Stream);
            }
            catch (ObjectDisposedException)
            {
                Trace.TraceWarning("(Server): ObjectDisposedException after begin read");
            }
        }
        private void OnBeginRead(IAsyncResult ar)
        {
            try
            {
                NetworkStream ns = (NetworkStream)ar.AsyncState;
                int count = ns.EndRead(ar);
                // Returning without another BeginRead ends the read loop for this connection.
                if (count == 0)
                    return; // the client closed the connection
                // The shared buf is cleared and reused for the next read, so handlers get their
                // own copy sized to the bytes actually read.
                byte[] buffer = new byte[count];
                Array.Copy(buf, 0, buffer, 0, count);
                if (DoNeedAnswer)
                   ns.Write(buffer, 0, buffer.Length);
                if (count > 0)
                    RiseOnPacketReceived(buffer);
                Array.Clear(buf, 0, buf.Length);
                ns.BeginRead(buf, 0, buf.Length, OnBeginRead, ns);
            }
            catch (ObjectDisposedException)
            {
                Trace.TraceWarning("(Server): ObjectDisposedException after end/begin read");
            }
            catch (Exception e)
            {
                // Any other failure, such as an exception thrown by an OnPacketReceived handler,
                // ends the read loop and asks the owner to stop.
                Trace.TraceWarning("(Server): Exception after end/begin read: {0}", e.ToString());
                RiseStop();
            }
        }

        /// <summary>
        /// Throws when there is no writable stream, for example before a client connects or after
        /// Stop. The failure is logged, OnRequireStop is raised, and the exception still reaches
        /// the caller.
        /// </summary>
        public void Send(byte[] data)
        {
            try
            {
                if (Stream != null && Stream.CanWrite)
                    Stream.Write(data, 0, data.Length);
                else
                    throw new Exception("Cannot write to network stream.");
            }
            catch (Exception e)
            {
                Trace.TraceWarning("(Server): Exception after send data over network: {0}", e.ToString());
                RiseStop();
                throw e;
            }
        }

        /// <summary>
        /// Encoding.ASCII replaces every character outside 0–127 with '?'.
        /// </summary>
        public void SendStr(string data)
        {
            Send(Encoding.ASCII.GetBytes(data));
        }

        /// <summary>
        /// Blocks until exactly bytes bytes have arrived. With bytes = 10 and reads returning 4
        /// then 6, read goes 0, 4, 10 and the loop ends. A read of 0 means the peer closed early
        /// and becomes an EndOfStreamException.
        /// </summary>
        public byte[] Receive(int bytes)
        {
            byte[] data = new byte[bytes];
            try
            {
                for (int read = 0, count; read < bytes; read += count)
                    if ((count = Stream.Read(data, read, bytes - read)) == 0)
                        throw new System.IO.EndOfStreamException("(Server): the connection closed before all bytes came");
            }
            catch (Exception e)
            {
                Trace.TraceWarning("(Server): Exception after receive data over network: {0}", e.ToString());
                RiseStop();
                throw e;
            }
            return data;
        }

        /// <summary>
        /// A 10 MiB (10 × 1024 × 1024 bytes) buffer shared by every BeginRead on this instance.
        /// </summary>
        byte[] buf = new byte[10485760];
    }
}
