/*
 * Loads the signed-in user's preferences into one Preferences object and writes the hotkey, folder
 * and web-URL parts back by running an external helper program. Init reads hotkeys, folder paths
 * and the web URL from the dictionary returned by RegistryHelper.GetRegistrySubKeys. When a user
 * name is set, it also fills in licence counts, computer signature, date format, the task-reminder
 * flag and password and audit settings from the local and server repositories. SaveEntryToRegistry
 * turns the local values into quoted "name:value" arguments for ElevatedNordetra.exe and runs the
 * program twice; the second run uses the runas verb. Both HotKey objects are created in the
 * constructor, because Init and SaveEntryToRegistry use them without null checks.
 */
using MsgReader.Outlook;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Data;
using System.Windows.Input;
using System.Windows;
using DevExpress.Xpf.Core;
using Microsoft.Win32;
using System.Net.Mail;
using System.Diagnostics;
using System.Windows.Interop;
using Nordetra.Models;
using Nordetra.Services;
using Nordetra.Helpers;
using Nordetra.Models.Master;
using System.Windows.Media.Animation;
using Nordetra.Repository;
using System.ComponentModel;
using Nordetra.Models.Company;
using Nordetra.ViewModels;

namespace Nordetra.Views.Admin
{
    /// <summary>
    /// View model for the preferences window. Only LoggedInUser, PrimaryModeOfOperation, the
    /// wait-indicator properties and Title raise PropertyChanged; changes to _preferences and
    /// CompanyId raise no notification.
    /// </summary>
    public class MaintainPreferencesModel : INotifyPropertyChanged
    {
        private MstUser _loggedInUser;
        private bool _isWaitIndicatorVisible;
        /// <summary>
        /// Holds every value the window edits. Writing to it does not notify bindings.
        /// </summary>
        public Preferences _preferences;
        public event EventHandler OnRequestClose;
        private string _waitIndicatorText;
        private string _primaryModeOfOperation;
        /// <summary>
        /// Must be set before Init is called. Init loads the company date format and reminder flag
        /// only when the value is above zero; a null value compares false and skips that step.
        /// </summary>
        private long? _companyId;
        public long? CompanyId { get => _companyId; set => _companyId = value; }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public MstUser LoggedInUser
        {
            get { return _loggedInUser; }
            set
            {
                _loggedInUser = value;
                RaisePropertyChanged("LoggedInUser");
            }
        }
        public string PrimaryModeOfOperation
        {
            get { return _primaryModeOfOperation; }
            set
            {
                _primaryModeOfOperation = value;
                RaisePropertyChanged("PrimaryModeOfOperation");
            }
        }

        public bool IsWaitIndicatorVisible
        {
            get { return _isWaitIndicatorVisible; }
            set { _isWaitIndicatorVisible = value; RaisePropertyChanged("IsWaitIndicatorVisible"); }
        }
        public string WaitIndicatorText
        {
            get { return _waitIndicatorText; }
            set { _waitIndicatorText = value; RaisePropertyChanged("WaitIndicatorText"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get => "Preferences"; }

        public MaintainPreferencesModel()
        {
            _preferences = new Preferences();
            _preferences.QuickFindHotKeyActual = new HotKey();
            _preferences.SearchHotKeyActual = new HotKey();
        }

        /// <summary>
        /// Always returns true. If the dictionary is empty, only LoggedInUser and Title are
        /// refreshed. Repository and server lookups run only when AuthenticationToken.Username is
        /// not null.
        /// </summary>
        public async Task<bool> Init()
        {
            LoggedInUser = RepositoryLocal.GetMstUser_ByUserName(AuthenticationToken.Username);
            Dictionary<string, object> registryKey = RegistryHelper.GetRegistrySubKeys();
            if (registryKey.Count > 0)
            {
                // A missing entry gives null from FirstOrDefault, and Convert.ToBoolean(null) is
                // false, so an absent modifier counts as not pressed.
                _preferences.QuickFindHotKeyActual.Ctrl = Convert.ToBoolean(registryKey.Where(q => q.Key == "QuickFindHotKey-Ctrl").
                Select(p => p.Value).FirstOrDefault());
                _preferences.QuickFindHotKeyActual.Alt = Convert.ToBoolean(registryKey.Where(q => q.Key == "QuickFindHotKey-Alt").
                    Select(p => p.Value).FirstOrDefault());
                _preferences.QuickFindHotKeyActual.Shift = Convert.ToBoolean(registryKey.Where(q => q.Key == "QuickFindHotKey-Shift").
                    Select(p => p.Value).FirstOrDefault());
                // Key is reset to None first, so a missing "-Key" entry leaves no key. The stored
                // value is unboxed straight to Key, which works only for a boxed int or Key;
                // SaveEntryToRegistry writes the key as its integer value.
                _preferences.QuickFindHotKeyActual.Key = System.Windows.Input.Key.None;
                object rValue = registryKey.Where(q => q.Key == "QuickFindHotKey-Key").
                    Select(p => p.Value).FirstOrDefault();
                if (rValue != null)
                {
                    _preferences.QuickFindHotKeyActual.Key = (System.Windows.Input.Key)rValue;
                }
                // The string form comes from HotKey.ToString only after all four parts are set, so
                // it matches the combination just loaded.
                _preferences.QuickFindHotKey = _preferences.QuickFindHotKeyActual.ToString();

                _preferences.SearchHotKeyActual.Ctrl = Convert.ToBoolean(registryKey.Where(q => q.Key == "SearchHotKey-Ctrl").
                Select(p => p.Value).FirstOrDefault());
                _preferences.SearchHotKeyActual.Alt = Convert.ToBoolean(registryKey.Where(q => q.Key == "SearchHotKey-Alt").
                    Select(p => p.Value).FirstOrDefault());
                _preferences.SearchHotKeyActual.Shift = Convert.ToBoolean(registryKey.Where(q => q.Key == "SearchHotKey-Shift").
                    Select(p => p.Value).FirstOrDefault());
                _preferences.SearchHotKeyActual.Key = System.Windows.Input.Key.None;
                object rValue2 = registryKey.Where(q => q.Key == "SearchHotKey-Key").
                    Select(p => p.Value).FirstOrDefault();
                if (rValue2 != null)
                {
                    _preferences.SearchHotKeyActual.Key = (System.Windows.Input.Key)rValue2;
                }
                _preferences.SearchHotKey = _preferences.SearchHotKeyActual.ToString();

                // Convert.ToString of a missing (null) entry gives an empty string, so these three
                // properties are never null after this block.
                _preferences.NordetraWebUrl = Convert.ToString(registryKey.Where(q => q.Key == "NordetraWebUrl").
                Select(p => p.Value).FirstOrDefault());
                _preferences.WorkingFolderLocation = Convert.ToString(registryKey.Where(q => q.Key == "WorkingFolderLocation").
                    Select(p => p.Value).FirstOrDefault());
                _preferences.CheckOutCheckInFolderLocation = Convert.ToString(registryKey.Where(q => q.Key == "CheckOutCheckInFolderLocation").
                    Select(p => p.Value).FirstOrDefault());
                if (AuthenticationToken.Username != null)
                {
                    _preferences.ComputerSignature = await RepositoryServer.GetComputerSignature();
                    _preferences.LicensesAssigned = await RepositoryServer.GetEligibleNumberOfUsers();
                    _preferences.NotificationForTaskReminder = true;
                    // Available licences are assigned minus utilised. For example, "10" and "4"
                    // give "6". A non-numeric string makes Convert.ToInt32 throw, and a null
                    // assigned count gives 0.
                    string utilizedLicenses = await RepositoryServer.GetAvailableLicesesForUsers();
                    int availableLicenses = 0;
                    if (_preferences.LicensesAssigned != null)
                    {
                        availableLicenses = Convert.ToInt32(_preferences.LicensesAssigned) - Convert.ToInt32(utilizedLicenses);
                    }
                    else
                    {
                        availableLicenses = 0;
                    }
                    _preferences.LicensesAvailable = Convert.ToString(availableLicenses);

                    // The licence key is cleared for every user who is neither a company
                    // administrator nor a system administrator.
                    if (LoggedInUser.UserKind != UserKindsEnum.CompanyAdministrator && LoggedInUser.UserKind != UserKindsEnum.SystemAdministrator)
                    {
                        _preferences.LicenseKey = null;
                    }

                    // This default stays in place when no company is selected.
                    _preferences.DateFormat = "yyyyMMdd";
                    if (CompanyId > 0)
                    {
                        _preferences.DateFormat = await RepositoryServer.GetDateFormat(CompanyId.Value);

                        ComUser qMstUserLoggedIn = RepositoryLocal.GetComUser_ByUserName(CompanyId.Value, AuthenticationToken.Username);

                        // The reminder flag stays true unless a user setting exists whose value is
                        // something other than "1".
                        ComUserSetting qComUserSetting = await RepositoryServer.GetComUserSetting_ById(CompanyId.Value, qMstUserLoggedIn.Sid);
                        if (qComUserSetting != null)
                        {
                            _preferences.NotificationForTaskReminder = (qComUserSetting.VariableValue == "1" ? true : false);
                        }
                    }

                    // Each system setting is parsed with Convert.ToInt32. A missing setting leaves
                    // the int at its default of 0.
                    MstSystemSetting qMstSystemSettingShowPasswordPolicy = RepositoryLocal.GetMstSystemSetting_ById((long)MstSystemSettingsEnum.ShowPasswordPolicy);
                    if (qMstSystemSettingShowPasswordPolicy != null)
                    {
                        _preferences.ShowPasswordPolicy = Convert.ToInt32(qMstSystemSettingShowPasswordPolicy.VariableValue);
                    }

                    MstSystemSetting qMstSystemSettingpasswordLifeInDays = RepositoryLocal.GetMstSystemSetting_ById((long)MstSystemSettingsEnum.PasswordLifeInDays);
                    if (qMstSystemSettingpasswordLifeInDays != null)
                    {
                        _preferences.PasswordLifeInDays = Convert.ToInt32(qMstSystemSettingpasswordLifeInDays.VariableValue);
                    }

                    MstSystemSetting qMstSystemSettingpasswordLength = RepositoryLocal.GetMstSystemSetting_ById((long)MstSystemSettingsEnum.PasswordLength);
                    if (qMstSystemSettingpasswordLength != null)
                    {
                        _preferences.PasswordLength = Convert.ToInt32(qMstSystemSettingpasswordLength.VariableValue);
                    }

                    MstSystemSetting qMstSystemSettingPolicyShowAuditLogToUsers = RepositoryLocal.GetMstSystemSetting_ById((long)MstSystemSettingsEnum.ShowAuditLogToUsers);
                    if (qMstSystemSettingPolicyShowAuditLogToUsers != null)
                    {
                        // Both "1" and "true" in any letter case count as enabled; any other value
                        // counts as disabled.
                        _preferences.ShowAuditLogToUsers = qMstSystemSettingPolicyShowAuditLogToUsers.VariableValue == "1" || 
                            string.Equals(qMstSystemSettingPolicyShowAuditLogToUsers.VariableValue, bool.TrueString, StringComparison.OrdinalIgnoreCase) ;
                    }
                }
            }
            // Title never changes, but raising it after the awaits lets bindings refresh once
            // loading ends.
            RaisePropertyChanged("Title");
            return true;
        }

        public void CancelChanges()
        {
        }

        /// <summary>
        /// Blocks the calling thread until each helper run exits. The first run saves the hotkeys
        /// and folders, and the second saves the web URL with elevation. Any failure, such as the
        /// helper not starting, reaches the caller.
        /// </summary>
        public bool SaveEntryToRegistry()
        {
            try
            {
                Process proc = null;
                ProcessStartInfo procStartInfo = new ProcessStartInfo();
                // The helper is expected in the "application" subfolder of the folder stored as
                // ProgramLocation.
                string folderLocation = RegistryHelper.GetSettingValue(SettingNamesEnum.ProgramLocation);
                procStartInfo.FileName = Path.Combine(folderLocation, "application", "ElevatedNordetra.exe");

                // Each value is passed as a quoted "name:value" argument. Booleans become "True"
                // or "False", and keys become their integer enum value, which is the form Init
                // reads back.
                procStartInfo.Arguments = $"/usersettings \"QuickFindHotKey-Ctrl:{Convert.ToString(_preferences.QuickFindHotKeyActual.Ctrl)}\" ";
                procStartInfo.Arguments += $"\"QuickFindHotKey-Alt:{Convert.ToString(_preferences.QuickFindHotKeyActual.Alt)}\" ";
                procStartInfo.Arguments += $"\"QuickFindHotKey-Shift:{Convert.ToString(_preferences.QuickFindHotKeyActual.Shift)}\" ";
                procStartInfo.Arguments += $"\"QuickFindHotKey-Key:{(int)_preferences.QuickFindHotKeyActual.Key}\" ";
                procStartInfo.Arguments += $"\"SearchHotKey-Ctrl:{Convert.ToString(_preferences.SearchHotKeyActual.Ctrl)}\" ";
                procStartInfo.Arguments += $"\"SearchHotKey-Alt:{Convert.ToString(_preferences.SearchHotKeyActual.Alt)}\" ";
                procStartInfo.Arguments += $"\"SearchHotKey-Shift:{Convert.ToString(_preferences.SearchHotKeyActual.Shift)}\" ";
                procStartInfo.Arguments += $"\"SearchHotKey-Key:{(int)_preferences.SearchHotKeyActual.Key}\" ";
                // A path such as C:\Work\ would put a backslash right before the closing quote,
                // and Windows argument parsing would read that as an escaped quote. Adding a
                // second backslash turns the pair into one literal backslash, so the quote still
                // ends the argument.
                if (_preferences.CheckOutCheckInFolderLocation != null
                                    && _preferences.CheckOutCheckInFolderLocation.EndsWith("\\"))
                {
                    procStartInfo.Arguments += $"\"CheckOutCheckInFolderLocation:{Convert.ToString(_preferences.CheckOutCheckInFolderLocation)}\\\" ";
                }
                else
                {
                    procStartInfo.Arguments += $"\"CheckOutCheckInFolderLocation:{Convert.ToString(_preferences.CheckOutCheckInFolderLocation)}\" ";
                }
                if (_preferences.WorkingFolderLocation != null
                                    && _preferences.WorkingFolderLocation.EndsWith("\\"))
                {
                    procStartInfo.Arguments += $"\"WorkingFolderLocation:{Convert.ToString(_preferences.WorkingFolderLocation)}\\\" ";
                }
                else
                {
                    procStartInfo.Arguments += $"\"WorkingFolderLocation:{Convert.ToString(_preferences.WorkingFolderLocation)}\" ";
                }
                procStartInfo.WindowStyle = ProcessWindowStyle.Normal;
                procStartInfo.UseShellExecute = true;
                proc = Process.Start(procStartInfo);
                // Waiting here makes the second run start only after the first has finished
                // writing.
                proc.WaitForExit();
                procStartInfo = new ProcessStartInfo();
                procStartInfo.FileName = Path.Combine(folderLocation, "application", "ElevatedNordetra.exe");
                // Quotes inside the URL are escaped as \" so the URL stays inside its own quoted
                // argument.
                string webUrl = Convert.ToString(_preferences.NordetraWebUrl)?.Replace("\"", "\\\"");
                procStartInfo.Arguments = $"/usersettings \"NordetraWebUrl:{webUrl}\" ";
                // The runas verb asks Windows for elevation. It needs UseShellExecute set to true
                // and applies only to this second run.
                procStartInfo.Verb = "runas";
                procStartInfo.WindowStyle = ProcessWindowStyle.Normal;
                procStartInfo.UseShellExecute = true;
                proc = Process.Start(procStartInfo);
                proc.WaitForExit();
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
    /// <summary>
    /// Plain data holder for the preferences window. Hotkeys are stored twice: as display strings
    /// and as HotKey objects.
    /// </summary>
    public class Preferences
    {
        public string WorkingFolderLocation { get; set; }
        public string CheckOutCheckInFolderLocation { get; set; }
        public string NordetraWebUrl { get; set; }
        public string QuickFindHotKey { get; set; }
        public string SearchHotKey { get; set; }
        /// <summary>
        /// Saving reads these HotKey objects, not the string properties. Init rebuilds the strings
        /// from them.
        /// </summary>
        public HotKey QuickFindHotKeyActual;
        public HotKey SearchHotKeyActual;
        public string ComputerSignature { get; set; }
        public string LicenseKey { get; set; }
        public int ShowPasswordPolicy { get; set; }
        public int PasswordLifeInDays { get; set; }
        public int PasswordLength { get; set; }
        public string LicensesAssigned { get; set; }
        public string LicensesAvailable { get; set; }
        public string DateFormat { get; set; }
        public bool NotificationForTaskReminder { get; set; }
        public bool ShowAuditLogToUsers { get; set; }
    }
}
