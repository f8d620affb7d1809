using Trg0314.Enumerations;

namespace Trg0314.Module.Raster.Parameter
{
    /// <summary>
    /// DOT parameter without an IsValid override. Trg0314RasterK has the same shape and differs
    /// only in Command.
    /// </summary>
    public class Trg0314RasterI : Trg0314CommandBase
    {
        public override Trg0314Module Module
        {
            get { return Trg0314Module.RASTER; }
        }

        public override Trg0314Separator Separator
        {
            get { return Trg0314Separator.DOT; }
        }

        public override Trg0314Command Command
        {
            get { return Trg0314Command.I; }
        }

        public Trg0314RasterI()
        {
        }

        public Trg0314RasterI(object parameter) : base(parameter)
        {
        }
    }
}
