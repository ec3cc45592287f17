/*
 * Wraps a delegate as a WPF ICommand, so a view model can hand a command to a button or menu.
 * Execute runs the action. CanExecute asks the optional predicate and counts a missing predicate
 * as always able to run. WPF's CommandManager decides when CanExecute is asked again; the command
 * never does so itself.
 */
using System;
using System.Windows.Input;

namespace Jalrovik.CSharp.Common.Helpers
{
    /// <summary>
    /// A command that relays its work to an action, and whether it can run to a predicate.
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region PRIVATE MEMBERS
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;
        #endregion

        #region Constructors
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // The action is required. A null predicate is allowed and means the command is always
            // enabled.
            if (execute == null)
                throw new ArgumentNullException("execute");

            this.execute = execute;
            this.canExecute = canExecute;
        }
        #endregion

        #region ICommand Members
        /// <summary>
        /// Handlers are forwarded to CommandManager.RequerySuggested, so WPF asks CanExecute again
        /// after input or focus changes. CommandManager.InvalidateRequerySuggested forces that for
        /// every such command at once.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
        #endregion
    }
}
