using System;
using System.Windows;
using Jalrovik.CSharp.Common.ViewModels;
using Jalrovik.CSharp.Common.Views;

namespace Jalrovik.CSharp.Common
{
    /// <summary>
    /// The start of the Wi-Fi Setup Tool: the main window with its view model.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// base.OnStartup raises the Startup event, so its handlers run before the window exists.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            WifiSetupToolMainWindowViewModel mainVM = new WifiSetupToolMainWindowViewModel();
            MainWindow = new WifiSetupToolMainWindow(mainVM);
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Exit handlers run first. The process then ends with the same exit code, whatever
            // threads remain.
            base.OnExit(e);
            // Worker threads still talking to a printer (discovery, login, connection) end with the process.
            Environment.Exit(e.ApplicationExitCode);
        }
    }
}
