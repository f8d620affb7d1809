/*
 * Holds a fixed-size ring buffer of T that callers fill with whole arrays and drain by count, next
 * to two plain settings classes. Enqueue and Dequeue take a private lock and check for space or
 * content. They then call EnqueueInt or DequeueInt, which copy with Buffer.BlockCopy in one or two
 * pieces and advance _End or _Begin modulo Capacity. _Begin and _End are the shared state: equal
 * means empty, and Enqueue keeps one slot unused so a full buffer never looks empty.
 */
namespace Trg0314
{
    using System;
    
    public class CircularQueue<T>
    {
        /// <summary>
        /// Treated as a ring: valid items run from _Begin up to but not including _End, wrapping
        /// past the last index.
        /// </summary>
        private T[] _Data;
        private object _Lock = new object();

        private int _Begin = 0;
        private int _End = 0;
        /// <summary>
        /// Turns item counts into byte offsets for Buffer.BlockCopy, which counts in bytes, so it
        /// must equal the byte size of T.
        /// </summary>
        private int _SizeOf_T = 1;

        /// <summary>
        /// Buffer.BlockCopy accepts only arrays of primitive types, so T must be primitive and
        /// t_sizeof_bytes its size, e.g. 4 for int; the defaults suit byte. Usable capacity is size
        /// minus one.
        /// </summary>
        public CircularQueue(int size = 1048576, int t_sizeof_bytes = 1)
        {
            _Data = new T[size];
            _SizeOf_T = t_sizeof_bytes;
        }

        /// <summary>
        /// Drops all content by making _Begin equal _End; the array contents stay but are no longer
        /// counted.
        /// </summary>
        public void Clean()
        {
            _Begin = _End = 0;
        }

        public int Capacity { get { return _Data.Length; } }
        public bool IsEmpty() { return _Begin == _End; }
        /// <summary>
        /// Full means only the reserved slot is left: with Capacity 8, _Begin 3 and _End 2 give
        /// (2+1)%8 == 3.
        /// </summary>
        public bool IsFull() { return (_End + 1) % Capacity == _Begin; }
        public int Used()
        {
            // When the data wraps, count the tail from _Begin plus the head before _End: Capacity
            // 8, _Begin 6, _End 2 gives (8-6)+2 = 4.
            return _Begin <= _End ? _End - _Begin : ((Capacity - _Begin) + _End);
        }
        public int Free()
        {
            return Capacity - Used();
        }

        /// <summary>
        /// Needs strictly more free slots than items, so an empty queue of Capacity 8 takes at most
        /// 7 items in one call.
        /// </summary>
        public bool CanEnqueue(T[] data)
        {
            return IsFull() == false &&
              Free() > data.Length; // one slot stays free: a full queue is not taken for an empty one
        }
        /// <summary>
        /// A count of 0 always passes; a count equal to Used passes and would drain the queue.
        /// </summary>
        public bool CanDequeue(int count)
        {
            return Used() >= count;
        }

        public void Enqueue(T[] data)
        {
            lock (_Lock)
            {
                // Nothing is copied when the check fails; the caller gets StackOverflowException
                // instead.
                if (CanEnqueue(data) == false) throw new System.StackOverflowException();

                EnqueueInt(data);
            }
        }
        private void EnqueueInt(T[] data)
        {
            // Split the copy when the new items reach or pass the array end. Capacity 8, _End 6, 4
            // items: 2 go to slots 6-7, 2 to slots 0-1, and _End becomes (6+4)%8 = 2. Landing
            // exactly on the end gives a zero-length second copy.
            if ((_End + data.Length) * _SizeOf_T >= _Data.Length * _SizeOf_T)
            {
                System.Buffer.BlockCopy(data, 0, _Data, _End * _SizeOf_T, (_Data.Length - _End) * _SizeOf_T);
                System.Buffer.BlockCopy(data, (_Data.Length - _End) * _SizeOf_T, _Data, 0, (data.Length - _Data.Length + _End) * _SizeOf_T);
            }
            else System.Buffer.BlockCopy(data, 0, _Data, _End * _SizeOf_T, data.Length * _SizeOf_T);

            _End = (_End + data.Length) % _Data.Length;
        }

        public T[] Dequeue(int count)
        {
            lock (_Lock)
            {
                // Returns null, not a short array, when fewer than count items are stored, and
                // leaves the queue unchanged.
                if (Used() < count) return null;

                return DequeueInt(count);
            }
        }
        private T[] DequeueInt(int count)
        {
            T[] result = new T[count];

            // Same two-piece split on the read side: Capacity 8, _Begin 6, count 3 copies slots
            // 6-7, then slot 0, and _Begin becomes 1.
            if ((_Begin + result.Length) * _SizeOf_T >= _Data.Length * _SizeOf_T)
            {
                System.Buffer.BlockCopy(_Data, _Begin * _SizeOf_T, result, 0, (_Data.Length - _Begin) * _SizeOf_T);
                System.Buffer.BlockCopy(_Data, 0, result, (_Data.Length - _Begin) * _SizeOf_T, (count - _Data.Length + _Begin) * _SizeOf_T);
            }
            else System.Buffer.BlockCopy(_Data, _Begin * _SizeOf_T, result, 0, result.Length * _SizeOf_T);

            _Begin = (_Begin + count) % _Data.Length;

            return result;
        }
    }

    /// <summary>
    /// Stores values only; it has no logic of its own.
    /// </summary>
    public class Parameters
    {
        public Parameters()
        {
            // Created up front so a new Parameters starts with a non-null CTPP.
            this.CTPP = new CTPPParameters();
        }

        public string IP { get; set; }
        public int PortCmd { get; set; }
        public int PortData { get; set; }
        public CTPPParameters CTPP { get; set; }
        public ulong PacketIdStart { get; set; }
        public uint PacketIdIncr { get; set; }

        public uint PRR { get; set; }
        public uint Delay { get; set; }
        public uint XTol { get; set; }
        public uint YTol { get; set; }
        public uint ZTol { get; set; }
        public uint ATol { get; set; }
        public uint BTol { get; set; }
        public uint CTol { get; set; }

        public uint Debug { get; set; }
        public uint Mode { get; set; }
        public uint FSDMode { get; set; }

        public uint WaitForLandalia { get; set; }
        public ushort RasterMultiplicity { get; set; }
        public string RasterPathFine { get; set; }
        public uint RasterIndex { get; set; }
        public uint RasterScan { get; set; }
    }
    public class CTPPParameters
    {
        public uint PRR { get; set; }
        public uint PTOffset { get; set; }
    }
}
