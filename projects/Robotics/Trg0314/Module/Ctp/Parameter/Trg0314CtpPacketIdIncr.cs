/*
 * Describes the CTP-module PACKET_ID_INCR parameter command, sent with a dot separator, whose
 * value must be a nonzero unsigned 32-bit number.
 */
using System;
using Trg0314.Enumerations;

namespace Trg0314.Module.Ctp.Parameter
{
    public class Trg0314CtpPacketIdIncr : Trg0314CommandBase
    {
        public override Trg0314Command Command
        {
            get { return Trg0314Command.PACKET_ID_INCR; }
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

        public Trg0314CtpPacketIdIncr() { }

        public Trg0314CtpPacketIdIncr(object parameter)
            : base(parameter)
        {
        }
        #endregion

        /// <summary>
        /// For example, 0 fails and 1 passes. Values above 4294967295 or below 0 make
        /// Convert.ToUInt32 throw OverflowException.
        /// </summary>
        protected override bool IsValid(object parameter)
        {
            return Convert.ToUInt32(parameter) != 0;
        }
    }
}
