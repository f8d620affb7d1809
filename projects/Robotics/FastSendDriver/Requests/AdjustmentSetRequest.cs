/*
 * Builds the 12-byte SADJ telegram that sets the mark adjustment factor. The base class writes an
 * 8-byte header, function code then data length 4, and the factor follows as one 4-byte integer at
 * offset 8. The factor is range-checked on each assignment, and GetDatagram encodes whatever value
 * is held at that moment.
 */
using System;
using FastSendDriver.Enumerations;

namespace FastSendDriver.Requests
{
    /// <summary>
    /// The packet to set fsd adjustment
    /// </summary>
    public class AdjustmentSetRequest : RequestCommandBase
    {
        #region Private and protected

        /// <summary>
        /// The parameterless constructor never runs the setter, so this default is what gets sent
        /// unless AdjustmentFactor is assigned.
        /// </summary>
        private int _AdjustmentFactor = 300; // in μs

        #endregion

        public override Packettype FunctionCode
        {
            get { return Packettype.SADJ; }
        }

        protected override int _DataLength
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Gets or sets adjustment factor
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">The value is not in 0 to 5000</exception>
        public int AdjustmentFactor
        {
            get
            {
                return this._AdjustmentFactor;
            }

            set
            {
                // Stored before the check because IsValid reads the property; after a throw the
                // rejected value is still the one held.
                this._AdjustmentFactor = value;

                if (!IsValid())
                    throw new ArgumentOutOfRangeException("FSDClient: adjustment factor is out of range");
            }
        }

        public AdjustmentSetRequest()
        {
            this._DatagramLength = 12;
        }

        public AdjustmentSetRequest(int adjFactor)
            : this()
        {
            this.AdjustmentFactor = adjFactor;
        }

        protected override void FillDatagram()
        {
            base.FillDatagram();
            this.FillParameter(this.AdjustmentFactor, 0);
        }

        protected override bool IsValid()
        {
            // Inclusive bounds: 0 and 5000 pass, while -1 and 5001 make the setter throw.
            return this.AdjustmentFactor >= 0 && this.AdjustmentFactor <= 5000;
        }
    }
}
