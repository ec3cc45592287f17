/*
 * View model for the loading screen page; it holds only the owning main window view model and a
 * logger created for its own type.
 */
using System.Windows;

using Jalrovik.CSharp.Common.Services;

namespace Jalrovik.CSharp.Common.ViewModels
{
    public class LoadingScreenViewModel : Helpers.ObservableObject
    {
        WifiSetupToolMainWindowViewModel mainVM;
        private LoggerService Log;

        public LoadingScreenViewModel(WifiSetupToolMainWindowViewModel mainVM)
        {
            Log = new LoggerService(typeof(LoadingScreenViewModel));
            this.mainVM = mainVM;
        }
    }
}
