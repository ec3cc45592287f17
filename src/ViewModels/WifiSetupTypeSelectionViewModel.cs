using System;
using System.Windows;
using System.Windows.Input;
using Jalrovik.CSharp.Common.Helpers;
using Jalrovik.CSharp.Common.ViewModels;
namespace Jalrovik.CSharp.Common.ViewModels
{
    public class WifiSetupTypeSelectionViewModel : ObservableObject, IPageViewModel
    {
        WifiSetupToolMainWindowViewModel mainVM { get; set; }
        private ICommand nextPageCommand;
        private ICommand prevPageCommand;
        /// <summary>
        /// LAN starts selected, so Next goes to the LAN page unless the user changes it.
        /// </summary>
        private bool lanIsChecked = true;
        private bool wifiIsChecked = false;

        public WifiSetupTypeSelectionViewModel(WifiSetupToolMainWindowViewModel mainVM)
        {
            //Defines an instance of the main viewModel for the window for use.
            this.mainVM = mainVM;
        }

        //The name of the current viewmodel, for debugging mainly at this point
        public string Name
        {
            get { return "LAN or Wifi Configuration Dialog"; }
        }

        //Defines the command used to advance to the next page in the tool.  
        public ICommand NextPageCommand
        {
            get
            {
                // Created once and cached, so every binding gets the same command instance.
                if (nextPageCommand == null)
                {
                    nextPageCommand = new RelayCommand(
                        p => NextPage()
                    );
                }

                return nextPageCommand;
            }
        }


        //Defines the command used to go back to previous pages in the tool
        public ICommand PrevPageCommand
        {
            get
            {
                if (prevPageCommand == null)
                {
                    prevPageCommand = new RelayCommand(
                        p => PrevPage()
                    );
                }

                return prevPageCommand;
            }
        }

        //Defines the command used to cancel the tool and close the window
        public ICommand CancelCommand
        {
            get
            {
                // A new command is built on each read; the parameter must be a Window or the cast
                // throws.
                return new RelayCommand(
                    /*Action*/           o => ((Window)o).Close(),
                    /*CanExecuteAction*/ o => true //Always able to cancel
                    );
            }
        }

        public bool LANIsChecked
        {
            get { return this.lanIsChecked; }
            set { 
                // This setter never clears the other flag, so both can be true at once.
                this.lanIsChecked = value;
                OnPropertyChanged("LANIsChecked");
            }
        }

        public bool WifiIsChecked
        {
            get { return this.wifiIsChecked; }
            set {
                this.wifiIsChecked = value;
                OnPropertyChanged("WifiIsChecked");
            }
        }

        //A method that determines what the behavior is when the next page is requested by the user
        public void NextPage()
        {
            // LAN is checked first, so it wins if both flags are true; with neither set, the page
            // stays put.
            if (LANIsChecked)
            {
                
                // Each advance builds a fresh page viewmodel that shares the same main viewmodel.
                mainVM.ChangeViewModel(new ConnectToLANInformationViewModel(mainVM));
            }
            else if (wifiIsChecked)
            {
                mainVM.ChangeViewModel(new WifiDirectInformationViewModel(mainVM));
            }
        }

        //A method that determines what the behavior is when the prev page is requested by the user
        public void PrevPage()
        {
            mainVM.GoBack();
        }


        //A method that triggers a reinitializing of this viewmodel's properties.
        public void Reinitialize()
        {
        }
    }

}
