using FastSendDriver.Enumerations;

namespace FastSendDriver.Requests
{
    /// <summary>
    /// The packet to get fsd version
    /// </summary>
    public class VersionRequest : RequestCommandBase
    {
        public override Packettype FunctionCode
        {
            get { return Packettype.VERQ; }
        }

        public VersionRequest()
        {
            // Header only: the command code, then a data length of 0.
            this._DatagramLength = 8;
        }
    }
}
