/*
 * Describes the CTP-module SHIFT parameter command, sent with a dot separator, whose value is a
 * signed number that may be negative.
 */
using System;
using Trg0314.Enumerations;

namespace Trg0314.Module.Ctp.Parameter
{
    public class Trg0314CtpShift : Trg0314CommandBase
    {
        public override Trg0314Command Command
        {
            get { return Trg0314Command.SHIFT; }
        }
        public override Trg0314Module Module
        {
            get { return Trg0314Module.CTP; }
        }
        public override Trg0314Separator Separator
        {
            get { return Trg0314Separator.DOT; }
        }

        #region Constructors

        public Trg0314CtpShift() { }

        public Trg0314CtpShift(object parameter)
            : base(parameter)
        {
        }
        #endregion

        /// <summary>
        /// Converts to Int64 so that negatives are allowed. The range is −2^32 to 2^32 − 1, so
        /// −4294967297 fails and 4294967295 passes.
        /// </summary>
        protected override bool IsValid(object parameter)
        {
            var value = Convert.ToInt64(parameter);
            return (value >= -4294967296) && (value <= 4294967295);
        }
    }
}
