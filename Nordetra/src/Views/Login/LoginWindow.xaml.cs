/*
 * Hosts the login view and, until login succeeds, listens for the quick-find and search global
 * hotkeys. A hotkey press requests a copy, then a one-shot 100 ms timer reads the clipboard and
 * pushes a two-item argument array ("/f" or "/s" plus the text) onto App.Queue before bringing the
 * window forward. On successful login the hotkeys are unregistered, the main window opens and this
 * window really closes; any other close only hides it.
 */
using System;
using System.ComponentModel;
using System.Windows;

using Nordetra.Helpers;
using DevExpress.Xpf.Core;
using Nordetra.Services;
using NHotkey;
using NHotkey.Wpf;
using System.Windows.Threading;
using Nordetra.Views.Admin;
using Nordetra.Views.Main;
using System.Collections.Generic;

namespace Nordetra.Views.Login
{
    public partial class LoginWindow
    {
        private readonly LoginView loginView;

        public void RegisterQuickFindHotKey()
        {
            var quickFindHotKey = HotKeyHelper.GetQuickFindHotKey();
            // A missing setting only shows a prompt and leaves the hotkey unregistered.
            // AddOrReplace under the name "QuickFind" replaces an earlier registration with that
            // name, and LoginSuccessfull removes it by the same name.
            if(quickFindHotKey == null)
            {
                MessageBox.Show("Define the QuickFindHotKey by going in Preferences");
            }
            else
            {
                HotkeyManager.Current.AddOrReplace("QuickFind", quickFindHotKey.Key, quickFindHotKey.ModifierKeys, OnQuickFind);
            }
           
        }

        /// <summary>
        /// Both timers fire once per press, because each tick handler stops its own timer first, so
        /// the clipboard is read on a later dispatcher tick than the copy request.
        /// </summary>
        private DispatcherTimer _getQuickFindDataTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        private DispatcherTimer _getSearchDataTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };

        public LoginWindow()
        {
            // Hotkeys are registered before InitializeComponent. If the quick-find registration
            // throws, the search registration is skipped, and the preferences dialog is shown
            // modally before the window content is built.
            try
            {
                RegisterQuickFindHotKey();
                RegisterSearchHotKey();
            }
            catch (HotkeyAlreadyRegisteredException e)
            {
                
               string err = $"ErrorMessage= {e.Message}, ";
                MessageBox.Show(err);
                MaintainPreferences maintainPreferences = new MaintainPreferences(null);
                maintainPreferences.ShowDialog();
            }
            InitializeComponent();
            _getQuickFindDataTimer.Tick += GetQuickFindDataTimerOnTick;
            _getSearchDataTimer.Tick += GetSearchDataTimerOnTick;
            loginView = new LoginView();
            LayoutRoot.Children.Add(loginView);
        }

        public void RegisterSearchHotKey()
        {
            var searchHotKey = HotKeyHelper.GetSearchHotKey();
            if (searchHotKey == null)
            {
                MessageBox.Show("Define the SearchHotKey by going in Preferences");
            }
            else
            {
                HotkeyManager.Current.AddOrReplace("Search", searchHotKey.Key, searchHotKey.ModifierKeys, OnSearch);
            }

        }

        private void OnQuickFind(object sender, HotkeyEventArgs e)
        {
            
            try
            {
                // The clipboard is not read here; the tick handler reads it after the timer
                // interval.
                CommandHelper.SendCtrlC();
                _getQuickFindDataTimer.Start();
                e.Handled = true;


            }
            catch (Exception exception)
            {
                var err = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(err, "Error");
            }
            e.Handled = true;
        }

        private void OnSearch(object sender, HotkeyEventArgs e)
        {
            try
            {
                CommandHelper.SendCtrlC();
                _getSearchDataTimer.Start();
                e.Handled = true;
            }
            catch (Exception exception)
            {
                var err = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(err, "Error");
            }
            e.Handled = true;
        }

        private void GetQuickFindDataTimerOnTick(object sender, EventArgs eventArgs)
        {
            try
            {
                // Stopping first keeps the timer from repeating even when the clipboard read
                // throws. A null text queues nothing and leaves the window as it is.
                _getQuickFindDataTimer.Stop();
                var s = CommandHelper.GetClipboardText();
                if (s == null) return;
                var list = new List<string>();
                // "/f" is the same marker that App.SignalExternalCommandLineArgs substitutes for
                // quick-find arguments, so entries from both paths share one format in App.Queue.
                list.Add("/f");
                list.Add(s);
                App.Queue.Enqueue(list.ToArray());
                this.Visibility = Visibility.Visible;
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }
                Activate();
                BringIntoView();
            }
            catch (Exception exception)
            {
                var err = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(err, "Error");
            }
        }
        private void GetSearchDataTimerOnTick(object sender, EventArgs eventArgs)
        {
            try
            {
                _getSearchDataTimer.Stop();
                var s = CommandHelper.GetClipboardText();
                if (s == null) return;
                var list = new List<string>();
                // Same flow as the quick-find tick, with "/s" marking a search request.
                list.Add("/s");
                list.Add(s);
                App.Queue.Enqueue(list.ToArray());
                this.Visibility = Visibility.Visible;
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }
                Activate();
                BringIntoView();
            }
            catch (Exception exception)
            {
                var err = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(err, "Error");
            }
        }

        public void LoginSuccessfull(long? companyId)
        {
            try
            {
                LayoutRoot.Children.Remove(loginView);

                HotkeyManager.Current.Remove("QuickFind");
                HotkeyManager.Current.Remove("Search");

                // App.ShowMainWindow closes the previous main window. If that is this window,
                // XClose is still true at that moment, so the closing handler only hides it, and
                // the Close after clearing XClose closes it for real.
                App.ShowMainWindow(companyId);
                XClose = false;
                Close();
            }
            catch (Exception exception)
            {
                var err = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(err, "Error");
            }
        }

        /// <summary>
        /// While true, closing is cancelled and the window is hidden, which keeps it and its
        /// hotkeys alive; LoginSuccessfull sets it to false.
        /// </summary>
        public bool XClose= true;

        private void LoginWindow_OnClosing(object sender, CancelEventArgs e)
        {
            if(XClose == true)
            {
                e.Cancel = true;
                this.Hide();
            }
        }
    }
}
