/*
 * Defines the FSD ANSWER parameter with module FSD, separator DOT and command ANSWER. It is built
 * empty or with a value passed to the base, with no IsValid override here.
 */
using Trg0314.Enumerations;

namespace Trg0314.Module.Fsd.Parameter
{
    public class Trg0314FsdAnswer : Trg0314CommandBase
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
            get { return Trg0314Command.ANSWER; }
        }

        public Trg0314FsdAnswer()
        {
        }

        public Trg0314FsdAnswer(object parameter) : base(parameter)
        {
        }
    }
}
