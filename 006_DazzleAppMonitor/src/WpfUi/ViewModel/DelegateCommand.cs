/*
 * Adapts a parameterless action to WPF's ICommand so a view can bind to it; Execute and CanExecute
 * both ignore the command parameter.
 */
using System;
using System.Windows.Input;

namespace Dazzle.AppMonitor.WpfUi.ViewModel
{
    internal class DelegateCommand : ICommand
    {
        private readonly Action _exectuteAction;
        private readonly Func<bool> _canExecuteAction;

        public DelegateCommand(Action exectuteAction)
        {
            _exectuteAction = exectuteAction;
            // Unless a subclass overrides CanExecute, the command is always enabled.
            _canExecuteAction = () => true;
        }

        public void Execute(object parameter)
        {
            _exectuteAction();
        }

        public virtual bool CanExecute(object parameter)
        {
            return _canExecuteAction();
        }

        public virtual event EventHandler CanExecuteChanged;
    }
}
