/*
 * Informational page in the LAN path, with Next, Back and Cancel. Next always pushes a new
 * ManualConfigSelectionViewModel with true as its second argument. Back goes through GoBack on the
 * main view model, and Cancel closes the Window passed as its parameter. The only state is the
 * main view model reference and the lazily created commands.
 */
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Input;
using Jalrovik.CSharp.Common.Helpers;
using Jalrovik.CSharp.Common.Models;
using Jalrovik.CSharp.Common.Services;

namespace Jalrovik.CSharp.Common.ViewModels
{
    public class ConnectToLANInformationViewModel : ObservableObject, IPageViewModel
    {
        #region Private Variables

        private WifiSetupToolMainWindowViewModel mainVM { get; set; }

        private ICommand nextPageCommand;
        private ICommand prevPageCommand;

        #endregion Private Variables

        #region Constructors

        public ConnectToLANInformationViewModel(WifiSetupToolMainWindowViewModel mainVM)
        {
            this.mainVM = mainVM;
        }
        #endregion Constructors

        #region Public Functions

        public string Name
        {
            get { return @"LAN Configuration Dialog"; }
        }

        public void Reinitialize()
        {
        }

        #region Page Navigation Commands

        public ICommand NextPageCommand
        {
            get
            {
                if (nextPageCommand == null)
                {
                    // No CanExecute is given, so Next and Back stay enabled, unlike the pages that
                    // check LoadingScreenShown.
                    nextPageCommand = new RelayCommand(
                        p => NextPage());
                }

                return nextPageCommand;
            }
        }

        public ICommand PrevPageCommand
        {
            get
            {
                if (prevPageCommand == null)
                {
                    prevPageCommand = new RelayCommand(
                        p => PrevPage());
                }

                return prevPageCommand;
            }
        }

        #endregion Page Navigation Commands

        public ICommand CancelCommand
        {
            get
            {
                // A new command is built on each get. The parameter must be the Window to close,
                // or the cast throws.
                return new RelayCommand(o =>
                {
                    ((Window)o).Close();
                },
                o =>
                {
                    return true;
                });
            }
        }
        
        #endregion

        #region Private Functions

        #region NavigationCommand Functions

        public void NextPage()
        {
            #region Navigation
            // Each Next creates a fresh selection page, so none of its earlier state carries over.
            mainVM.ChangeViewModel(new ManualConfigSelectionViewModel(mainVM, true));
            #endregion Navigation
        }

        public void PrevPage()
        {
            #region Navigation
            mainVM.GoBack();
            #endregion Navigation
        }

        #endregion NavigationCommand Functions

        #endregion Private Functions
    }
}
