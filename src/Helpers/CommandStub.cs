/*
 * An ICommand whose CanExecute is always true and whose Execute hands its parameter to the
 * OnExecuting subscribers, doing nothing when there are none; CanExecuteChanged subscribers are
 * attached to CommandManager.RequerySuggested.
 */
using System;
using System.Windows.Input;

namespace Jalrovik.CSharp.Common.Helpers
{
    /// <summary>
    /// A command that hands its parameter to whoever listens to OnExecuting.
    /// </summary>
    public class CommandStub : ICommand
    {
        public delegate void ExecutingEventHandler(object parameter);

        public event ExecutingEventHandler OnExecuting;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // The delegate is copied so a subscriber leaving after the null check cannot cause a
            // call through null.
            ExecutingEventHandler handler = OnExecuting;
            if (handler != null)
            {
                handler(parameter);
            }
        }
    }
}
