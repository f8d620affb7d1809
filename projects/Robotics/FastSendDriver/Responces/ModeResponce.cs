/*
 * Decodes a mode reply. The base class parses the header, then bytes 8 to 11 in host byte order
 * become the FSDMode code, and FSDMode.GetFrom throws for any code other than 0 or 1.
 */
using System.Text;
using FastSendDriver.Enumerations;

namespace FastSendDriver.Responces
{
    public class ModeResponce : FSDResponseBase
    {
        private FSDMode _Mode;

        public FSDMode Mode
        {
            get
            {
                return this._Mode;
            }

            private set
            {
                this._Mode = value;
            }
        }

        public ModeResponce(byte[] datagram)
            : base(datagram)
        {
            byte[] mode = FSDResponseBase.GetBytes(4, this._Datagram, 8);
            this.Mode = FSDMode.GetFrom(FSDResponseBase.GetInt(mode));
        }
    }
}
