using System.Diagnostics;
using System.Reflection;
using Nordetra.Helpers;
using Nordetra.Models;

namespace Nordetra.Services
{
    /// <summary>
    /// The web service root (the NordetraWebUrl setting, always ending in "/") and the version of
    /// this program.
    /// </summary>
    public static class Branding
    {
        public static string ApiBaseUri
        {
            get
            {
                var url = RegistryHelper.GetSettingValue(SettingNamesEnum.NordetraWebUrl) ?? "";
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        public static string ApplicationVersion =>
            FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
    }
}
