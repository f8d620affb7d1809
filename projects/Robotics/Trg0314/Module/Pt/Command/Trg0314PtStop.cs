/*
 * Defines the PT STOP command by fixing module PT, separator COLON and command STOP; only a
 * parameterless constructor is offered.
 */
using Trg0314.Enumerations;

namespace Trg0314.Module.Pt.Command
{
    public class Trg0314PtStop : Trg0314CommandBase
    {
        public override Trg0314Module Module
        {
            get { return Trg0314Module.PT; }
        }

        public override Trg0314Separator Separator
        {
            get { return Trg0314Separator.COLON; }
        }

        public override Trg0314Command Command
        {
            get { return Trg0314Command.STOP; }
        }

        public Trg0314PtStop()
        {
        }
    }
}
