/*
 * Decodes a raster size reply. After the base class reads the header, bytes 8 to 11 are read as an
 * Int32 in host byte order and kept unscaled in Raster.
 */
using System.Text;
using FastSendDriver.Enumerations;

namespace FastSendDriver.Responces
{
    public class RasterSizeResponce : FSDResponseBase
    {
        private int _Raster;

        public int Raster
        {
            get
            {
                return this._Raster;
            }

            private set
            {
                this._Raster = value;
            }
        }

        public RasterSizeResponce(byte[] datagram)
            : base(datagram)
        {
            byte[] raster = FSDResponseBase.GetBytes(4, this._Datagram, 8);
            this.Raster = FSDResponseBase.GetInt(raster);
        }
    }
}
