using System;
using System.Diagnostics;
using System.IO;

namespace Nordetra.Tests
{
    /// <summary>
    /// Mono keeps HKEY_CURRENT_USER under the HOME the process started with, so a test that reads
    /// the registry runs again in a child test run whose HOME (HKEY_CURRENT_USER) and
    /// MONO_REGISTRY_PATH (HKEY_LOCAL_MACHINE) are a fresh folder; ElevatedNordetra writes there too.
    /// </summary>
    public static class Sandbox
    {
        private const string ChildVariable = "NORDETRA_TESTS_SANDBOX";

        /// <summary>The sandbox folder inside the child run; null in the outer run.</summary>
        public static string Root => Environment.GetEnvironmentVariable(ChildVariable);

        public static string Bin(string file) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);

        /// <summary>
        /// In the outer run: runs only the named test in a child run inside a new sandbox and
        /// returns its output and exit code; in the child run: returns null, and the test goes on.
        /// </summary>
        public static (int code, string output)? RunInChild(string testName)
        {
            if (Root != null)
                return null;
            var root = Path.Combine(Path.GetTempPath(), "dms-client-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            try
            {
                var runner = Environment.GetCommandLineArgs()[0];
                var psi = new ProcessStartInfo("mono", "\"" + runner + "\" \"" + Bin("Nordetra.Tests.dll") + "\" -method \"" + testName + "\" -parallel none")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                psi.EnvironmentVariables["HOME"] = root;
                psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "hklm");
                psi.EnvironmentVariables[ChildVariable] = root;
                using (var p = Process.Start(psi))
                {
                    var output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    return (p.ExitCode, output);
                }
            }
            finally
            {
                try { Directory.Delete(root, true); } catch (IOException) { }
            }
        }

        /// <summary>Runs ElevatedNordetra with the arguments, as the client does, in the sandbox.</summary>
        public static int RunElevatedNordetra(string args)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Bin("ElevatedNordetra.exe") + "\" " + args)
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
