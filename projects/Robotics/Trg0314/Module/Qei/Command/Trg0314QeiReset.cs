/*
 * Defines the QEI RESET command as a Trg0314CommandBase subclass with module QEI, separator COLON
 * and command RESET.
 */
namespace Trg0314.Module.Qei.Command
{
    using Trg0314.Enumerations;
    
    public class Trg0314QeiReset : Trg0314CommandBase
    {
        public override Trg0314.Enumerations.Trg0314Module Module
        {
            get
            {
                return Trg0314Module.QEI;
            }
        }

        public override Trg0314.Enumerations.Trg0314Separator Separator
        {
            get
            {
                return Trg0314Separator.COLON;
            }
        }

        public override Trg0314.Enumerations.Trg0314Command Command
        {
            get
            {
                return Trg0314Command.RESET;
            }
        }

        /// <summary>
        /// Parameterless only, so RESET is always built without a value.
        /// </summary>
        public Trg0314QeiReset()
        {
        }
    }
}
