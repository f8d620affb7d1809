/*
 * Builds the 12-byte SMOD telegram: the base header with data length 4, then the mode's Value as a
 * 4-byte integer at offset 8, so TBM sends 0 and PGM sends 1. The mode is checked on each
 * assignment.
 */
using System;
using FastSendDriver.Enumerations;

namespace FastSendDriver.Requests
{
    /// <summary>
    /// The packet with to set fsd mode
    /// </summary>
    public class ModeSetRequest : RequestCommandBase
    {
        /// <summary>
        /// Null until assigned; FillDatagram reads Mode.Value, so with the parameterless
        /// constructor Mode must be set before GetDatagram.
        /// </summary>
        private FSDMode _Mode;

        public override Packettype FunctionCode
        {
            get { return Packettype.SMOD; }
        }

        protected override int _DataLength
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Gets or sets required mode
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Mode has wrong value</exception>
        public FSDMode Mode
        {
            get
            {
                return this._Mode;
            }

            set
            {
                this._Mode = value;

                if (!IsValid())
                    throw new ArgumentOutOfRangeException("FSD: wrong mode");
            }
        }

        public ModeSetRequest()
        {
            this._DatagramLength = 12;
        }

        public ModeSetRequest(FSDMode mode)
            : this()
        {
            this.Mode = mode;
        }

        protected override void FillDatagram()
        {
            base.FillDatagram();
            this.FillParameter(this.Mode.Value, 0);
        }

        protected override bool IsValid()
        {
            // Reference comparison with the two FSDMode instances, so assigning null makes the
            // setter throw.
            return this.Mode == FSDMode.PGM ||
                   this.Mode == FSDMode.TBM;
        }
    }
}
