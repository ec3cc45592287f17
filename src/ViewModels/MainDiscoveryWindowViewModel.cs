/*
 * Drives page navigation in the discovery dialog. Pages call ChangeViewModel to move forward and
 * GoBack to return. Every shown page is kept on a stack whose top always equals
 * CurrentPageViewModel. Closing goes through CloseCommand, which is enabled by CanClose, and then
 * through the CloseAction delegate the view supplies.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Collections.Generic;

using Jalrovik.CSharp.Common.Helpers;

namespace Jalrovik.CSharp.Common.ViewModels
{
    public class MainDiscoveryWindowViewModel : ObservableObject
    {
        #region PRIVATE MEMBERS
        private Stack<IPageViewModel> viewmodelFlow;
        WifiSetupToolMainWindowViewModel wifiWindow;
        private RelayCommand closeCommand;
        private IPageViewModel currentPageViewModel;
        #endregion

        #region Constructor
        public MainDiscoveryWindowViewModel(WifiSetupToolMainWindowViewModel wifiWindow)
        {
            WifiWindow = wifiWindow;
            CurrentPageViewModel = new DiscoveryModeSelectionViewModel(this);
            viewmodelFlow = new Stack<IPageViewModel>();
            // The stack starts with exactly one entry, the selection page, matching the current
            // page.
            viewmodelFlow.Push(CurrentPageViewModel);
        }
        #endregion

        #region PUBLIC PROPERTIES

        public WifiSetupToolMainWindowViewModel WifiWindow
        {
            get
            {
                return wifiWindow;
            }
            set
            {
                wifiWindow = value;
            }
        }

		public bool CanClose
		{
			get;
			set;
		}

		public Action CloseAction
		{
			get;
			set;
		}

		public ICommand CloseCommand
		{
			get
			{
				if (closeCommand == null)
				{
					// Created once on first read and reused; its can-execute check returns the
					// current CanClose value.
					closeCommand = new RelayCommand(
					param => Close(),
					param => CanClose);
				}

				return closeCommand;
			}
		}
        #endregion

        #region MainWindow current view

        //get the current view
        public IPageViewModel CurrentPageViewModel
        {
            get
            {
                return currentPageViewModel;
            }
            set
            {
                // Notification is raised only on a real change, so assigning the same page again
                // does nothing.
                if (currentPageViewModel != value)
                {
                    currentPageViewModel = value;
                    OnPropertyChanged("CurrentPageViewModel");
                }
            }
        }
        #endregion

        #region Public methods
        public void ChangeViewModel(IPageViewModel page)
        {
            CurrentPageViewModel = page;
            viewmodelFlow.Push(CurrentPageViewModel);
        }

        /// <summary>
        /// Stack enumeration starts at the top, so ElementAt(1) is the page under the current one.
        /// That page becomes current and the top entry is popped. GoBack needs at least two
        /// entries; with only the start page on the stack there is no index 1.
        /// </summary>
        public void GoBack()
        {
            CurrentPageViewModel = viewmodelFlow.ElementAt(1);
            viewmodelFlow.Pop();
        }

        public void Close()
        {
            // Nothing happens until the view assigns CloseAction.
            if (CloseAction != null)
                CloseAction();
        }
        #endregion
    }
}
