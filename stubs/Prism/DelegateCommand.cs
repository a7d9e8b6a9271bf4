// Stand-in for Prism.Core's DelegateCommand and DelegateCommand<T>: Execute runs the action, CanExecute is always true.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        readonly Action _executeMethod;

        /// <summary>
        /// Prism's constructor also accepts a can-execute function and offers
        /// RaiseCanExecuteChanged; this stub takes only the action.
        /// </summary>
        public DelegateCommand(Action executeMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _executeMethod();

        public void Execute() => _executeMethod();
    }

    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> _executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(T parameter) => true;

        public void Execute(T parameter) => _executeMethod(parameter);

        bool ICommand.CanExecute(object parameter) => true;

        void ICommand.Execute(object parameter) => _executeMethod((T)parameter);
    }
}
