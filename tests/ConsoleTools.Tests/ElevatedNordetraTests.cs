/*
 * Passes name:value pairs to ElevatedNordetra /usersettings and checks where each lands in the
 * emulated registry. NordetraWebUrl goes only to the machine hive. The other known names go to the
 * user hive, and an unrecognised name writes nothing.
 */
using Xunit;

namespace ConsoleTools.Tests
{
    public class ElevatedNordetraTests
    {
        [Fact]
        public void UserSettingsAreStoredUnderTheirHiveAndUnknownNamesIgnored()
        {
            using (var box = new Sandbox())
            {
                var (code, _) = box.Run("ElevatedNordetra.exe",
                    "/usersettings \"NordetraWebUrl:http://127.0.0.1:8080/\" \"WorkingFolderLocation:C:\\Work\" " +
                    "QuickFindHotKey-Ctrl:True QuickFindHotKey-Alt:true SearchHotKey-Key:70 Unknown:x");
                Assert.Equal(0, code);
                Assert.Equal("http://127.0.0.1:8080/", box.Value(true, @"software\nordetra", "NordetraWebUrl"));
                Assert.Null(box.Value(false, @"software\nordetra", "NordetraWebUrl"));
                Assert.Equal("C:\\Work", box.Value(false, @"software\nordetra", "WorkingFolderLocation"));
                // Hotkey parts go to a subkey named by the text before the dash, and the full name
                // is kept as the value name.
                Assert.Equal("1", box.Value(false, @"software\nordetra\QuickFindHotKey", "QuickFindHotKey-Ctrl"));
                Assert.Equal("0", box.Value(false, @"software\nordetra\QuickFindHotKey", "QuickFindHotKey-Alt"));
                Assert.Equal("70", box.Value(false, @"software\nordetra\SearchHotKey", "SearchHotKey-Key"));
                Assert.Null(box.Value(false, @"software\nordetra", "Unknown"));
            }
        }
    }
}
