// Stand-in for the delegate command of the AttachedCommandBehavior library for WPF: built from its
// callers' use (UIFramework's view models set ExecuteDelegate and CanExecuteDelegate).
using System;
using System.Windows.Input;

namespace AttachedCommandBehavior
{
    /// <summary>
    /// A command that runs ExecuteDelegate; it can run when CanExecuteDelegate is not set or answers
    /// true. WPF asks again whenever its CommandManager re-queries.
    /// </summary>
    public class SimpleCommand : ICommand
    {
        public Predicate<object> CanExecuteDelegate { get; set; }

        public Action<object> ExecuteDelegate { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return CanExecuteDelegate == null || CanExecuteDelegate(parameter);
        }

        public void Execute(object parameter)
        {
            ExecuteDelegate?.Invoke(parameter);
        }
    }
}
