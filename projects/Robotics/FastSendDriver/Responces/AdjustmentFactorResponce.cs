/*
 * Reads the adjustment factor from a reply. After the base class decodes the header, bytes 8 to 11
 * are taken as one Int32 in host byte order, without the reversal used for the function code.
 */
using System.Text;
using FastSendDriver.Enumerations;

namespace FastSendDriver.Responces
{
    public class AdjustmentFactorResponce : FSDResponseBase
    {
        private int _Adjustment;

        public int Adjustment
        {
            get
            {
                return this._Adjustment;
            }

            private set
            {
                this._Adjustment = value;
            }
        }

        public AdjustmentFactorResponce(byte[] datagram)
            : base(datagram)
        {
            byte[] adjustment = FSDResponseBase.GetBytes(4, this._Datagram, 8);
            this.Adjustment = FSDResponseBase.GetInt(adjustment);
        }
    }
}
