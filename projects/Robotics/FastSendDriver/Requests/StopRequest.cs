using FastSendDriver.Enumerations;

namespace FastSendDriver.Requests
{
    /// <summary>
    /// Gets the packet to unregister client in fsd
    /// </summary>
    public class StopRequest : RequestCommandBase
    {
        public override Packettype FunctionCode
        {
            get { return Packettype.STOP; }
        }

        public StopRequest()
        {
            // Only the command code and a zero data length, 8 bytes in total.
            this._DatagramLength = 8;
        }
    }
}
