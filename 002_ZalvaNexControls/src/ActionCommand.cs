/*
 * Wraps an execute delegate and an optional predicate as a WPF ICommand. PageController builds one
 * of these for its paging command.
 */
using System;
using System.Windows.Input;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// Command that runs a delegate; without a canExecute check it can always run.
    /// </summary>
    public class ActionCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public ActionCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Handlers are forwarded to CommandManager.RequerySuggested, so WPF asks CanExecute again
        /// whenever it requeries commands; this class never raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
