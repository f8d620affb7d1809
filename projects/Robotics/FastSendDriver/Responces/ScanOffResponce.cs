/*
 * Decodes the reply to a stop-scan request. After the base header, bytes 8 to 11 are read as one
 * Int32 in host byte order and exposed as TimeStamp, so the datagram needs at least 12 bytes.
 */
using System.Text;
using FastSendDriver.Enumerations;

namespace FastSendDriver.Responces
{
    public class ScanOffResponce : FSDResponseBase
    {
        private int _TimeStamp;

        public int TimeStamp
        {
            get
            {
                return this._TimeStamp;
            }

            private set
            {
                this._TimeStamp = value;
            }
        }

        public ScanOffResponce(byte[] datagram)
            : base(datagram)
        {
            byte[] timestamp = FSDResponseBase.GetBytes(4, this._Datagram, 8);
            this.TimeStamp = FSDResponseBase.GetInt(timestamp);
        }
    }
}
