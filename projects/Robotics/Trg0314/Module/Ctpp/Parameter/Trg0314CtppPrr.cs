/*
 * Defines the CTPP PRR parameter with module CTPP, separator DOT and command PRR. It is built
 * empty or with a value handed to the base, and it narrows IsValid to 1 through 32000.
 */
using System;
using Trg0314.Enumerations;

namespace Trg0314.Module.Ctpp.Parameter
{
    public class Trg0314CtppPrr : Trg0314CommandBase
    {
        public override Trg0314Module Module
        {
            get { return Trg0314Module.CTPP; }
        }

        public override Trg0314Separator Separator
        {
            get { return Trg0314Separator.DOT; }
        }

        public override Trg0314Command Command
        {
            get { return Trg0314Command.PRR; }
        }

        public Trg0314CtppPrr()
        {
        }

        public Trg0314CtppPrr(object parameter) : base(parameter)
        {
        }

        /// <summary>
        /// Convert.ToUInt32 maps null to 0, which fails; 32000 passes and 32001 fails. Negative or
        /// non-numeric input makes Convert throw instead of returning false.
        /// </summary>
        protected override bool IsValid(object parameter)
        {
            UInt32 p = Convert.ToUInt32(parameter);
            return (p > 0 && p <= 32000);
        }
    }
}
