namespace MathildaCrossHatchGUI.Controllers
{
    /// <summary>
    /// Что показывать на графике A-скана; значения совпадают с MainViewModel.PlotDisplayTypes (Ascan, Envelope, Both).
    /// </summary>
    public enum PlotDisplayTypeEnum
    {
        signal = 0,
        envelope = 1,
        rf = 2,
        /// <summary>
        /// Aliases share values with the names above, so they compare equal.
        /// </summary>
        MaxPoint = signal,
        MaxEnvelope = envelope,
        Both = rf
    }
}
