/*
 * Builds the header-only 8-byte RMOD telegram with data length 0, whose mapped reply is IMOD.
 */
using FastSendDriver.Enumerations;

namespace FastSendDriver.Requests
{
    /// <summary>
    /// Gets current fsd mode
    /// </summary>
    public class ModeGetRequest : RequestCommandBase
    {
        public override Packettype FunctionCode
        {
            get { return Packettype.RMOD; }
        }

        public ModeGetRequest()
        {
            this._DatagramLength = 8;
        }
    }
}
