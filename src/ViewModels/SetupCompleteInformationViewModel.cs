/*
 * Final page: constructing it marks setup as finished, so the main view model's CloseHandler
 * allows closing without the exit prompt.
 */
using System.Windows;
using System.Windows.Input;
using Jalrovik.CSharp.Common.Helpers;

namespace Jalrovik.CSharp.Common.ViewModels
{	
    public class SetupCompleteInformationViewModel : ObservableObject, IPageViewModel 
    {
        WifiSetupToolMainWindowViewModel mainVM { get; set; }

        public SetupCompleteInformationViewModel(WifiSetupToolMainWindowViewModel mainVM)
        {
            this.mainVM = mainVM;
            this.mainVM.SetupFinished = true;
        }

        #region IPageViewModel interface implementations

        public string Name
        {
            get
            {
                return "Completed Dialog";
            }
        }

        public void Reinitialize()
        {

        }
        #endregion

        #region Commands
        public ICommand FinishCommand
        {
            get
            {
                // The view passes its Window as the parameter, and the command closes that window
                // directly.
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
    }
}
