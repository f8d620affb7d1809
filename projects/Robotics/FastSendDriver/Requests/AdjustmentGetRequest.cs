using FastSendDriver.Enumerations;

namespace FastSendDriver.Requests
{
    /// <summary>
    /// The packet to get fsd adjustment
    /// </summary>
    public class AdjustmentGetRequest : RequestCommandBase
    {
        public override Packettype FunctionCode
        {
            get { return Packettype.RADJ; }
        }

        public AdjustmentGetRequest()
        {
            // Header only: a 4-byte command code and a data length of 0.
            this._DatagramLength = 8;
        }
    }
}
