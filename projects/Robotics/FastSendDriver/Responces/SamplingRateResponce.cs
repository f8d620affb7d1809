/*
 * Decodes a sampling rate reply. After the base class parses the header, bytes 8 to 11 are read as
 * an Int32 in host byte order and passed to FSDRate.GetFrom to pick the rate object.
 */
using System.Text;
using FastSendDriver.Enumerations;

namespace FastSendDriver.Responces
{
    public class SamplingRateResponce : FSDResponseBase
    {
        private FSDRate _Rate;

        public FSDRate Rate
        {
            get
            {
                return this._Rate;
            }

            private set
            {
                this._Rate = value;
            }
        }

        public SamplingRateResponce(byte[] datagram)
            :base(datagram)
        {
            byte[] samplingRate = FSDResponseBase.GetBytes(4, this._Datagram, 8);
            this.Rate = FSDRate.GetFrom(FSDResponseBase.GetInt(samplingRate));
        }
    }
}
