/*
 * Edits user, company and system preferences in a property grid bound to the view model's
 * preferences object, then saves them and checks whether login can go on. Init loads the
 * preferences and hides rows by sign-in state and user kind. The OK handler validates the password
 * settings and writes system, licence, company and per-user settings through the repositories. It
 * then stores registry entries and re-registers hot keys on the main or login window. If the
 * required registry values are then missing, every DXWindow is closed and the app returns to a
 * fresh login window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Controls;
using DevExpress.Xpf.Core;
using System.Windows.Interop;
using DevExpress.Xpf.PropertyGrid;
using DevExpress.Xpf.Editors;

using Nordetra.Services;
using Nordetra.Models;
using Nordetra.Models.Master;
using Nordetra.Repository;
using Nordetra.Views.Login;
using Nordetra.Views.Main;
using Nordetra.Helpers;
using Nordetra.ViewModels;
using DevExpress.Xpf.Core.Native; 

namespace Nordetra.Views.Admin
{
    /// <summary>
    /// Interaction logic for MaintainPreferences.xaml
    /// </summary>
    public partial class MaintainPreferences : DXWindow
    {
        /// <summary>
        /// Holds _preferences, LoggedInUser and CompanyId; the grid edits _preferences directly,
        /// and OK reads its values back.
        /// </summary>
        private readonly MaintainPreferencesModel _vm;
        public event EventHandler<MessageEventArgs> NewMessage;

        /// <summary>
        /// Editors captured by the change handlers at the end of the class. They stay null until
        /// their event fires, and until then OK leaves the matching preference as the grid set it.
        /// </summary>
        private TextBox quickFindHotKey = null;
        private TextBox searchHotKey = null;
        private CheckEdit notificationForTaskReminder = null;
        public MaintainPreferences(long? companyId)
        {
            try
            {
                InitializeComponent();

                _vm = new MaintainPreferencesModel();
                // Lets the view model close the window through its OnRequestClose event.
                _vm.OnRequestClose += (s, e) => Close();
                DataContext = _vm;

                // Init is async void and returns at its first await, so CompanyId below is
                // assigned while loading may still be running.
                Init();
                _vm.CompanyId = companyId;
                Loaded += Form_Loaded;

            }
            catch (Exception e)
            {
                // A failure during setup is shown, but the window object is still created.
                string msg = ExceptionHelper.GetCustomMessage(e);
                MessageBox.Show(msg, "Error");
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The caption close button is made invisible and unclickable, so the dialog is left
            // through OK or Cancel rather than that button.
            Button closeButton = (Button)this.FindElementByName(ButtonParts.PART_CloseButton.ToString());
            closeButton.IsHitTestVisible = false;
            closeButton.Opacity = 0;
        }

        public async void Init()
        {
            try
            {
                // Company preferences loaded in Init   
				await _vm.Init();
                // With no signed-in user, the licence, signature, password, date format, reminder
                // and audit-log rows are hidden.
                if (AuthenticationToken.Username == null)
				{
					LicenseKey.Visibility = ComputerSignature.Visibility = LicensesAssigned.Visibility = LicensesAvailable.Visibility = PasswordLifeInDays.Visibility = PasswordLength.Visibility = DateFormat.Visibility = NotificationForTaskReminder.Visibility = ShowAuditLogToUsers.Visibility = System.Windows.Visibility.Collapsed;
				}
				else
				{

					MstUser loggedInUser = await RepositoryServer.GetMstUser_ByUserName(AuthenticationToken.Username);
					_vm.LoggedInUser = loggedInUser;
					// Kinds other than User and SystemAdministrator lose the licence, signature,
					// password, date format and audit-log rows but keep the reminder row.
					if (_vm.LoggedInUser.UserKind != UserKindsEnum.User && _vm.LoggedInUser.UserKind != UserKindsEnum.SystemAdministrator)
					{
						LicenseKey.Visibility = PasswordLifeInDays.Visibility = PasswordLength.Visibility = ComputerSignature.Visibility = LicensesAssigned.Visibility = LicensesAvailable.Visibility = DateFormat.Visibility = ShowAuditLogToUsers.Visibility = System.Windows.Visibility.Collapsed;
					}
					else
					{
						// Convert.ToString turns null into an empty string, so an unset policy
						// keeps the password rows visible; only a set value other than "1" hides
						// them.
						if (!string.IsNullOrEmpty(Convert.ToString(_vm._preferences.ShowPasswordPolicy)) && _vm._preferences.ShowPasswordPolicy.ToString() != "1")
						{
							PasswordLifeInDays.Visibility = System.Windows.Visibility.Collapsed;
							PasswordLength.Visibility = System.Windows.Visibility.Collapsed;
						}
					}
				}
				// The grid is bound after the preferences have loaded and the rows have been
				// hidden.
				pGrid.SelectedObject = _vm._preferences;
            }
            catch (Exception e)
            {
                string msg = ExceptionHelper.GetCustomMessage(e);
                MessageBox.Show(msg, "Error");
            }
        }
        

        private void ElementWindowDialog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                // The clicked button sits inside a ButtonEdit cell of the grid; the chosen folder
                // path is written to that editor only when the dialog ends with OK.
                var buttonEditor = LayoutHelper.FindLayoutOrVisualParentObject<ButtonEdit>(sender as DependencyObject, true);
                if (buttonEditor == null) return;
                var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
					buttonEditor.EditValue = folderBrowserDialog.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        #region Events

        private async void ElementOkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (quickFindHotKey != null)
                {
                    // The editor's Tag holds the chosen HotKey; a Tag of any other type becomes
                    // null.
                    _vm._preferences.QuickFindHotKeyActual = quickFindHotKey.Tag as HotKey;
                }
                if (searchHotKey != null)
                {
                    _vm._preferences.SearchHotKeyActual = searchHotKey.Tag as HotKey;
                }
                if(notificationForTaskReminder != null)
                {
                    // An indeterminate (null) checkbox counts as unchecked.
                    if (notificationForTaskReminder.IsChecked == true)
                    {
                        _vm._preferences.NotificationForTaskReminder = true;
                    }
                    else
                    {
                        _vm._preferences.NotificationForTaskReminder = false;
                    }
                }
                // Validation and system-wide settings apply only to User and SystemAdministrator
                // accounts; a failed check returns and leaves the window open with nothing saved
                // yet.
                if (_vm.LoggedInUser != null && (_vm.LoggedInUser.UserKind == UserKindsEnum.User || _vm.LoggedInUser.UserKind == UserKindsEnum.SystemAdministrator))
                {
                    // A length of 5 is rejected; 6 is accepted.
                    if (_vm._preferences.PasswordLength < 6)
                    {
                        MessageBox.Show("Minimum length should be 6 characters.", "Invalid Password Length",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // Zero is accepted and means the password never expires; -1 is rejected.
                    if (_vm._preferences.PasswordLifeInDays < 0)
                    {
                        MessageBox.Show("PasswordLife cannot be negative. Use 0 for 'Password Never Expires'.", "Invalid Password Length",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    //Style vals global to org
                    var auditlog = RepositoryLocal.GetMstSystemSetting_ById( (int)MstSystemSettingsEnum.ShowAuditLogToUsers);
                    auditlog.VariableValue = _vm._preferences.ShowAuditLogToUsers.ToString();

                    // This is the inverse of the ShowPasswordPolicy test in Init, so the password
                    // settings are written only in the case where Init left their fields visible.
                    if (string.IsNullOrEmpty(Convert.ToString(_vm._preferences.ShowPasswordPolicy)) || 
                        _vm._preferences.ShowPasswordPolicy.ToString() == "1")
                    {
                        var pwLength = RepositoryLocal.GetMstSystemSetting_ById(
                            (int)MstSystemSettingsEnum.PasswordLength);
                        pwLength.VariableValue = _vm._preferences.PasswordLength.ToString();
                        var pwLifeInDays = RepositoryLocal.GetMstSystemSetting_ById(
                            (int) MstSystemSettingsEnum.PasswordLifeInDays);
                        pwLifeInDays.VariableValue = _vm._preferences.PasswordLifeInDays.ToString();

                    }
                    // Saves the audit-log setting and any password settings before the licence key
                    // is handled.
                    var saveResult = await RepositoryContext.SaveChanges();

                    if (AuthenticationToken.Username != null)
                    {
                        //Update the license key
                        if (_vm._preferences.LicenseKey != null && _vm._preferences.LicenseKey != "")
                        {
                            // Only a non-empty key is written, and it gets its own SaveChanges so
                            // that result can be checked on its own.
                            var licenseKey = RepositoryLocal.GetMstSystemSetting_ById(((int)MstSystemSettingsEnum.LicenseKey));
                            licenseKey.VariableValue = _vm._preferences.LicenseKey;
                            var saveResult2 = await RepositoryContext.SaveChanges();
                            // No saved entity is treated as a rejected key; returning here skips
                            // the company settings, registry entries and hot keys below.
                            if (saveResult2.Entities.Count() == 0)
                            {
                                MessageBox.Show("Invalid LicenseKey ", "License Manager", MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                                return;
                            }
                            var unusedLicenseCount = await RepositoryServer.GetUnusedLicenseCount();
                            // A negative count is the shortfall: -3 shows "3 additional licenses
                            // needed", and the method stops before the remaining saves.
                            if (unusedLicenseCount < 0)
                            {
                                MessageBox.Show(
                                    string.Format("{0} additional licenses needed, please contact NordeTra!",
                                        -unusedLicenseCount), "License Manager", MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                                return;
                            }

                            
                        }

                    }
                }

                // Company settings are written only when the window was opened for a company.
                if (_vm.CompanyId != null)
                {   
                    var df = RepositoryLocal.GetComSystemSetting_ById( (long) _vm.CompanyId, (int) ComSystemSettingsEnum.DateFormat);
                    df.VariableValue = _vm._preferences.DateFormat;

                    var qMstUserLoggedIn = RepositoryLocal.GetComUser_ByUserName((long) _vm.CompanyId, AuthenticationToken.Username);
                    // The reminder setting is looked up on the server by the user's Sid and
                    // created under the enum's name when absent; its value is stored as "1" or
                    // "0".
                    var taskReminder = await RepositoryServer.GetComUserSetting_ById((long)_vm.CompanyId, qMstUserLoggedIn.Sid);
                    if (taskReminder is null)
                    {
                        taskReminder = RepositoryCreator.NewComUserSetting((long) _vm.CompanyId, qMstUserLoggedIn.Sid);
                        taskReminder.Name = ComUserSettingsEnum.NotificationForTaskReminder.ToString();
                    }
                    taskReminder.VariableValue = _vm._preferences.NotificationForTaskReminder ? "1" : "0";
                    var saveResult = await RepositoryContext.SaveChanges((long)_vm.CompanyId);
                }
                // Registry entries are saved for every account kind, after the database writes.
                _vm.SaveEntryToRegistry();
                // Hot keys are registered again on whichever window type is the main window, so
                // new key choices take effect at once.
                if (System.Windows.Application.Current.MainWindow is MainWindow ||
                    System.Windows.Application.Current.MainWindow is LoginWindow)
                {
                    if (System.Windows.Application.Current.MainWindow is MainWindow)
                    {
                        MainWindow frm = System.Windows.Application.Current.MainWindow as MainWindow;
                        frm.RegisterQuickFindHotKey();
                        frm.RegisterSearchHotKey();
                    }
                    else
                    {
                        LoginWindow frm = System.Windows.Application.Current.MainWindow as LoginWindow; 
                        frm.RegisterQuickFindHotKey();
                        frm.RegisterSearchHotKey();
                    }
                }
                // If the values required for login are present, the dialog closes: through
                // DialogResult when shown modally, otherwise with Close.
                var result = await RegistryHelper.CheckRequiredValuesForSuccessfullLogin(true);
                if (result)
                {
                    if (ComponentDispatcher.IsThreadModal)
                    {
                        DialogResult = true;
                    }
                    else
                    {
                        Close();
                    }
                }
                else
                {
                    // Check where is window and close
                    foreach (Window window in System.Windows.Application.Current.Windows)
                    {
                        // Otherwise every DXWindow, this one included, is closed. The session is
                        // then reset and logged out, and a new entity manager provider and login
                        // window replace the old ones.
                        DXWindow frm = (window as DXWindow);
                        if (frm != null)
                            frm.Close();
                    }
                    AuthenticationToken.reset();
                    RepositoryServer.Logout();
                    var mwin = System.Windows.Application.Current.MainWindow as Nordetra.Views.Main.MainWindow;
                    if (mwin != null)
                    {
                        mwin.releaseResources();
                    }
                    App.EntityManagerProvider = new EntityManagerProvider();
                    System.Windows.Application.Current.MainWindow = new LoginWindow();
                    System.Windows.Application.Current.MainWindow.Show();
                }
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private void ElementCancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult ends a modal ShowDialog with false; a window shown
                // modelessly is closed directly.
                if (ComponentDispatcher.IsThreadModal)
                {
                    DialogResult = false;
                }
                else
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        #endregion

        private void QuickFindHotKeyEditor_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the last hot-key editor that changed so OK can read its Tag; the search editor
            // below works the same way.
            quickFindHotKey = (sender as TextBox);
        }

        private void SearchHotKeyEditor_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            searchHotKey = (sender as TextBox);
        }

        private void ShowTaskReminder_Checked(object sender, RoutedEventArgs e)
        {
            // Raised only on Checked, so the editor is captured once the box has been ticked;
            // after that OK reads its state, ticked or not.
            notificationForTaskReminder = (sender as CheckEdit);
        }
    }
}
