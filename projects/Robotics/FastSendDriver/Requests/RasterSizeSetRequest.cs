/*
 * Builds the 12-byte SGRD telegram: the base header with data length 4, then the raster size as a
 * 4-byte integer at offset 8. Each assignment to RasterSize is checked to be positive.
 */
using System;
using FastSendDriver.Enumerations;

namespace FastSendDriver.Requests
{
    /// <summary>
    /// The packet to set the raster size
    /// </summary>
    public class RasterSizeSetRequest : RequestCommandBase
    {
        #region Private & protected

        /// <summary>
        /// Starts at 0, which IsValid rejects, but the parameterless constructor does not check it,
        /// so GetDatagram sends 0 unless RasterSize is set first.
        /// </summary>
        private int _RasterSize;

        #endregion
        public override Packettype FunctionCode
        {
            get { return Packettype.SGRD; }
        }

        protected override int _DataLength
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Gets or sets raster size
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Raster size is not valid</exception>
        public int RasterSize
        {
            get
            {
                return this._RasterSize;
            }

            set
            {
                this._RasterSize = value;

                if (!IsValid())
                    throw new ArgumentOutOfRangeException("FSD: rastre size is not valid");
            }
        }

        public RasterSizeSetRequest()
        {
            this._DatagramLength = 12;
        }

        public RasterSizeSetRequest(int rasterSize)
            : this()
        {
            this.RasterSize = rasterSize;
        }

        protected override void FillDatagram()
        {
            base.FillDatagram();
            this.FillParameter(this.RasterSize, 0);
        }

        protected override bool IsValid()
        {
            // Only a lower bound: 1 and 10000 pass, while 0 and negatives throw.
            return this.RasterSize > 0;
        }
    }
}
