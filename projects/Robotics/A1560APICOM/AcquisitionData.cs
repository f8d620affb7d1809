using System.Runtime.InteropServices;
using AcousticInspectionDataTypes;

namespace A1560APICOM
{
    /// <summary>
    /// A data class that is passed on to the outer interface which is accessible by COM
    /// </summary>
    [ComVisible(true)]
    [Guid("B2AA3E29-0FED-40C8-B45F-9C6A08D38F35")]
    [ClassInterface(ClassInterfaceType.None)]
    public class AcquisitionData : IAcquisitionData
    {
        /// <summary>
        /// Constructor that takes in an A1560 vector and creates a copy.
        /// </summary>
        /// <param name="vector"></param>
        public AcquisitionData(A1560V01AcousticInspectionVector vector)
        {
            var vectLength = vector.Count;

            // Copied sample by sample into a new array owned by this object, so later changes to
            // the source vector's samples never reach COM callers; an empty vector gives an empty
            // array.
            Vector = new short[vectLength];
            for (var i = 0; i < vectLength; i++)
            {
                Vector[i] = vector[i];
            }

            // Id exposes the packet number, matching DispId 3 on the COM interface.
            Id = vector.PacketNo;
            Ctp = vector.Ctp;
        }

        /// <summary>
        /// given data inside an acoustic inspection vector, return a vector the adheres to the COM interface
        /// </summary>
        public short[] Vector { get; }

        /// <summary>
        /// Get the ctp of each of the lm, lp, h1, and h2 phases.
        /// </summary>
        public int[] Ctp { get; }

        public int Id { get; }
    }
}
