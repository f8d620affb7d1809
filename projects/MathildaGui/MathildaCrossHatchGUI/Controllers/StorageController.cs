/*
 * Optionally collects every received batch in memory. OnDataReceived queues batches on an internal
 * queue that the constructor starts, and Store appends them to RamData only while
 * ReceivedDataRamStorageEnabled is true. The flag is checked when a batch is processed, not when
 * it is queued, and batches processed while it is false are discarded. ReceivedDataRamStorageClear
 * swaps in an empty collection.
 */
namespace MathildaCrossHatchGUI.Controllers
{
    using System;
    using System.Collections.Generic;
    using AcousticInspectionDataTypes;
    using Utilities;

    public class StorageController : IDisposable
    {
        private ProcessingQueue<AcousticInspectionData> _queue;

        public bool ReceivedDataRamStorageEnabled { get; set; }

        public void ReceivedDataRamStorageClear()
        {
            RamData = new AcousticInspectionData();
            // Forces a collection of every generation, so the memory of the discarded collection
            // can be reclaimed right away.
            GC.Collect(2);
        }

        public AcousticInspectionData RamData { get; private set; } = new AcousticInspectionData();

        public StorageController()
        {
            _queue = new ProcessingQueue<AcousticInspectionData>(-1, System.Threading.ThreadPriority.Normal,
                "Internal Storage Queue");
            _queue.OnProcessData += Store;
            _queue.DoWork();
        }

        public void OnDataReceived(AcousticInspectionData data)
        {
            _queue.QueueData(data);
        }

        private void Store(AcousticInspectionData data)
        {
            if (ReceivedDataRamStorageEnabled)
            {
                RamData.AddRange(data);
            }
        }

        public void Dispose()
        {
            _queue?.Stop();
            _queue?.Dispose();
        }
    }
}
