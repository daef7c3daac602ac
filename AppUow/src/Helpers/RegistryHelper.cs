using Microsoft.Win32;

namespace AppUow.Helpers
{
    /// <summary>
    /// Reads the server's machine settings (ServerWorkingFolder and the like) from
    /// HKEY_LOCAL_MACHINE\SOFTWARE\nordetra, where the installer writes them; a 64-bit process also
    /// looks in the Wow6432Node view that a 32-bit installer writes to.
    /// </summary>
    public static class RegistryHelper
    {
        private const string RegistryLocation = @"SOFTWARE\nordetra";

        /// <summary>
        /// The value as text, or null when no such setting is there.
        /// </summary>
        public static string GetSettingValue(string name)
        {
            var locations = System.Environment.Is64BitProcess
                ? new[] { RegistryLocation, @"SOFTWARE\Wow6432Node\nordetra" }
                : new[] { RegistryLocation };
            foreach (var location in locations)
            {
                using (var key = Registry.LocalMachine.OpenSubKey(location, false))
                {
                    var value = key?.GetValue(name);
                    if (value != null && value.ToString() != "")
                        return value.ToString();
                }
            }
            return null;
        }
    }
}
