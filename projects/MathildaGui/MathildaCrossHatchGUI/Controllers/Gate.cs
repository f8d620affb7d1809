/*
 * Holds a sample window and an ADC threshold for peak detection, defaulting to samples 200 to 800
 * at level 500.
 */
namespace MathildaCrossHatchGUI.Controllers
{
    public class Gate
    {
        public int StartSamples { get; set; } = 200;
        public int EndSamples { get; set; } = 800;
        public int LevelADC { get; set; } = 500;
    }
}
