/*
 * Final page of the automatic configuration path. Creating it marks the setup as finished on the
 * main view model; Finish closes the Window passed as its parameter, and Back returns through
 * GoBack.
 */
using System.Windows.Input;
using Jalrovik.CSharp.Common.Helpers;

namespace Jalrovik.CSharp.Common.ViewModels
{
    public class AutoConfigInformationViewModel : ObservableObject, IPageViewModel
    {
        private WifiSetupToolMainWindowViewModel mainVM { get; set; }

        private ICommand prevPageCommand;

        public AutoConfigInformationViewModel(WifiSetupToolMainWindowViewModel mainVM)
        {
            this.mainVM = mainVM;
            // Set on construction, so reaching this page counts as finished even before Finish is
            // pressed.
            mainVM.SetupFinished = true;
        }

        public string Name
		{
		    get { return @"Automatic Configuration Dialog"; }
		}

        public void Reinitialize()
        {
        }

        public ICommand FinishCommand
		{
			get
			{
				return new RelayCommand(o =>
				{
					((System.Windows.Window)o).Close();
				},
				o =>
				{
					return true;
				});
			}
		}

        #region Page Navigation Commands

		public ICommand PrevPageCommand
		{
			get
			{
				if (prevPageCommand == null)
				{
					// No CanExecute is given, so Back is always enabled here.
					prevPageCommand = new RelayCommand(
                        p => PrevPage());
				}

				return prevPageCommand;
			}
		}

		#endregion

        public void PrevPage()
        {
            #region Navigation
            mainVM.GoBack();
            #endregion Navigation
        }
    }
}
