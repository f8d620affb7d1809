/*
 * Base class for a processing stage. Batches reach ProcessData either through OnDataIn or as
 * single device vectors through OnVectorIn. Subclasses pass their results to OnDataProcessed,
 * which raises DataOut, so stages are chained by subscribing one stage's OnDataIn to another's
 * DataOut.
 */
using System;
using A1560APICOM;
using AcousticInspectionDataTypes;

namespace MathildaCrossHatchGUI.Controllers
{
    public abstract class AcousticInspectionDataProcessor : IAcousticInspectionDataProcessor
    {
        protected abstract void ProcessData(AcousticInspectionData acousticInspectionData);

        public event Action<AcousticInspectionData> DataOut;

        public void OnDataIn(AcousticInspectionData acousticInspectionData)
        {
            ProcessData(acousticInspectionData);
        }

        public void OnVectorIn(AcquisitionData d)
        {
            // Wraps the device vector, tags it with the acquisition id and copies Ctp into the new
            // vector's own array, taking as many entries as that array holds, then sends it on as
            // a one-vector batch.
            var data = new A1560V01AcousticInspectionVector(d.Vector) {PacketNo = d.Id};
            Array.Copy(d.Ctp, data.Ctp, data.Ctp.Length);

            ProcessData(new AcousticInspectionData {data});
        }

        public abstract void Dispose();

        protected void OnDataProcessed(AcousticInspectionData acousticInspectionData)
        {
            DataOut?.Invoke(acousticInspectionData);
        }
    }
}
