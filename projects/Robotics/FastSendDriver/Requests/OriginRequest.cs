/*
 * Builds the header-only 8-byte RORI telegram with data length 0; its mapped reply is ORID.
 */
using FastSendDriver.Enumerations;

namespace FastSendDriver.Requests
{
    public class OriginRequest : RequestCommandBase
    {
        public override Packettype FunctionCode
        {
            get { return Packettype.RORI; }
        }

        public OriginRequest()
        {
            this._DatagramLength = 8;
        }
    }
}
