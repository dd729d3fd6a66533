using System.Windows;
using System.Windows.Threading;
using ArduinoToMelbetraAAOBridge.Settings;

namespace ArduinoToMelbetraAAOBridge
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // MainWindow's constructor is private; the window is reached through its singleton.
            ArduinoToMelbetraAAOBridge.MainWindow.Instance.Show();
        }

        /// <summary>
        /// An exception left on the UI thread is logged and marked handled, so that a dialog whose
        /// number field does not parse stays open.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Definitions.Instance.logIt(e.Exception.Message);
            e.Handled = true;
        }
    }
}
