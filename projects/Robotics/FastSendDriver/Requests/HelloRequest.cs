/*
 * Builds the header-only 8-byte HELO telegram with data length 0; the response table pairs HELO
 * with VERS.
 */
using FastSendDriver.Enumerations;

namespace FastSendDriver.Requests
{
    /// <summary>
    /// Register client in fsd
    /// </summary>
    public class HelloRequest : RequestCommandBase
    {
        public override Packettype FunctionCode
        {
            get { return Packettype.HELO; }
        }

        public HelloRequest()
        {
            this._DatagramLength = 8;
        }
    }
}
