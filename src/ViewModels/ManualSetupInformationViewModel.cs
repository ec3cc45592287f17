/*
 * Shows the manual setup information and moves either forward to the setup type selection page or
 * back through the main view model's page stack.
 */
using System.Windows;
using System.Windows.Input;
using Jalrovik.CSharp.Common.Helpers;

namespace Jalrovik.CSharp.Common.ViewModels
{	
    public class ManualSetupInformationViewModel : ObservableObject, IPageViewModel 
    {
        WifiSetupToolMainWindowViewModel mainVM { get; set; }
        public ManualSetupInformationViewModel(WifiSetupToolMainWindowViewModel mainVM)
        {
            this.mainVM = mainVM;
        }

        #region IPageViewModel interface implementations

        public string Name
        {
            get
            {
                return "Manual Configuration Dialog";
            }
        }

        public void Reinitialize()
        {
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

        ICommand prevPageCommand;
        public ICommand PrevPageCommand
        {
            get
            {
                return prevPageCommand ??
                    (prevPageCommand = new RelayCommand(p => PrevPage()));
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                // A new command is made on every read, and the parameter must be the Window to
                // close, because it is cast directly.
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
        /// <summary>
        /// Pushes a new WifiSetupTypeSelectionViewModel each time, so every forward visit gets a
        /// fresh page.
        /// </summary>
        public void NextPage()
        {

            mainVM.ChangeViewModel(
                new WifiSetupTypeSelectionViewModel(mainVM)
                );

        }

        /// <summary>
        /// Returns to the page below this one on the stack, and that page's Reinitialize runs.
        /// </summary>
        public void PrevPage()
        {
            mainVM.GoBack();
        }
        #endregion

    }
}
