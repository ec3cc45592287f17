/*
 * Hosts the wizard. It holds the current page, a stack of visited pages for going back, and the
 * state the pages share: discovery parameters, chosen device, user token and credentials. Pages
 * call ChangeViewModel to push a new page and GoBack to pop one, which reinitializes the page
 * being returned to. The loading screen and the discovery window are shown by raising events for
 * the view to handle. CloseHandler decides whether the window may close and logs out of the device
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalrovik.CSharp.Common.Services;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalrovik.CSharp.Common.Helpers;
using Jalrovik.CSharp.Common.Models;
namespace Jalrovik.CSharp.Common.ViewModels
{ 
    public class WifiSetupToolMainWindowViewModel : ObservableObject 
    {
        /// <summary>
        /// The top of the stack is the current page after ChangeViewModel or GoBack, and the
        /// constructor pushes the first page.
        /// </summary>
        Stack<IPageViewModel> viewmodelFlow;
        LoggerService Log;
        DeviceController deviceController;

        public event EventHandler OpenWindowEvent;
        public event EventHandler OpenLoadingScreen;
        public event EventHandler CloseLoadingScreen;

        public LoadingScreenViewModel LoadingScreen;
        public WifiSetupToolMainWindowViewModel()
        {
            Log = new LoggerService(typeof(WifiSetupToolMainWindowViewModel));
            deviceController = new DeviceController();

            // Starts from the default discovery parameters, which ManualConfigSelectionViewModel
            // changes and resets.
            parameters = Fenvevo.Device.Applications.AddDeviceWizard.DiscoveryParameters.Default;
            CurrentPage = new WifiConfigSelectionViewModel(this);

            viewmodelFlow = new Stack<IPageViewModel>();
            viewmodelFlow.Push(CurrentPage);
        }

        #region VM Props

        IPageViewModel currentPageViewModel;
        Fenvevo.Device.Applications.AddDeviceWizard.DiscoveryParameters parameters;
        Device targetDevice = null;
        /// <summary>
        /// Token from the device login, set by the login page and used to log out when the device
        /// changes and on close.
        /// </summary>
        USERTOKEN_ENTRY userToken = null;

        bool setupFinished = false;

        bool loadingScreenShown = false;
        string username;
        string password;
        DeviceController.AuthMode authMode;

        public IPageViewModel CurrentPage
        {
            get
            {
                return currentPageViewModel;
            }
            set
            {
                // Raises the notification only on a real change.
                if (currentPageViewModel != value)
                {
                    currentPageViewModel = value;
                    OnPropertyChanged("CurrentPage");
                }
            }
        }

        public Fenvevo.Device.Applications.AddDeviceWizard.DiscoveryParameters Parameters
        {
            get
            {
                return parameters;
            }
            set
            {
                parameters = value;
            }
        }

        public Device TargetDevice
        {
            get
            {
                return targetDevice;
            }
            set
            {
                targetDevice = value;
            }
        }

        public USERTOKEN_ENTRY UserToken
        {
            get
            {
                return userToken;
            }
            set
            {
                userToken = value;
            }
        }

        public bool SetupFinished
        {
            get
            {
                return setupFinished;
            }
            set
            {
                setupFinished = value;
            }
        }

        public bool LoadingScreenShown
        {
            get
            {
                return loadingScreenShown;
            }
            set{
                loadingScreenShown = value;
                OnPropertyChanged("LoadingScreenShown");
                // Makes WPF query CanExecute again, so page commands that depend on this flag
                // update at once.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public string Username
        {
            get
            {
                return username;
            }
            set
            {
                username = value;
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }

        public DeviceController.AuthMode AuthMode
        {
            get
            {
                return authMode;
            }
            set
            {
                authMode = value;
            }
        }
        #endregion "VM Props"

        #region METHODS

        /// <summary>
        /// The new page becomes current and is pushed, which makes it the top of the stack.
        /// </summary>
        public void ChangeViewModel(IPageViewModel page)
        {
            CurrentPage = page;
            viewmodelFlow.Push(CurrentPage);
        }

        public void GoBack()
        {
            // ElementAt(1) on a Stack is the entry just below the top, so at least two pages must
            // be on the stack. For example, with C over B over A, B becomes current,
            // B.Reinitialize runs and C is popped, leaving B over A.
            CurrentPage = viewmodelFlow.ElementAt(1);
            CurrentPage.Reinitialize();
            viewmodelFlow.Pop();
        }

        public void OpenWindow()
        {
            // Invoked without a null check, so a handler must be subscribed before any page calls
            // this.
            OpenWindowEvent.Invoke(null, EventArgs.Empty);
        }
        /// <summary>
        /// Returns whether the window may close: always when setup is finished, and otherwise the
        /// user's answer to the exit dialog.
        /// </summary>
        public bool CloseHandler()
        {
            bool retVal = true;
            if (SetupFinished)
            {
                retVal = true;
            }
            else
            {
                retVal = MessageDialog.ShowExitDialog();
            }

            if (retVal)
            {
                // When closing, logs out of the device only if both a token and a device are held.
                if (UserToken != null && TargetDevice != null)
                {
                    this.deviceController.Logout(this.UserToken, this.TargetDevice.IP);
                    UserToken = null;
                }

                this.Log.Info("############# Shuting down Wi-Fi Setup Tool #############");
            }
            return retVal;
        }

        #endregion METHODS

        #region SEAMLESS SCREEN METHODS

        public void ShowLoadingScreen()
        {
            // Shows the screen only when it is not already shown and a handler is subscribed. The
            // flag is set after the event is raised, on the calling thread.
            if (!LoadingScreenShown)
            {
                if (OpenLoadingScreen != null)
                {
                    OpenLoadingScreen.Invoke(null, EventArgs.Empty);
                    LoadingScreenShown = true;
                }
            }
        }

        public void HideLoadingScreen()
        {
            // Queued on the UI dispatcher, so worker threads can call this method.
            // LoadingScreenShown stays true until the queued action runs.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (LoadingScreenShown)
                {
                    if (CloseLoadingScreen != null)
                    {
                        CloseLoadingScreen.Invoke(null, EventArgs.Empty);
                        LoadingScreenShown = false;
                    }
                }
            }));
        }
        #endregion SEAMLESS SCREEN METHODS
    }
}
