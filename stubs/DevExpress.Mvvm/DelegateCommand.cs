// Stand-in for DevExpress.Mvvm.DelegateCommand (DevExpress.Mvvm): an ICommand that runs the given delegate.
using System;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    public interface ICommand<T> : ICommand
    {
        bool CanExecute(T parameter);
        void Execute(T parameter);
    }

    public class DelegateCommand<T> : ICommand<T>
    {
        readonly Action<T> _execute;
        readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute) : this(execute, null) { }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(T parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(T parameter)
        {
            if (CanExecute(parameter)) _execute(parameter);
        }

        bool ICommand.CanExecute(object parameter) => CanExecute(Convert(parameter));

        void ICommand.Execute(object parameter) => Execute(Convert(parameter));

        public void RaiseCanExecuteChanged() => CommandManager.InvalidateRequerySuggested();

        /// <summary>
        /// A parameter of another type becomes default(T) here, where the vendor command first
        /// tries to convert it to T, such as the text "1" to an int.
        /// </summary>
        static T Convert(object parameter) => parameter is T t ? t : default(T);
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute) : base(_ => execute()) { }
        public DelegateCommand(Action execute, Func<bool> canExecute) : base(_ => execute(), _ => canExecute == null || canExecute()) { }
    }
}

namespace DevExpress.Mvvm.Native
{
    /// <summary>Holds the namespace the client imports; the client uses none of its types.</summary>
    internal static class NamespaceHolder { }
}

namespace DevExpress.Mvvm.POCO
{
    /// <summary>Holds the namespace the client imports; the client uses none of its types.</summary>
    internal static class NamespaceHolder { }
}
