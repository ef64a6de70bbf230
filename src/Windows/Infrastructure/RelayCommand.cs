using System;
using System.Windows.Input;

namespace Secure.Auth.Suite.Windows.Infrastructure
{
    /// <summary>
    /// A command from an action and an optional can-execute check; WPF's CommandManager decides
    /// when the check is asked again.
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action execute, Func<bool> canExecute = null)
            : base(_ => execute(), canExecute == null ? null : _ => canExecute())
        {
        }
    }

    /// <summary>
    /// A command whose parameter is passed on as T; WPF may ask before the parameter is bound, and
    /// a missing parameter is passed on as T's default.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute?.Invoke(parameter is T value ? value : default) ?? true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter is T value ? value : default);
        }
    }
}
