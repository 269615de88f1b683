/*
 * Adapts a delegate pair to WPF's ICommand: Execute passes its parameter to the stored action, and
 * CanExecute asks the optional predicate, which WPF re-queries whenever CommandManager raises
 * RequerySuggested.
 */
#region using

using System;
using System.Diagnostics;
using System.Windows.Input;

#endregion

namespace Bentley.Installer.AutoPlant.UX
{
    public class RelayCommand : ICommand
    {
        #region private variables

        private readonly Action<object> execute;

        /// <summary>
        /// Null when the one-argument constructor is used.
        /// </summary>
        private readonly Predicate<object> canExecute;

        #endregion

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        { }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are attached to WPF's global requery event, so this class never raises the
            // event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // With no predicate, the command is always enabled.
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
