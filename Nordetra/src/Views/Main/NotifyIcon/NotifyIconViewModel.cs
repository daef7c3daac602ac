/*
 * Supplies the commands a tray icon binds to: show the main window, hide it, and exit. Each getter
 * builds a new DelegateCommand on every access, so bindings share no command state. Exit resets
 * the authentication token, logs out of the repository server and then shuts the application down,
 * in that order. DoWorkAsync yields false only when the main window reports monitored documents
 * and the user answers No.
 */
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using Nordetra.Repository;
using Nordetra.Services;

namespace Nordetra.Views.Main.NotifyIcon
{
    public class NotifyIconViewModel
    {
        /// <summary>
        /// Shows the main window.
        /// </summary>
        public ICommand ShowWindowCommand
        {
            get
            {
                // CanExecute is false when there is no Application or no main window.
                return new DelegateCommand
                {
                    CanExecuteFunc = () => Application.Current?.MainWindow != null,
                    CommandAction = () => { Application.Current.MainWindow?.Show(); }
                };
            }
        }

        /// <summary>
        /// Hides the main window. This command is only enabled if a window is open.
        /// </summary>
        public ICommand HideWindowCommand
        {
            get
            {
                // Enabled under the same condition as showing. Hide keeps the window alive, so
                // ShowWindowCommand can bring it back.
                return new DelegateCommand()
                {
                    CommandAction = () => { Application.Current?.MainWindow.Hide(); },
                    CanExecuteFunc = () => Application.Current?.MainWindow != null
                };
            }
        }

        private Task<bool> DoWorkAsync()
        {
            // The main window is read before Task.Run because Application.MainWindow may only be
            // read on the dispatcher thread.
            MainWindow mWin = Application.Current?.MainWindow as MainWindow;

            return Task.Run(() =>
            {
                if (mWin != null)
                {
                    if (mWin.AreAnyDocumentsMonitored())
                    {
                        var reply = System.Windows.MessageBox.Show("There are some documents which might be open.\nTerminating the application will stop monitoring them, and the changes will have to be checked in manually.\nDo you still wish to terminate the application?", "Documents Monitoring Module", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation);
                        // Yields true when there is no MainWindow, when no documents are
                        // monitored, or when the user answers Yes.
                        if (reply == System.Windows.MessageBoxResult.No)
                        {
                            return false;
                        }
                    }
                }

                return true;
            });
        }

        /// <summary>
        /// Shuts down the application.
        /// </summary>
        public ICommand ExitApplicationCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () =>
                    {
                        // This command sets no CanExecuteFunc, so it is always enabled. The token
                        // and the server session are cleared before Shutdown ends the application.
                        AuthenticationToken.reset();
                        RepositoryServer.Logout();
                        Application.Current.Shutdown();
                    }
                };
            }
        }
    }
}
