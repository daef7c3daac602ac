/*
 * Adapts two delegates to WPF's ICommand, so a view model can expose a command without writing a
 * separate class for it.
 */
using System;
using System.Windows.Input;

namespace Nordetra.Views.Main.NotifyIcon
{
    public class DelegateCommand : ICommand
    {
        public Action CommandAction { get; set; }
        public Func<bool> CanExecuteFunc { get; set; }

        public void Execute(object parameter)
        {
            // CommandAction must be set before the command runs; the parameter is ignored.
            CommandAction();
        }

        public bool CanExecute(object parameter)
        {
            // A null CanExecuteFunc leaves the command always enabled.
            return CanExecuteFunc == null || CanExecuteFunc();
        }

        public event EventHandler CanExecuteChanged
        {
            // Subscribers are forwarded to CommandManager.RequerySuggested, so WPF re-queries
            // CanExecute on its own input events.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
