/*
 * Base for WPF commands. Subclasses supply Execute, CanExecute returns true unless overridden, and
 * OnCanExecuteChanged raises CanExecuteChanged so bound controls ask CanExecute again.
 */
using System;
using System.Windows.Input;

namespace GALVOTIX.Authenticator.Commands
{
    public abstract class CommandBase : ICommand
    {
        public abstract void Execute(object parameter);

        public event EventHandler? CanExecuteChanged;

        public virtual bool CanExecute(object? parameter)
        {
            return true;
        }

        protected void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, new EventArgs());
        }
    }
}
