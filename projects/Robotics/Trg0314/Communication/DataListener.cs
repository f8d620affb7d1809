/*
 * Receives a binary stream from a device over TCP and cuts it into fixed 40-byte packets. A
 * BeginRead chain copies each received chunk into a shared circular queue and signals
 * _QueueWaitHandler; a BackgroundWorker waits on that signal, dequeues packets while Dequeue
 * returns them, and raises each as a Trg0314DataMessage through OnPacketReceived. Bytes that do
 * not yet fill a packet stay queued for the next chunk. Failures are reported through OnWarning
 * and OnError as well as Trace. Disconnect cancels the worker, waits for it when the queue still
 * holds bytes, then closes the stream and client.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.ComponentModel;

namespace Trg0314.Communication
{
    public class DataListener : IDisposable
    {
        protected TcpClient _Listener;
        protected NetworkStream _NetStream;

        public string IP { get; set; }
        public int Port { get; set; }
        public bool Connected { get; private set; }

        private byte[] _Buffer = new byte[1024 * 1024 * 10];

        /// <summary>
        /// Shared by the read callback, which enqueues, and the worker thread, which dequeues.
        /// </summary>
        protected CircularQueue<byte> _Queue = new CircularQueue<byte>(1024 * 1024 * 100, 1);
        /// <summary>
        /// Example: a 100-byte read yields two packets and leaves 20 bytes queued until more
        /// arrive.
        /// </summary>
        private const int _PacketSize = 40;
        protected BackgroundWorker _QueueBW;
        /// <summary>
        /// Signalled after each read and by StopWorker; one signal can release several packets
        /// because the worker drains the queue each time it wakes.
        /// </summary>
        protected AutoResetEvent _QueueWaitHandler = new AutoResetEvent(false);
        protected AutoResetEvent _StopListenerHandler = new AutoResetEvent(false);

        public DataListener()
        {
            Console.Write("DataListener: creating");
            Connected = false;
            _Listener = new TcpClient();
            _QueueBW = new BackgroundWorker();
            _QueueBW.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// The worker starts before the socket, so the first chunk's signal has a waiter. Connected
        /// becomes true only if every step succeeds; ObjectDisposedException returns without
        /// rethrowing and leaves it false, while any other exception closes the client and is
        /// rethrown.
        /// </summary>
        public void Connect(string ip, int port)
        {
            IP = ip;
            Port = port;
            if (Connected)
                Disconnect();

            Trace.TraceInformation("DataListener: connecting to {0}:{1}", IP, Port);

            StartWorker();

            try
            {
                Console.Write("DataListener: Connect");
                // A closed TcpClient cannot connect again, so a fresh one is created each time.
                _Listener?.Close();
                _Listener = new TcpClient();
                _Listener.Connect(IP, port);

                _NetStream = _Listener.GetStream();
                _NetStream.BeginRead(_Buffer, 0, _Buffer.Length, OnBeginRead, _NetStream);
            }
            catch (ObjectDisposedException ode)
            {
                Trace.TraceWarning(string.Format($"DataListener: ObjectDisposedException after starting listening"));
                RiseOnWarning(ode);
                return;
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format($"DataListener: Exception after starting listening: {ex}"));
                RiseOnError(ex);
                _Listener.Close();
                throw;
            }
            Connected = true;
        }
        private void OnBeginRead(IAsyncResult ar)
        {
            try
            {
                var _stream = (NetworkStream)ar.AsyncState;
                if (_stream.CanRead)
                {
                    int byteCount = _stream.EndRead(ar);
                    if (byteCount == 0)
                        return; // the device closed the connection
                    byte[] buffer = new byte[byteCount];

                    Buffer.BlockCopy(_Buffer, 0, buffer, 0, byteCount);

                    // The whole chunk is queued without regard to packet boundaries; splitting is
                    // the worker's job.
                    _Queue.Enqueue(buffer);

                    if (_stream.CanRead)
                        _stream.BeginRead(_Buffer, 0, _Buffer.Length, OnBeginRead, _stream);
                }
            }
            catch (ObjectDisposedException ode)
            {
                RiseOnWarning(ode);
                Trace.TraceWarning(string.Format($"TRG0314Wrapper: ObjectDisposedException on begin read"));
                return;
            }
            catch (Exception ex)
            {
                RiseOnError(ex);
                Trace.TraceError(string.Format($"TRG0314Wrapper: Exception on begin read: {ex}"));
                return;
            }
            finally
            {
                 // Runs on every path, including the 0-byte return and exceptions, so the worker
                 // wakes after every completed read.
                 _QueueWaitHandler.Set();
            }
        }


        /// <summary>
        /// DoWork is subscribed only when the worker is idle and StopWorker unsubscribes it, so one
        /// run never has the handler attached twice.
        /// </summary>
        private void StartWorker()
        {
            if (!_QueueBW.IsBusy)
            {
                _QueueBW.DoWork += _QueueBW_DoWork;
                _QueueBW.RunWorkerAsync();
            }
        }
        /// <summary>
        /// CancelAsync only sets CancellationPending; the extra Set wakes the worker from WaitOne
        /// so it can see the flag.
        /// </summary>
        private void StopWorker()
        {
            if (_QueueBW.IsBusy)
            {
                _QueueBW.CancelAsync();
                _QueueBW.DoWork -= _QueueBW_DoWork;
                _QueueWaitHandler.Set();
            }
        }
        /// <summary>
        /// Runs on the worker thread until cancellation is requested and the queue reports no full
        /// packet. A handler exception for one packet is reported and the loop moves on to the
        /// next.
        /// </summary>
        protected virtual void _QueueBW_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                while (!_QueueBW.CancellationPending || _Queue.CanDequeue(_PacketSize)) // a part of a packet is not waited for
                {
                    // Blocks until a read completes or StopWorker signals; the inner loop then
                    // drains every packet the queue yields.
                    _QueueWaitHandler.WaitOne();
                    byte[] packetBuffer = null;
                    while ((packetBuffer = _Queue.Dequeue(_PacketSize)) != null)
                    {
                        try
                        {
                            RiseOnPacketReceived(new Trg0314DataMessage(packetBuffer));
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.TraceWarning(ex.ToString());
                            RiseOnError(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning(ex.ToString());
            }
            finally
            {
                // Releases Disconnect, then discards any leftover partial packet so a later
                // Connect starts on an empty queue.
                _StopListenerHandler.Set();
                _Queue.Clean();
            }
        }

        #region Public members
        public event Action<Trg0314DataMessage> OnPacketReceived;
        private void RiseOnPacketReceived(Trg0314DataMessage packet)
        {
            OnPacketReceived?.Invoke(packet);
        }

        public event Action<Exception> OnWarning;
        private void RiseOnWarning(Exception ex)
        {
            OnWarning?.Invoke(ex);
        }

        public event Action<Exception> OnError;
        private void RiseOnError(Exception ex)
        {
            OnError?.Invoke(ex);
        }
        /// <summary>
        /// Waits for the worker only when the queue still holds bytes; otherwise the stream and
        /// client are closed at once, and Connected is cleared in every case.
        /// </summary>
        public void Disconnect()
        {
			Trace.TraceInformation("DataListener: diconnecting from {0}:{1}", IP, Port);
            StopWorker();

            if (!_Queue.IsEmpty())
                _StopListenerHandler.WaitOne();

            if (_NetStream != null)
            {
                _NetStream.Close();
                _NetStream.Dispose();
                _NetStream = null;
            }
            if (_Listener != null)
                _Listener.Close();

            Connected = false;
        }

        /// <summary>
        /// Synchronous; when not connected it only traces an error and does not throw.
        /// </summary>
        public void Write(byte[] buffer)
        {
            if (_NetStream != null && _NetStream.CanWrite)
                _NetStream.Write(buffer, 0, buffer.Length);
            else
                Trace.TraceError("DataListener: cannot write to steram");
        }

        #endregion
        #region IDisposable Members

        /// <summary>
        /// Disconnects first so the worker is stopped before it is disposed.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            _QueueBW.Dispose();

            Trace.TraceInformation("DataListener: disposing");
        }

        #endregion
    }
}
