// Stand-in for the Prism library, written from the repo's callers: DelegateCommand
// (Prism.Commands), always executable, as the repo never passes a canExecute.
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;

        public DelegateCommand(Action executeMethod) => _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));

        public event EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => _execute();
    }

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> executeMethod) => _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));

        public event EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => _execute((T)parameter!);
    }
}
