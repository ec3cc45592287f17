/*
 * Builds the discovery dialog by wrapping the main view model in a discovery view model, whose
 * CloseAction closes this window, and binding to it.
 */
using System.Windows;
using Jalrovik.CSharp.Common.ViewModels;

namespace Jalrovik.CSharp.Common.Views
{
    public partial class DiscoveryWindow : Window
    {
        public DiscoveryWindow(WifiSetupToolMainWindowViewModel mainVM)
        {
            InitializeComponent();
            MainDiscoveryWindowViewModel discoveryVM = new MainDiscoveryWindowViewModel(mainVM);
            discoveryVM.CloseAction = Close;
            DataContext = discoveryVM;
        }
    }
}
