/*
 * Wraps a parameterless action as a WPF command that can always run; the parameter is ignored and
 * CanExecuteChanged never fires.
 */
using System;
using System.Windows.Input;

namespace DalviZo
{
    internal sealed class RelayCommand : ICommand
    {
        private readonly Action action;
        public RelayCommand(Action action) { this.action = action; }
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) { return true; }
        public void Execute(object parameter) { action(); }
    }
}
