/*
 * Adapts two delegates to WPF's ICommand: Execute runs the action and CanExecute returns the
 * predicate, and both ignore the command parameter.
 */
using System;
using System.Windows.Input;

namespace CalriRen.WPF.Utility
{
    public class RelayCommand : ICommand
    {
        private Action _action;
        private Func<bool> _canExecute;

        public RelayCommand(Action action, Func<bool> canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Forwarding to CommandManager.RequerySuggested lets WPF ask CanExecute again on input and
        /// focus changes, without the command raising the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute();
        }

        public void Execute(object parameter)
        {
            _action();
        }
    }
}
