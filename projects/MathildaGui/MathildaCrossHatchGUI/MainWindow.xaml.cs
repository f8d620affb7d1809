using MathildaCrossHatchGUI.Controllers;
using MathildaCrossHatchGUI.ViewModels;
using WPFShared;


namespace MathildaCrossHatchGUI
{
    /// <summary>
    /// Main window
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Initializes a new instance of the MainWindow class.
        /// </summary>
        public MainWindow()
        {
            // Loads the XAML tree. DataContext is assigned afterwards by the creating code.
            InitializeComponent();
        }
    }
}
