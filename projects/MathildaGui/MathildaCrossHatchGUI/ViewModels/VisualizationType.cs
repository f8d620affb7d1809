namespace MathildaCrossHatchGUI.ViewModels
{
    /// <summary>
    /// Перечень типов визуализации проверки.
    /// </summary>
    public enum VisualizationType
    {
        /// <summary>
        /// Integer values follow declaration order, ASCAN 0 through CORRECTION 4.
        /// </summary>
        ASCAN, BSCAN, CSCAN, H_T_PLOT, CORRECTION
    }
}
