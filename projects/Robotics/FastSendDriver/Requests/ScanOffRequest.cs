using FastSendDriver.Enumerations;

namespace FastSendDriver.Requests
{
    /// <summary>
    /// The telegram to request to stop scanning
    /// </summary>
    public class ScanOffRequest : RequestCommandBase
    {
        public override Packettype FunctionCode
        {
            get { return Packettype.FSD0; }
        }

        public ScanOffRequest()
        {
            // Header-only 8-byte telegram with a zero data length and no parameters.
            this._DatagramLength = 8;
        }
    }
}
