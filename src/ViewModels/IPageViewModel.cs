using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Collections.Concurrent;

namespace Jalrovik.CSharp.Common.ViewModels
{
    //Quick interface to enable the main window's viewmodel to present details about the current viewmodel
    //  for debugging and informational purposes
    public interface IPageViewModel
    {
        string Name { get; }
        /// <summary>
        /// Called to reset a page's state; an implementation may do nothing here.
        /// </summary>
        void Reinitialize();
    }
}
