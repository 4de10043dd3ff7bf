using System;
using System.Windows.Input;

namespace Ralleza.Windows.Core.Mvvm.Commands
{
    /// <summary>
    /// Command that runs an action; it can always execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;

        public RelayCommand(Action execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// Never raised: the command is always executable.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute?.Invoke();
        }
    }
}
