/*
 * Adapts two delegates to WPF's ICommand. Execute and CanExecute cast the parameter to T before
 * calling them. CanExecuteChanged subscribers are attached to CommandManager.RequerySuggested, so
 * WPF decides when to re-query CanExecute.
 */
using System;
using System.Windows.Input;

namespace WPFShared
{
    /// <summary>
    /// Command of a view that runs an action of its view model
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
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
            // A null predicate leaves the command always executable. The cast throws if the
            // parameter is not a T.
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}
