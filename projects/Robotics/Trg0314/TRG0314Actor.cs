/*
 * Holds the emulated device's settings, its run state, its current pose and a thread-safe queue of
 * positions waiting to be sent. The emulator writes the settings from CTP commands. The LANDALIA
 * handler writes the pose and enqueues points, and the data worker reads both. Most of these
 * accesses are guarded by the emulator's lock rather than by anything in this class.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Trg0314
{
    public class TRG0314Actor
    {
        public UInt64 PacketIdStart
        {
            get;
            set;
        }
        public UInt32 PacketIdIncr
        {
            get;
            set;
        }
        public UInt32 PRR
        {
            get;
            set;
        }
        public UInt32 Delay
        {
            get;
            set;
        }
        public float XTol
        {
            get;
            set;
        }
        public float YTol
        {
            get;
            set;
        }
        public float ZTol
        {
            get;
            set;
        }
        public float ATol
        {
            get;
            set;
        }
        public float BTol
        {
            get;
            set;
        }
        public float CTol
        {
            get;
            set;
        }
        public UInt32 Debug
        {
            get;
            set;
        }
        public UInt32 Mode
        {
            get;
            set;
        }
        public UInt32 WaitForLandalia
        {
            get;
            set;
        }
        public Int32 Path
        {
            get;
            set;
        }
        public UInt32 Blocks
        {
            get;
            set;
        }

        public UInt32 CurState
        {
            get;
            set;
        }
        public UInt64 CurPacketId
        {
            get;
            set;
        } 
        public float CurPosX
        {
            get;
            set;
        }
        public float CurPosY
        {
            get;
            set;
        }
        public float CurPosZ
        {
            get;
            set;
        }
        public float CurPosA
        {
            get;
            set;
        }
        public float CurPosB
        {
            get;
            set;
        }
        public float CurPosC
        {
            get;
            set;
        }
        
        /// <summary>
        /// A ConcurrentQueue lets the UDP callback enqueue while the data worker dequeues on
        /// another thread.
        /// </summary>
        ConcurrentQueue<Trg0314DataMessage> _Queue = new ConcurrentQueue<Trg0314DataMessage>();

        /// <summary>
        /// WaitForLandalia is set here rather than in Reset, so CTP:RESET leaves it, Debug, Mode,
        /// Path and Blocks at their current values.
        /// </summary>
        public TRG0314Actor()
        {
            Reset();
            WaitForLandalia = 1;
        }
        
        public void Enqueue(Trg0314DataMessage position)
        {
            try
            {
                _Queue.Enqueue(position);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("(TRG0314Actor): exception in enqueue: {0}", e);
                throw e;
            }
        }
        
        /// <summary>
        /// Returns null when the queue is empty; the data worker's mode 1 branch then sends the
        /// current pose instead.
        /// </summary>
        public Trg0314DataMessage Dequeue()
        {
            Trg0314DataMessage message = null;
            try
            {
                _Queue.TryDequeue(out message);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("(TRG0314Actor): exception in dequeue: {0}", e);
                throw e;
            }
            return message;
        }

        /// <summary>
        /// Restores PRR to 25 rather than to zero, because the data worker divides 1000 by PRR to
        /// get its wait.
        /// </summary>
        internal void Reset()
        {
            PacketIdStart = 0;
            PacketIdIncr = 1;
            PRR = 25;
            Delay = 0;
            XTol = 0;
            YTol = 0;
            ZTol = 0;
            ATol = 0;
            BTol = 0;
            CTol = 0;
            CurState = 0;
            CurPacketId = 0;
            CurPosX = 0;
            CurPosY = 0;
            CurPosZ = 0;
            CurPosA = 0;
            CurPosB = 0;
            CurPosC = 0;
            // Drains the queue one item at a time, so points queued before a reset are not sent
            // after it.
            if (_Queue != null)
                while (!_Queue.IsEmpty)
                    Dequeue();
        }
    }
}
