using FastSendDriver.Enumerations;

namespace FastSendDriver.Requests
{
    /// <summary>
    /// The telegram to request to start scanning
    /// </summary>
    public class ScanOnRequest : RequestCommandBase
    {
        public override Packettype FunctionCode 
        {
            get { return Packettype.FSD1; }
        }

        public ScanOnRequest()
        {
            // Header only, 8 bytes with data length 0; no scan options are sent.
            this._DatagramLength = 8;
        }
    }
}
