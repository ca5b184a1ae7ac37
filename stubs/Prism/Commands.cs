// Stand-in for the Prism package (Prism.Core), which no registry serves: the command type the
// view models expose for bindings, written from the calls the program makes.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// An ICommand that runs the given action with the command parameter. The program gives no
    /// can-execute condition, so the command is always executable and never changes that state.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        // Nothing can change whether the command executes, so there is no change to report.
        event EventHandler ICommand.CanExecuteChanged
        {
            add { }
            remove { }
        }

        bool ICommand.CanExecute(object parameter)
        {
            return true;
        }

        void ICommand.Execute(object parameter)
        {
            _executeMethod((T)parameter);
        }
    }
}
