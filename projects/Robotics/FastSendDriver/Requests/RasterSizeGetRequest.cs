using System.Linq;
using FastSendDriver.Enumerations;

namespace FastSendDriver.Requests
{
    /// <summary>
    /// Gets the raster size from the fsd
    /// </summary>
    public class RasterSizeGetRequest : RequestCommandBase
    {
        public override Packettype FunctionCode
        {
            get { return Packettype.RGRD; }
        }

        public RasterSizeGetRequest()
        {
            // Only the 8-byte header; this read request carries no value.
            this._DatagramLength = 8;
        }
    }
}
