using System;
using System.Collections.Generic;
using System.Threading;

namespace Utilities
{
    /// <summary>
    /// Queue whose items are handed, in order, to <c>OnProcessData</c> on a worker thread of its own
    /// </summary>
    /// <typeparam name="T">Type of the queued items</typeparam>
    public class ProcessingQueue<T> : IDisposable
    {
        private readonly Queue<T> _items = new Queue<T>();
        private readonly int _maxLength;
        private readonly ThreadPriority _priority;
        private readonly string _name;
        private Thread _worker;
        private bool _stopping;

        /// <summary>
        /// Raised on the worker thread for each queued item
        /// </summary>
        public event Action<T> OnProcessData;

        /// <param name="maxLength">Most items that wait; when full the oldest is dropped. Negative: no bound</param>
        /// <param name="priority">Priority of the worker thread</param>
        /// <param name="name">Name of the worker thread</param>
        public ProcessingQueue(int maxLength, ThreadPriority priority, string name)
        {
            _maxLength = maxLength;
            _priority = priority;
            _name = name;
        }

        /// <summary>
        /// Adds an item for the worker
        /// </summary>
        public void QueueData(T data)
        {
            lock (_items)
            {
                // When full, the oldest item is dropped before adding. Count > 0 keeps maxLength 0
                // from dequeuing an empty queue, so with 0 the queue holds just the newest item.
                if (_maxLength >= 0 && _items.Count >= _maxLength && _items.Count > 0)
                    _items.Dequeue();
                _items.Enqueue(data);
                // Wakes the worker if it waits in Work.
                Monitor.Pulse(_items);
            }
        }

        /// <summary>
        /// Starts the worker thread
        /// </summary>
        public void DoWork()
        {
            lock (_items)
            {
                // A second DoWork while the worker runs does nothing. After Stop, a new worker can
                // be started.
                if (_worker != null)
                    return;
                _stopping = false;
                // A background thread does not keep the process alive at exit.
                _worker = new Thread(Work) { Name = _name, Priority = _priority, IsBackground = true };
                _worker.Start();
            }
        }

        private void Work()
        {
            while (true)
            {
                T item;
                lock (_items)
                {
                    // The loop re-checks after each wake, since a pulse may come while the queue
                    // is still empty.
                    while (_items.Count == 0 && !_stopping)
                        Monitor.Wait(_items);
                    // Stop wins over pending items; they are not processed.
                    if (_stopping)
                        return;
                    item = _items.Dequeue();
                }
                // The handler runs outside the lock, so QueueData callers never wait for
                // processing.
                OnProcessData?.Invoke(item);
            }
        }

        /// <summary>
        /// Drops the items that wait
        /// </summary>
        public void ClearQueue()
        {
            lock (_items)
                _items.Clear();
        }

        /// <summary>
        /// Ends the worker; the items that wait are dropped
        /// </summary>
        public void Stop()
        {
            Thread worker;
            lock (_items)
            {
                worker = _worker;
                _worker = null;
                _stopping = true;
                _items.Clear();
                Monitor.PulseAll(_items);
            }
            // A handler that calls Stop runs on the worker thread itself. Joining from there would
            // never return.
            if (worker != null && worker != Thread.CurrentThread)
                worker.Join();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
