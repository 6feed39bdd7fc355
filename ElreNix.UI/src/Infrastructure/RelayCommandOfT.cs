/*
 * Works like RelayCommand but passes the command parameter, cast to T, to both the action and the
 * condition. Without a condition the command is always enabled.
 */
using System;
using System.Windows.Input;

namespace ElreNix.UI.Infrastructure
{
    /// <summary>
    /// A command that runs an action on its CommandParameter.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // The parameter must be castable to T; Execute applies the same cast.
            return canExecute == null || canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            execute((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
