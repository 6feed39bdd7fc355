/*
 * Adapts a parameterless action and an optional condition to WPF's ICommand. The command parameter
 * is ignored, and without a condition the command is always enabled.
 */
using System;
using System.Windows.Input;

namespace ElreNix.UI.Infrastructure
{
    /// <summary>
    /// A command that runs an action. CanExecuteChanged is raised only by RaiseCanExecuteChanged.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            execute();
        }

        /// <summary>
        /// Callers must call this after the condition's inputs change, because nothing else prompts
        /// the UI to ask CanExecute again.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
