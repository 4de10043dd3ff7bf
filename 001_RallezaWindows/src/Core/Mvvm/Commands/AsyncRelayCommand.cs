using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Serilog;

namespace Ralleza.Windows.Core.Mvvm.Commands
{
    /// <summary>
    /// Command that runs an asynchronous action with the command parameter. While it runs the
    /// command cannot execute again, so a second click does not start a second run.
    /// </summary>
    public class AsyncRelayCommand : ICommand
    {
        private readonly Func<object, Task> _execute;
        private readonly Func<object, bool> _canExecute;
        private bool _isExecuting;

        /// <param name="execute">The action to run.</param>
        /// <param name="canExecute">Optional; null means the command can run whenever it is idle.</param>
        public AsyncRelayCommand(Func<object, Task> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Tied to WPF's requery, so bound buttons re-check CanExecute on their own.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return !_isExecuting && (_canExecute == null || _canExecute(parameter));
        }

        /// <summary>
        /// async void as ICommand requires; errors are logged, not rethrown, since nothing awaits
        /// this call.
        /// </summary>
        public async void Execute(object parameter)
        {
            if (!CanExecute(parameter))
            {
                return;
            }

            _isExecuting = true;
            CommandManager.InvalidateRequerySuggested();
            try
            {
                await _execute(parameter);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "unhandled exception");
            }
            finally
            {
                _isExecuting = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }
}
