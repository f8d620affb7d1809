using System.Runtime.InteropServices;

namespace A1560APICOM
{
    /// <summary>
    /// COM interface of the data passed to the outside world
    /// </summary>
    [ComVisible(true)]
    [Guid("B030EF28-9B0E-4AF8-9DC3-17CE243985BE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IAcquisitionData
    {
        /// <summary>
        /// The samples of the received vector
        /// </summary>
        [DispId(1)]
        short[] Vector { get; }

        /// <summary>
        /// The ctp values of the received vector
        /// </summary>
        [DispId(2)]
        int[] Ctp { get; }

        /// <summary>
        /// The packet number of the received vector
        /// </summary>
        [DispId(3)]
        int Id { get; }
    }
}
