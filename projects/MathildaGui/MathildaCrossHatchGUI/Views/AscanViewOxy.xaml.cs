using System.Windows.Controls;

namespace MathildaCrossHatchGUI.Views
{
    /// <summary>
    /// A-Scan (time domain) display
    /// </summary>
    public partial class AscanViewOxy : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the AscanViewOxy class.
        /// </summary>
        public AscanViewOxy()
        {
            // Loads the XAML layout. The control has no code-behind logic beyond this.
            InitializeComponent();
        }
    }
}
