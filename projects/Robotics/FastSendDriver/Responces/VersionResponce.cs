/*
 * Decodes a version reply laid out after the header as Int16 Major at bytes 8 to 9, Int16 Minor at
 * 10 to 11 and Int32 Build at 12 to 15, all in host byte order. The datagram therefore needs at
 * least 16 bytes, and the shorts are widened to int.
 */
using System.Text;
using FastSendDriver.Enumerations;

namespace FastSendDriver.Responces
{
    public class VersionResponce : FSDResponseBase
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }

        public VersionResponce(byte[] datagram)
            : base(datagram)
        {
            byte[] major = FSDResponseBase.GetBytes(2, this._Datagram, 8);
            byte[] minor = FSDResponseBase.GetBytes(2, this._Datagram, 10);
            byte[] build = FSDResponseBase.GetBytes(4, this._Datagram, 12);

            this.Major = FSDResponseBase.GetShort(major);
            this.Minor = FSDResponseBase.GetShort(minor);
            this.Build = FSDResponseBase.GetInt(build);
        }
    }
}
