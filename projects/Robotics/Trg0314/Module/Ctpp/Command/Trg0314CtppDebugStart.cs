/*
 * Defines the CTPP Debug_START command as a Trg0314CommandBase subclass fixing module CTPP,
 * separator COLON and command Debug_START, with only a parameterless constructor.
 */
using Trg0314.Enumerations;

namespace Trg0314.Module.Ctpp.Command
{
    public class Trg0314CtppDebugStart : Trg0314CommandBase
    {
        public override Trg0314Module Module
        {
            get { return Trg0314Module.CTPP; }
        }

        public override Trg0314Separator Separator
        {
            get { return Trg0314Separator.COLON; }
        }

        public override Trg0314Command Command
        {
            get { return Trg0314Command.Debug_START; }
        }

        public Trg0314CtppDebugStart()
        {
        }
    }
}
