// Stand-in for the maker's support library (RenvarelLib): ICommand implementations that run their actions.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace RenvarelLib.Wpf.Commands
{
    public class RelayCommand : ICommand
    {
        protected readonly Action<object> _Execute;
        private readonly Predicate<object> _CanExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _Execute = execute;
            _CanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => _CanExecute == null || _CanExecute(parameter);

        public virtual void Execute(object parameter) => _Execute(parameter);
    }

    /// <summary>Runs its action off the calling thread.</summary>
    public class AsyncRelayCommand : RelayCommand
    {
        public AsyncRelayCommand(Action<object> execute, Predicate<object> canExecute = null) : base(execute, canExecute)
        {
        }

        public override void Execute(object parameter) => Task.Run(() => _Execute(parameter));
    }
}
