/*
 * Starts the WPF application in a fixed order. It sets the display language, then creates and
 * initialises the controller. Next it shows the main window bound to the controller's data
 * context. It starts the controller only after the window first renders and disposes the
 * controller when the window closes.
 */
using System;
using System.Windows;
using MathildaCrossHatchGUI.Controllers;
using MathildaCrossHatchGUI.Properties;
using WPFShared;
using System.Windows.Markup;
using System.Globalization;
using System.ComponentModel;


namespace MathildaCrossHatchGUI
{
#pragma warning disable 1591        // Disable missing XML comment for public members


    /// <summary>
    /// Application
    /// </summary>
    public partial class App : Application
    {
        MainWindow _mainWindow;
        private ApplicationController _applicationController;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //Избавляемся от проблемы отображения точек-разделителей при локализации приложения.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                    typeof(FrameworkElement),
                    new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

            this._applicationController = new ApplicationController();
            this._applicationController.Init();

            this._mainWindow = new MainWindow
            {
                DataContext = _applicationController.MainWindowDataContext
            };

            // Start waits for the first render, so the window is already on screen when the
            // controller begins running.
            this._mainWindow.ContentRendered += _mainWindow_ContentRendered;
            this._mainWindow.Closing += MainWindowOnClosing;
            this._mainWindow.Show();
        }

        private void _mainWindow_ContentRendered(object sender, EventArgs e)
        {
            // Detaching the handler first means Start is called only once.
            this._mainWindow.ContentRendered -= _mainWindow_ContentRendered;
            this._applicationController.Start();
        }

        private void MainWindowOnClosing(object sender, CancelEventArgs e)
        {
            // The handler detaches itself, so the controller is disposed once even if Closing is
            // raised again.
            _mainWindow.Closing -= MainWindowOnClosing;
            _applicationController?.Dispose();
        }


    }


#pragma warning restore 1591
}
