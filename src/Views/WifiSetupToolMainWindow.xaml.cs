/*
 * Hosts the main view model. It sets up the loading screen view model and shows or clears it in a
 * content host on the view model's events. It opens the discovery window as a modal dialog on
 * request and lets the view model veto closing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Jalrovik.CSharp.Common.ViewModels;

namespace Jalrovik.CSharp.Common.Views
{
    public partial class WifiSetupToolMainWindow : Window
    {
        private readonly WifiSetupToolMainWindowViewModel mainVM;

        public WifiSetupToolMainWindow(WifiSetupToolMainWindowViewModel mainVM)
        {
            InitializeComponent();
            this.mainVM = mainVM;
            DataContext = mainVM;

            mainVM.LoadingScreen = new LoadingScreenViewModel(mainVM);
            // Dispatcher.Invoke runs the content swap on the window's thread, so these events can
            // be raised from any thread.
            mainVM.OpenLoadingScreen += (s, e) => Dispatcher.Invoke(new Action(() => LoadingScreenHost.Content = mainVM.LoadingScreen));
            mainVM.CloseLoadingScreen += (s, e) => Dispatcher.Invoke(new Action(() => LoadingScreenHost.Content = null));
            mainVM.OpenWindowEvent += (s, e) => new DiscoveryWindow(mainVM) { Owner = this }.ShowDialog();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!mainVM.CloseHandler())
            {
                e.Cancel = true;
            }
        }
    }
}
