using System.Runtime.InteropServices;

namespace A1560APICOM
{
    /// <summary>
    /// COM interface of a single point of the TGC curve
    /// </summary>
    [ComVisible(true)]
    [Guid("9D241C87-3E56-43AC-9A12-8637304E84A1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITgcPoint
    {
        /// <summary>
        /// Offset from the beginning of the acquisition in microseconds
        /// </summary>
        [DispId(1)]
        int OffsetUs { get; set; }

        /// <summary>
        /// Gain in dB
        /// </summary>
        [DispId(2)]
        double GainDb { get; set; }
    }
}
