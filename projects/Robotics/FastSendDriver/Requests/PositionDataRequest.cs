using FastSendDriver.Enumerations;

namespace FastSendDriver.Requests
{
    /// <summary>
    /// The packet to get current position of the robot.
    /// </summary>
    public class PositionDataRequest : RequestCommandBase
    {
        public override Packettype FunctionCode
        {
            get { return Packettype.POSQ; }
        }

        public PositionDataRequest()
        {
            // 8-byte header only; this request carries no parameters.
            this._DatagramLength = 8;
        }
    }
}
