using System.Runtime.InteropServices;

namespace A1560APICOM
{
    /// <summary>
    /// Used for setting the TGC curve of the acquisition system. The units are dB for the gain
    /// and microseconds for the offset from the beginning of the acquisition.
    /// </summary>
    [ComVisible(true)]
    [Guid("0224D4BB-AB08-4650-9446-CF97ED64B17A")]
    [ClassInterface(ClassInterfaceType.None)]
    public class TgcPoint : ITgcPoint
    {
        /// <summary>
        /// Settable so COM clients can fill a point; values are stored as given, without range
        /// checks.
        /// </summary>
        public int OffsetUs { get; set; }
        public double GainDb { get; set; }
    }
}
