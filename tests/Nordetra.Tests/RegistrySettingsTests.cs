/*
 * Checks that settings written by ElevatedNordetra are read back by the client's helpers. The test
 * first runs in the outer run, where Sandbox.RunInChild starts a child run of this one method with
 * a fresh HOME and registry folder, and only checks the child's result. Inside the child,
 * ElevatedNordetra is run twice, first with the hot-key defaults and then with the folder and web
 * address preferences. After that, RegistryHelper, HotKeyHelper and Branding read the values back,
 * and the folders derived from WorkingFolderLocation are checked.
 */
using System.IO;
using System.Windows.Input;
using Nordetra.Helpers;
using Nordetra.Models;
using Nordetra.Services;
using Xunit;

namespace Nordetra.Tests
{
    /// <summary>The settings ElevatedNordetra writes, as the client reads them.</summary>
    public class RegistrySettingsTests
    {
        [Fact]
        public void FirstRunHotKeyDefaultsAndPreferencesAreReadBack()
        {
            // The string must be this method's full name, since the child run executes only the
            // method it names.
            var child = Sandbox.RunInChild("Nordetra.Tests.RegistrySettingsTests.FirstRunHotKeyDefaultsAndPreferencesAreReadBack");
            if (child != null)
            {
                // Passing the child's output as the message makes its failures visible in the
                // outer run.
                Assert.True(child.Value.code == 0 && child.Value.output.Contains("Failed: 0"), child.Value.output);
                return;
            }
            var root = Sandbox.Root;
            // The arguments App.Main passes on the first run, then those of the Preferences screen.
            Assert.Equal(0, Sandbox.RunElevatedNordetra(
                "/usersettings \"QuickFindHotKey-Ctrl:True\" \"QuickFindHotKey-Alt:False\" \"QuickFindHotKey-Shift:False\" \"QuickFindHotKey-Key:100\" " +
                "\"SearchHotKey-Ctrl:True\" \"SearchHotKey-Alt:False\" \"SearchHotKey-Shift:True\" \"SearchHotKey-Key:101\""));
            Assert.Equal(0, Sandbox.RunElevatedNordetra(
                "/usersettings \"WorkingFolderLocation:" + root + "\" \"CheckOutCheckInFolderLocation:" + root + "\" \"NordetraWebUrl:http://127.0.0.1:8080\""));

            // The four quick-find values are Ctrl, Alt, Shift and Key.
            Assert.Equal(4, RegistryHelper.GetQuickFindRegistrySubKeys().Count);
            var quickFind = HotKeyHelper.GetQuickFindHotKey();
            Assert.Equal((Key)100, quickFind.Key);
            Assert.Equal(ModifierKeys.Control, quickFind.ModifierKeys);
            // Ctrl True, Alt False and Shift True give Control | Shift.
            Assert.Equal(ModifierKeys.Control | ModifierKeys.Shift, HotKeyHelper.GetSearchHotKey().ModifierKeys);

            var all = RegistryHelper.GetRegistrySubKeys();
            Assert.Equal("http://127.0.0.1:8080", all["NordetraWebUrl"]);
            Assert.Equal(root, all["CheckOutCheckInFolderLocation"]);
            // The stored address has no trailing slash, and the base URI adds one.
            Assert.Equal("http://127.0.0.1:8080/", Branding.ApiBaseUri);
            Assert.True(RegistryHelper.CheckRequiredValuesForSuccessfullLogin(false).Result);

            // The derived folders live under <WorkingFolderLocation>\MyNordetra; each temp folder is new.
            Assert.Equal(Path.Combine(root, "MyNordetra"), RegistryHelper.GetSettingValue(SettingNamesEnum.WorkingFolderLocation));
            // The sandbox is new, so the first call yields Temp\1 and the second yields Temp\2.
            var temp1 = RegistryHelper.GetSettingValue(SettingNamesEnum.TempFolderPath);
            var temp2 = RegistryHelper.GetSettingValue(SettingNamesEnum.TempFolderPath);
            Assert.Equal(Path.Combine(root, "MyNordetra", "Temp", "1"), temp1);
            Assert.Equal(Path.Combine(root, "MyNordetra", "Temp", "2"), temp2);
            // The LostAndFound folder exists on disk once its path is asked for.
            Assert.True(Directory.Exists(RegistryHelper.GetSettingValue(SettingNamesEnum.LostAndFound)));
        }
    }
}
