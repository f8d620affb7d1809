namespace Trg0314.Module.Qei.Parameter
{
    using System;
    using Trg0314.Enumerations;

    /// <summary>
    /// Anzahl von zu überspringenden QeiVel-Messwerten (= "Encoder-Perioden") am Zeilenbeginn,
    /// bei den unbrauchbarer oder nicht erforderlich QeiMax-Rasterphasenwerte aufgenommen werden.
    /// </summary>
    public class Trg0314QeiSkipPoints : Trg0314CommandBase
    {
        /// <summary>
        /// Parameter class, so it uses the DOT separator like the other Parameter types.
        /// </summary>
        public override Trg0314Module Module
        {
            get { return Trg0314Module.QEI; }
        }

        public override Trg0314Separator Separator
        {
            get { return Trg0314Separator.DOT; }
        }

        public override Trg0314Command Command
        {
            get { return Trg0314Command.SKIP_POINTS; }
        }

        public Trg0314QeiSkipPoints()
        {
        }

        public Trg0314QeiSkipPoints(object parameter) : base(parameter)
        {
        }

        /// <summary>
        /// Es gibt keine Einschränkung des möglichen Wertebereichs, deshalb
        /// wird hier einfach nur getestet, ob der Parameter nicht 0 ist.
        /// </summary>
        /// <param name="parameter">Der zu testende Parameter.</param>
        /// <returns>true, wenn der Parameter ungleich 0 ist, andernfalls false.</returns>
        protected override bool IsValid(object parameter)
        {
            // Null converts to 0 and is rejected. Negative values and values above UInt32.MaxValue
            // throw here instead of returning false.
            UInt32 p = Convert.ToUInt32(parameter);
            return (p != 0);
        }
    }
}
