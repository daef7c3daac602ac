/*
 * Runs DradeVia.exe through Sandbox and checks three things. First, /help prints usage. Second,
 * /register calls the regasm.exe copied under a temporary windir and writes Outlook add-in values
 * to the machine hive. Third, /unregister calls regasm again and removes those values. The regasm
 * arguments are read back from a regasm.log in the 32-bit Framework folder.
 */
using System.IO;
using Xunit;

namespace ConsoleTools.Tests
{
    public class DradeViaTests
    {
        [Fact]
        public void HelpPrintsUsage()
        {
            using (var box = new Sandbox())
            {
                var (code, output) = box.Run("DradeVia.exe", "/help");
                Assert.Equal(0, code);
                Assert.Contains("DradeVia /register", output);
            }
        }

        [Fact]
        public void RegisterRunsRegasmAndWritesTheAddInKeysThatUnregisterDeletes()
        {
            using (var box = new Sandbox())
            {
                // %windir% holds the regasm stand-in where Windows keeps the Framework's regasm.
                var windir = Path.Combine(box.Root, "win");
                // Both Framework and Framework64 get a copy so either folder has one, but the log
                // is only read from Framework.
                foreach (var fw in new[] { "Framework", "Framework64" })
                {
                    var dir = Path.Combine(windir, "Microsoft.NET", fw, "v4.0.30319");
                    Directory.CreateDirectory(dir);
                    File.Copy(Sandbox.Bin("regasm.exe"), Path.Combine(dir, "regasm.exe"));
                }
                var dll = Path.Combine(box.Root, "ZallaRix.dll");
                File.WriteAllText(dll, "add-in");

                var (code, output) = box.Run("DradeVia.exe", "/register \"" + dll + "\"", windir);
                // Output is the assertion message, so a nonzero exit shows what the program
                // printed.
                Assert.True(code == 0, output);
                var log = File.ReadAllText(Path.Combine(windir, "Microsoft.NET", "Framework", "v4.0.30319", "regasm.log"));
                Assert.Contains("/tlb:ZallaRix.tlb /codebase " + dll, log);
                // The key name is the DLL's file name plus .connect, lower-cased as Sandbox.Value
                // looks it up, under the wow6432node branch.
                var key = @"software\wow6432node\microsoft\office\outlook\addins\zallarix.connect";
                Assert.Equal("ZallaRix", box.Value(true, key, "FriendlyName"));
                Assert.Equal("3", box.Value(true, key, "LoadBehavior"));

                (code, output) = box.Run("DradeVia.exe", "/unregister \"" + dll + "\"", windir);
                Assert.True(code == 0, output);
                Assert.Contains("/unregister /silent " + dll, File.ReadAllText(Path.Combine(windir, "Microsoft.NET", "Framework", "v4.0.30319", "regasm.log")));
                // Null means values.xml or the FriendlyName entry is gone.
                Assert.Null(box.Value(true, key, "FriendlyName"));
            }
        }
    }
}
