using System.Linq;
using FastSendDriver.Enumerations;

namespace FastSendDriver.Requests
{
    /// <summary>
    /// Packet to get sampling rate from fsd
    /// </summary>
    public class SamplingRateGetRequest : RequestCommandBase
    {
        public override Packettype FunctionCode
        {
            get { return Packettype.RSCR; }
        }

        public SamplingRateGetRequest()
        {
            // Header only, 8 bytes; the request does not carry a rate.
            this._DatagramLength = 8;
        }
    }
}
