/*
 * Builds the 12-byte SSCR telegram: the base header with data length 4, then the rate's Value as a
 * 4-byte integer at offset 8. Only the five FSDRate members listed in IsValid may be assigned;
 * anything else throws in the setter.
 */
using System;
using FastSendDriver.Enumerations;

namespace FastSendDriver.Requests
{
    /// <summary>
    /// The request packet sent to fsd to set sampling rate
    /// </summary>
    public class SamplingRateSetRequest : RequestCommandBase
    {
        /// <summary>
        /// Unset after the parameterless constructor; FillDatagram reads Rate.Value, so Rate has to
        /// be assigned before GetDatagram.
        /// </summary>
        private FSDRate _Rate;

        public override Packettype FunctionCode
        {
            get { return Packettype.SSCR; }
        }

        protected override int _DataLength
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Gets or sets sampling rate
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">The sampling rate is not valid</exception>
        public FSDRate Rate
        {
            get
            {
                return this._Rate;
            }

            set
            {
                this._Rate = value;

                if (!IsValid())
                    throw new ArgumentOutOfRangeException("FSD: rate is wrong");
            }
        }

        public SamplingRateSetRequest()
        {
            this._DatagramLength = 12;
        }

        public SamplingRateSetRequest(FSDRate rate)
            : this()
        {
            this.Rate = rate;
        }

        protected override void FillDatagram()
        {
            base.FillDatagram();
            this.FillParameter(this.Rate.Value, 0);
        }

        protected override bool IsValid()
        {
            // Accepts exactly these five members; any other FSDRate value fails and the setter
            // throws.
            return this.Rate == FSDRate.Rate_1ms ||
                   this.Rate == FSDRate.Rate_2ms ||
                   this.Rate == FSDRate.Rate_4ms ||
                   this.Rate == FSDRate.Rate_6ms ||
                   this.Rate == FSDRate.Rate_12ms;
        }
    }
}
