/*
 * First page of the wizard, created by the main view model's constructor, where the user chooses
 * automatic or manual configuration. NextPage opens the matching information page. Reinitialize
 * clears SetupFinished whenever the user comes back here, so closing afterwards asks for
 * confirmation again.
 */
using System.Windows;
using System.Windows.Input;
using Jalrovik.CSharp.Common.Helpers;

namespace Jalrovik.CSharp.Common.ViewModels
{
    public class WifiConfigSelectionViewModel : ObservableObject, IPageViewModel 
    {
        WifiSetupToolMainWindowViewModel mainVM { get; set; }
        public WifiConfigSelectionViewModel(WifiSetupToolMainWindowViewModel mainVM)
        {
            this.mainVM = mainVM;
        }

        #region IPageViewModel interface implementations

        /// <summary>
        /// Gives bindings on this page access to the main view model.
        /// </summary>
        public WifiSetupToolMainWindowViewModel MainVM { get { return mainVM; } }

        public string Name
        {
            get
            {
                return "Select Configuration Dialog";
            }
        }

        public void Reinitialize()
        {
            // Coming back here means a new setup may start, so the finished flag is cleared.
            mainVM.SetupFinished = false;
        }
        #endregion

        #region ViewModel Props

        /// <summary>
        /// Automatic is preselected and manual is not.
        /// </summary>
        bool autoIsChecked = true;
        bool manualIsChecked = false;

        public bool AutoIsChecked
        {
            get
            {
                return autoIsChecked;
            }
            set
            {
                autoIsChecked = value;
                OnPropertyChanged("AutoIsChecked");
            }
        }

        public bool ManualIsChecked
        {
            get
            {
                return manualIsChecked;
            }
            set
            {
                manualIsChecked = value;
                OnPropertyChanged("ManualIsChecked");
            }
        }
        #endregion

        #region Commands
        ICommand nextPageCommand;
        public ICommand NextPageCommand
        {
            get
            {
                return nextPageCommand ??
                    (nextPageCommand = new RelayCommand(p => NextPage()));
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(
                    o =>
                    {
                        Window wnd = (Window)o;
                        wnd.Close();
                    },
                    o => true
                    );
            }
        }
        #endregion

        #region "METHODS"
        public void NextPage()
        {
            // Automatic takes precedence. With neither option checked, the page stays where it is.
            if (autoIsChecked)
            {
                mainVM.ChangeViewModel(new AutoConfigInformationViewModel(mainVM));
            }
            else if (manualIsChecked)
            {
                mainVM.ChangeViewModel(new ManualSetupInformationViewModel(mainVM));
            }
        }
        #endregion

    }
}
