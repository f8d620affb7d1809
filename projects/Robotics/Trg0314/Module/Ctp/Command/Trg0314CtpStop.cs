/*
 * Names the CTP module's STOP command with a colon separator. Unlike the dot-separated parameter
 * classes, it has no parameter constructor or IsValid override.
 */
using Trg0314.Enumerations;

namespace Trg0314.Module.Ctp.Command
{
    public class Trg0314CtpStop : Trg0314CommandBase
    {
        public override Trg0314Command Command
        {
            get { return Trg0314Command.STOP; }
        }
        public override Trg0314Module Module
        {
            get { return Trg0314Module.CTP; }
        }
        public override Trg0314Separator Separator
        {
            get { return Trg0314Separator.COLON; }
        }
    }
}
