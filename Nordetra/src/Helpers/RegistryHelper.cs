/*
 * Resolves the client's settings from the Windows registry, along with folders derived from them.
 * GetSettingValue is the single entry point: it maps each setting name to a machine value, a user
 * value or a path built from another setting, recursing where one depends on another
 * (TempFolderPath on ActualTempFolderPath on WorkingFolderLocation). Several folder settings
 * create their directory as a side effect, and some create a new numbered subfolder on every call.
 * The hot-key and Preferences readers return raw value dictionaries, and a separate check
 * validates the web address before login.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Win32;
using Nordetra.Models;

namespace Nordetra.Helpers
{
    /// <summary>
    /// Reads the settings under SOFTWARE\nordetra: the installer's values in HKEY_LOCAL_MACHINE
    /// (ProgramLocation, DefaultWorkingFolderLocation, DefaultPushOutgoingEmailToNordetra), the web
    /// address that ElevatedNordetra writes there, and the per-user values that ElevatedNordetra
    /// writes in HKEY_CURRENT_USER (folders and the two hot-key subkeys). The working folders the
    /// client uses (temp, data in/out, lost and found) are derived from WorkingFolderLocation.
    /// </summary>
    public static class RegistryHelper
    {
        private const string RegistryLocation = @"SOFTWARE\nordetra";

        /// <summary>
        /// A 64-bit process reads the machine values from the Wow6432Node view, where a 32-bit
        /// installer writes them; a key written without redirection is read as well.
        /// </summary>
        private static object GetMachineValue(string name)
        {
            // IntPtr.Size is 8 only in a 64-bit process, so there the redirected view is tried
            // first and the plain key second; a 32-bit process is redirected by Windows itself and
            // needs only the plain path.
            var locations = IntPtr.Size == 8
                ? new[] { @"SOFTWARE\Wow6432Node\nordetra", RegistryLocation }
                : new[] { RegistryLocation };
            foreach (var location in locations)
            {
                using (var key = Registry.LocalMachine.OpenSubKey(location, false))
                {
                    var value = key?.GetValue(name);
                    // An empty string counts as absent, so a blank value in the first location
                    // does not hide a real one in the second.
                    if (value != null && value.ToString() != "")
                        return value;
                }
            }
            return null;
        }

        private static object GetUserValue(string subKey, string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(subKey, false))
            {
                var value = key?.GetValue(name);
                return value != null && value.ToString() != "" ? value : null;
            }
        }

        private static Dictionary<string, object> GetUserValues(string subKey)
        {
            var result = new Dictionary<string, object>();
            using (var key = Registry.CurrentUser.OpenSubKey(subKey, false))
            {
                // A missing subkey yields an empty dictionary, never null, so callers can look up
                // names without a null check.
                if (key == null)
                    return result;
                // Values keep the type the registry returns, such as int for DWORD and string for
                // REG_SZ, which is why readers convert them with Convert.ToInt32.
                foreach (var name in key.GetValueNames())
                    result[name] = key.GetValue(name);
            }
            return result;
        }

        /// <summary>
        /// Every call reads the registry afresh and nothing is cached, so values written by
        /// ElevatedNordetra show up on the next call; a name with no case returns null.
        /// </summary>
        public static string GetSettingValue(SettingNamesEnum settingName)
        {
            switch (settingName)
            {
                case SettingNamesEnum.NordetraWebUrl:
                    return Convert.ToString(GetMachineValue("NordetraWebUrl"));
                case SettingNamesEnum.ProgramLocation:
                    var programLocation = GetMachineValue("ProgramLocation");
                    // Throws when the value is missing or names a folder that does not exist on
                    // disk.
                    if (programLocation == null)
                        throw new Exception("Unable to find ProgramLocation");
                    if (!Directory.Exists(programLocation.ToString()))
                        throw new Exception("ProgramLocation does not exist");
                    return programLocation.ToString();
                case SettingNamesEnum.DefaultWorkingFolderLocation:
                    return Convert.ToString(GetMachineValue("DefaultWorkingFolderLocation"))
                        ?? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                case SettingNamesEnum.DefaultPushOutgoingEmailToNordetra:
                    // Only the exact text "True" enables it; any other stored text, including
                    // "true", gives "False".
                    return Convert.ToString(GetMachineValue("DefaultPushOutgoingEmailToNordetra")) == "True" ? "True" : "False";
                case SettingNamesEnum.PushOutgoingEmailToNordetra:
                    var push = Convert.ToString(GetUserValue(RegistryLocation, "PushOutgoingEmailToNordetra"));
                    // A user value counts only when it is exactly "True" or "False"; anything
                    // else, including an unset value, falls back to the machine default.
                    return push == "True" || push == "False" ? push : GetSettingValue(SettingNamesEnum.DefaultPushOutgoingEmailToNordetra);
                case SettingNamesEnum.WorkingFolderLocation:
                    var working = Convert.ToString(GetUserValue(RegistryLocation, "WorkingFolderLocation"))
                        ?? GetSettingValue(SettingNamesEnum.DefaultWorkingFolderLocation);
                    // The three placeholders are matched exactly and case-sensitively and replaced
                    // by the matching special folder; any other text is used as a literal path.
                    if (working == "%MyDocuments%")
                        working = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    else if (working == "%ApplicationData%")
                        working = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    else if (working == "%LocalApplicationData%")
                        working = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    // The client always works in a MyNordetra folder beneath the chosen location,
                    // so "%MyDocuments%" becomes the Documents folder joined with MyNordetra.
                    return Path.Combine(working, "MyNordetra");
                case SettingNamesEnum.CheckOutCheckInFolderLocation:
                    return Convert.ToString(GetUserValue(RegistryLocation, "CheckOutCheckInFolderLocation"));
                case SettingNamesEnum.MyDocument:
                    return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                case SettingNamesEnum.ActualTempFolderPath:
                    // Returns the temp root without creating it; TempFolderPath creates the root
                    // together with a new numbered subfolder on each call.
                    return Path.Combine(GetSettingValue(SettingNamesEnum.WorkingFolderLocation), "Temp");
                case SettingNamesEnum.TempFolderPath:
                    // A fresh folder per call: callers delete it when they are done with it.
                    return CreateSubFolder(GetSettingValue(SettingNamesEnum.ActualTempFolderPath));
                case SettingNamesEnum.ActualDataInPath:
                    // ActualDataInPath is the DataIn root itself, while DataIn returns a fresh
                    // numbered subfolder of it on each call.
                    return GetWorkingSubFolder("DataIn");
                case SettingNamesEnum.DataIn:
                    return CreateSubFolder(GetWorkingSubFolder("DataIn"));
                case SettingNamesEnum.DataOut:
                    return GetWorkingSubFolder("DataOut");
                case SettingNamesEnum.LostAndFound:
                    return GetWorkingSubFolder("LostAndFound");
                default:
                    return null;
            }
        }

        private static string GetWorkingSubFolder(string name)
        {
            var folder = Path.Combine(GetSettingValue(SettingNamesEnum.WorkingFolderLocation), name);
            // CreateDirectory does nothing when the folder already exists, so these settings can
            // be read repeatedly, though each read still touches the disk.
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Creates and returns the next numbered subfolder of the folder ("1", "2", ...), so files
        /// of the same name never overwrite one another.
        /// </summary>
        public static string CreateSubFolder(string folder)
        {
            Directory.CreateDirectory(folder);
            long last = 0;
            foreach (var dir in new DirectoryInfo(folder).GetDirectories())
            {
                long n;
                // Only names that parse as whole numbers count. With subfolders "1", "3" and "old"
                // the highest is 3, so "4" is created next; "007" counts as 7.
                if (long.TryParse(dir.Name, out n) && n > last)
                    last = n;
            }
            var subFolder = Path.Combine(folder, (last + 1).ToString());
            Directory.CreateDirectory(subFolder);
            return subFolder;
        }

        /// <summary>The values ElevatedNordetra writes under the QuickFindHotKey subkey.</summary>
        public static Dictionary<string, object> GetQuickFindRegistrySubKeys()
        {
            return GetUserValues(RegistryLocation + @"\QuickFindHotKey");
        }

        public static Dictionary<string, object> GetSearchRegistrySubKeys()
        {
            return GetUserValues(RegistryLocation + @"\SearchHotKey");
        }

        /// <summary>
        /// Every value the Preferences screen shows: both hot-key subkeys, the per-user folders and
        /// the web address.
        /// </summary>
        public static Dictionary<string, object> GetRegistrySubKeys()
        {
            // The Search values are copied over the QuickFind ones, so a value name present in
            // both subkeys keeps the Search value.
            var result = GetQuickFindRegistrySubKeys();
            foreach (var pair in GetSearchRegistrySubKeys())
                result[pair.Key] = pair.Value;
            foreach (var name in new[] { "WorkingFolderLocation", "CheckOutCheckInFolderLocation" })
            {
                var value = GetUserValue(RegistryLocation, name);
                // Unset or empty folder values are left out, so the dictionary holds only names
                // that have a value.
                if (value != null)
                    result[name] = value;
            }
            var webUrl = GetMachineValue("NordetraWebUrl");
            if (webUrl != null)
                result["NordetraWebUrl"] = webUrl;
            return result;
        }

        /// <summary>
        /// True when the web address is an absolute http(s) address; with checkServer the address
        /// must also answer.
        /// </summary>
        public static async Task<bool> CheckRequiredValuesForSuccessfullLogin(bool checkServer)
        {
            Uri uri;
            var webUrl = GetSettingValue(SettingNamesEnum.NordetraWebUrl);
            if (string.IsNullOrWhiteSpace(webUrl) || !Uri.TryCreate(webUrl, UriKind.Absolute, out uri)
                || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                return false;
            if (!checkServer)
                return true;
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
                {
                    // Any HTTP response, even an error status, counts as an answer; only an
                    // exception, such as a failed connection or the 30-second timeout, gives
                    // false.
                    await client.GetAsync(uri).ConfigureAwait(false);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
