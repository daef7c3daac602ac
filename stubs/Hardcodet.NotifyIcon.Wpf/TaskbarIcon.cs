// Stand-in for Hardcodet.Wpf.TaskbarNotification.TaskbarIcon (Hardcodet.NotifyIcon.Wpf): the tray icon as a WPF
// element that carries its icon, tool tip, menu and commands; the Windows shell tray is the host's part.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register("IconSource", typeof(ImageSource), typeof(TaskbarIcon));
        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register("ToolTipText", typeof(string), typeof(TaskbarIcon));
        public static readonly DependencyProperty DoubleClickCommandProperty = DependencyProperty.Register("DoubleClickCommand", typeof(ICommand), typeof(TaskbarIcon));
        public static readonly DependencyProperty LeftClickCommandProperty = DependencyProperty.Register("LeftClickCommand", typeof(ICommand), typeof(TaskbarIcon));

        public ImageSource IconSource { get => (ImageSource)GetValue(IconSourceProperty); set => SetValue(IconSourceProperty, value); }
        public string ToolTipText { get => (string)GetValue(ToolTipTextProperty); set => SetValue(ToolTipTextProperty, value); }
        public ICommand DoubleClickCommand { get => (ICommand)GetValue(DoubleClickCommandProperty); set => SetValue(DoubleClickCommandProperty, value); }
        public ICommand LeftClickCommand { get => (ICommand)GetValue(LeftClickCommandProperty); set => SetValue(LeftClickCommandProperty, value); }

        public bool IsDisposed { get; private set; }

        /// <summary>Runs the double-click command, as a double click on the tray icon does.</summary>
        public void RaiseDoubleClick()
        {
            if (DoubleClickCommand?.CanExecute(DataContext) == true) DoubleClickCommand.Execute(DataContext);
        }

        public void Dispose()
        {
            IsDisposed = true;
            Visibility = Visibility.Collapsed;
        }
    }
}
