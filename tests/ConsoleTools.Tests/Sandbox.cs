/*
 * Each test gets a temporary folder that the program under Mono uses as its registry. Run starts a
 * built exe with that folder as its environment and returns exit code and output. Value reads what
 * was stored from the values.xml files, and Dispose removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace ConsoleTools.Tests
{
    /// <summary>Runs a built program under Mono with its own HOME (HKCU) and MONO_REGISTRY_PATH (HKLM).</summary>
    public sealed class Sandbox : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps sandboxes from separate tests apart.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "dms-" + Guid.NewGuid().ToString("N"));

        public Sandbox() { Directory.CreateDirectory(Root); }

        public static string Bin(string file) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);

        public (int code, string output) Run(string exe, string args, string windir = null)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Bin(exe) + "\" " + args)
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["HOME"] = Root;
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "hklm");
            // MONO_IOMAP=all makes Mono tolerate case and backslash differences in paths the
            // program builds.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (windir != null) psi.EnvironmentVariables["windir"] = windir;
            using (var p = Process.Start(psi))
            {
                // The result is all of stdout followed by all of stderr, not interleaved.
                var output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        /// <summary>A value as Mono's registry emulation stored it, or null.</summary>
        public string Value(bool machine, string key, string name)
        {
            var folder = machine ? Path.Combine(Root, "hklm", "LocalMachine") : Path.Combine(Root, ".mono", "registry", "CurrentUser");
            // For example, key software\nordetra in the user hive becomes
            // Root/.mono/registry/CurrentUser/software/nordetra/values.xml.
            var file = Path.Combine(folder, key.ToLowerInvariant().Replace('\\', '/'), "values.xml");
            if (!File.Exists(file)) return null;
            foreach (var v in XDocument.Load(file).Root.Elements("value"))
                if ((string)v.Attribute("name") == name) return v.Value;
            return null;
        }

        /// <summary>
        /// A folder that can't be deleted is left behind rather than failing the test.
        /// </summary>
        public void Dispose() { try { Directory.Delete(Root, true); } catch (IOException) { } }
    }
}
