/*
 * Converts between a tackt count and seconds using Frequency_Hz, which must be set to a positive
 * value before use.
 */
using System;
using System.Diagnostics;

namespace Trg0314.Converters
{
    public class TacktToSecondsConverter
    {
        public double Frequency_Hz
        {
            get { return _Frequency_Hz; }
            set 
            {
                // Zero is rejected along with negative values, so the division in GetSeconds never
                // uses an assigned zero.
                if (value <= 0)
                {
                    string message = String.Format("TacktToSecondsConverter: frequency ({0}) must be non-negative number", value);
                    Trace.TraceError(message);
                    throw new ArgumentException(message);
                }
                _Frequency_Hz = value;
            }
        }
        private double _Frequency_Hz;

        /// <summary>
        /// For example, 500 tackts at 1000 Hz gives 0.5 s. Before Frequency_Hz is set it is 0, so
        /// the result is infinity, or NaN for zero tackts.
        /// </summary>
        public double GetSeconds(uint tackts)
        {
            return tackts / Frequency_Hz;
        }

        public uint GetTacktsFromSeconds(double seconds)
        {
            if (seconds < 0)
            {
                string message = String.Format("TacktToSecondsConverter: seconds ({0}) must be non-negative number", seconds);
                Trace.TraceError(message);
                throw new ArgumentException(message);
            }
            // Math.Round rounds halves to even. For example, 1.25 s at 2 Hz gives 2.5, which
            // becomes 2.
            return (uint)Math.Round(seconds * Frequency_Hz);
        }

    }
}
