/*
 * Turns two delegates into a WPF ICommand. Execute calls the action, and CanExecute calls the
 * predicate or returns true when none was given. CanExecuteChanged is routed to
 * CommandManager.RequerySuggested, so WPF asks CanExecute again on its own input events and the
 * command never raises the event itself.
 */
using System;
using System.Windows.Input;

namespace SolteZo.Model
{
    /// <summary>
    /// 通用命令类
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Predicate<object> _canExecute;
        private readonly Action<object> _execute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
