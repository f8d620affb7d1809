/*
 * Defines the FSD MODE parameter with module FSD, separator DOT and command MODE, built empty or
 * with a value passed to the base and checked by IsValid.
 */
using System;
using Trg0314.Enumerations;

namespace Trg0314.Module.Fsd.Parameter
{
    public class Trg0314FsdMode : Trg0314CommandBase
    {
        public override Trg0314Module Module
        {
            get { return Trg0314Module.FSD; }
        }

        public override Trg0314Separator Separator
        {
            get { return Trg0314Separator.DOT; }
        }

        public override Trg0314Command Command
        {
            get { return Trg0314Command.MODE; }
        }

        public Trg0314FsdMode()
        {
        }

        public Trg0314FsdMode(object parameter) : base(parameter)
        {
        }

        /// <summary>
        /// Bounds of 1 to 1 admit only the value 1, so 0 and 2 fail; input Convert.ToUInt32 cannot
        /// handle throws rather than failing.
        /// </summary>
        protected override bool IsValid(object parameter)
        {
            UInt32 p = Convert.ToUInt32(parameter);
            return (p >= 1 && p <= 1);
        }
    }
}
