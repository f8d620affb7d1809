/*
 * Describes the COMM-module IP3 parameter command, sent with a dot separator, whose value is one
 * octet from 0 to 255.
 */
using System;
using Trg0314.Enumerations;

namespace Trg0314.Module.Comm.Parameter
{
    public class Trg0314CommIp3 : Trg0314CommandBase
    {
        public override Trg0314Command Command
        {
            get { return Trg0314Command.IP3; }
        }
        public override Trg0314Module Module
        {
            get { return Trg0314Module.COMM; }
        }
        public override Trg0314Separator Separator
        {
            get { return Trg0314Separator.DOT; }
        }

        #region Constructors

        public Trg0314CommIp3() { }

        public Trg0314CommIp3(object parameter)
            : base(parameter)
        { 
        }
        #endregion

        /// <summary>
        /// Convert.ToUInt32 rounds a double first, so 255.4 becomes 255 and passes, while 255.6
        /// becomes 256 and fails.
        /// </summary>
        protected override bool IsValid(object parameter)
        {
            var value = Convert.ToUInt32(parameter);
            return value <= 255;
        }
    }
}
