using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace ZallaRix.Tests
{
    /// <summary>
    /// A machine of its own for each test: HOME (HKCU) and MONO_REGISTRY_PATH (HKLM, HKCR) in a temp folder, the
    /// add-in registered by DradeVia, the working folder set by ElevatedNordetra, and ProgramLocation (as the
    /// installer writes it) pointing at a folder whose application/nordetra.exe records the command it is given.
    /// </summary>
    public sealed class Outlook : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "dms-" + Guid.NewGuid().ToString("N"));
        public string DataIn => Path.Combine(Root, "work", "MyNordetra", "DataIn");
        string Commands => Path.Combine(Root, "commands.log");

        public Outlook()
        {
            var windir = Path.Combine(Root, "win");
            foreach (var fw in new[] { "Framework", "Framework64" })
            {
                var dir = Path.Combine(windir, "Microsoft.NET", fw, "v4.0.30319");
                Directory.CreateDirectory(dir);
                File.Copy(Bin("regasm.exe"), Path.Combine(dir, "regasm.exe"));
            }
            Run("DradeVia.exe", "/register \"" + Bin("ZallaRix.dll") + "\"", windir);
            Run("ElevatedNordetra.exe", "/usersettings \"WorkingFolderLocation:" + Path.Combine(Root, "work") + "\"");

            var program = Path.Combine(Root, "program");
            Directory.CreateDirectory(Path.Combine(program, "application"));
            var recorder = Path.Combine(program, "application", "nordetra.exe");
            File.WriteAllText(recorder, "#!/bin/sh\nfor a in \"$@\"; do printf '[%s]' \"$a\"; done >> '" + Commands + "'; echo >> '" + Commands + "'\n");
            Process.Start("chmod", "+x \"" + recorder + "\"").WaitForExit();
            // A 64-bit process reads the installer's values from the 32-bit view, as the add-in does.
            SetValue(true, IntPtr.Size == 8 ? @"software\wow6432node\nordetra" : @"software\nordetra", "ProgramLocation", program);
        }

        static string Bin(string file) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);

        public (int code, string output) Run(string exe, string args, string windir = null)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Bin(exe) + "\" " + args)
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["HOME"] = Root;
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "hklm");
            psi.EnvironmentVariables.Remove("DISPLAY");
            if (windir != null) psi.EnvironmentVariables["windir"] = windir;
            using (var p = Process.Start(psi))
            {
                var output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        /// <summary>Runs the example that plays Outlook with the given arguments.</summary>
        public string Host(string args)
        {
            var (code, output) = Run("OutlookHost.exe", args);
            Assert(code == 0, output);
            return output;
        }

        static void Assert(bool ok, string output) { if (!ok) throw new Exception(output); }

        /// <summary>A mail file: subject, attachments (made here with the given content), body.</summary>
        public string Mail(string subject, params string[] attachments)
        {
            var dir = Path.Combine(Root, "mails", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var text = "Subject: " + subject + "\n";
            foreach (var name in attachments)
            {
                File.WriteAllText(Path.Combine(dir, name), "content of " + name);
                text += "Attachment: " + Path.Combine(dir, name) + "\n";
            }
            var file = Path.Combine(dir, "mail.txt");
            File.WriteAllText(file, text + "\nBody of " + subject + "\n");
            return "\"" + file + "\"";
        }

        /// <summary>The commands the client program got, one per start; waits for the expected count since the add-in
        /// does not wait for the program.</summary>
        public string[] CommandsGot(int count)
        {
            for (int i = 0; i < 100 && (!File.Exists(Commands) || File.ReadAllLines(Commands).Length < count); i++)
                Thread.Sleep(100);
            Thread.Sleep(200);
            return File.Exists(Commands) ? File.ReadAllLines(Commands) : new string[0];
        }

        /// <summary>Writes a value where Mono's registry emulation keeps it.</summary>
        public void SetValue(bool machine, string key, string name, string value)
        {
            var file = Path.Combine(Folder(machine, key), "values.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var doc = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("values"));
            doc.Root.Elements("value").Where(v => (string)v.Attribute("name") == name).Remove();
            doc.Root.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", "string"), value));
            doc.Save(file);
        }

        public string Value(bool machine, string key, string name)
        {
            var file = Path.Combine(Folder(machine, key), "values.xml");
            if (!File.Exists(file)) return null;
            return (string)XDocument.Load(file).Root.Elements("value").FirstOrDefault(v => (string)v.Attribute("name") == name);
        }

        string Folder(bool machine, string key) =>
            Path.Combine(machine ? Path.Combine(Root, "hklm", "LocalMachine") : Path.Combine(Root, ".mono", "registry", "CurrentUser"),
                key.ToLowerInvariant().Replace('\\', '/'));

        public void Dispose() { try { Directory.Delete(Root, true); } catch (IOException) { } }
    }
}
