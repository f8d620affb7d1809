/*
 * Builds the header-only 8-byte SYNC telegram with data length 0; SYNC maps to no reply type in
 * the response table.
 */
using FastSendDriver.Enumerations;

namespace FastSendDriver.Requests
{
    /// <summary>
    /// Requests running line switching
    /// </summary>
    public class SyncRequest : RequestCommandBase
    {
        public override Packettype FunctionCode
        {
            get { return Packettype.SYNC; }
        }

        public SyncRequest()
        {
            this._DatagramLength = 8;
        }
    }
}
