/*
 * Defines the RASTER K parameter with module RASTER, separator DOT and command K, built empty or
 * with a value passed to the base, without its own IsValid.
 */
using Trg0314.Enumerations;

namespace Trg0314.Module.Raster.Parameter
{
    public class Trg0314RasterK : Trg0314CommandBase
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
            get { return Trg0314Command.K; }
        }

        public Trg0314RasterK()
        {
        }

        public Trg0314RasterK(object parameter) : base(parameter)
        {
        }
    }
}
