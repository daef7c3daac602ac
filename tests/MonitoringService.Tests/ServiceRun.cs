/*
 * Builds a throwaway install of MonitoringService under Root: exe, libraries and xsl files in bin.
 * The config's appSettings are rewritten toward the given URL and Root/work. Start runs it with
 * mono-service and Stop sends SIGTERM. Log and WaitFor let tests observe its output and wait for
 * results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace MonitoringService.Tests
{
    /// <summary>
    /// A copy of the built service in a temporary folder, its settings pointed at the fake web service,
    /// started with mono-service as the README says and stopped with SIGTERM.
    /// </summary>
    public sealed class ServiceRun : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "dms-svc-" + Guid.NewGuid().ToString("N"));
        public string Bin => Path.Combine(Root, "bin");
        public string Work => Path.Combine(Root, "work");
        public string LockFile => Path.Combine(Root, "svc.lock");
        public Process Process;

        /// <summary>
        /// settings may be null, and its entries override the WebUrl and ServerWorkingFolder
        /// defaults.
        /// </summary>
        public ServiceRun(string webUrl, Dictionary<string, string> settings = null)
        {
            var from = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(Bin, "xsl"));
            foreach (var file in new[] { "MonitoringService.exe", "log4net.dll", "Newtonsoft.Json.dll", "System.Net.Http.Formatting.dll" })
                File.Copy(Path.Combine(from, file), Path.Combine(Bin, file));
            foreach (var xsl in Directory.GetFiles(Path.Combine(from, "xsl")))
                File.Copy(xsl, Path.Combine(Bin, "xsl", Path.GetFileName(xsl)));
            var config = XDocument.Load(Path.Combine(from, "MonitoringService.exe.config"));
            var values = new Dictionary<string, string> { ["WebUrl"] = webUrl, ["ServerWorkingFolder"] = Work };
            foreach (var setting in settings ?? new Dictionary<string, string>()) values[setting.Key] = setting.Value;
            // Only keys already in the shipped config change, so a settings key without a matching
            // add element has no effect.
            foreach (var add in config.Root.Element("appSettings").Elements("add"))
                if (values.TryGetValue((string)add.Attribute("key"), out var value)) add.SetAttributeValue("value", value);
            config.Save(Path.Combine(Bin, "MonitoringService.exe.config"));
        }

        /// <summary>
        /// Single throws if the key is absent or appears twice.
        /// </summary>
        public string Setting(string key) =>
            (string)XDocument.Load(Path.Combine(Bin, "MonitoringService.exe.config")).Root.Element("appSettings").Elements("add").Single(a => (string)a.Attribute("key") == key).Attribute("value");

        /// <summary>
        /// Folders made here lie under Root, so Dispose deletes them too.
        /// </summary>
        public string Folder(string name)
        {
            var path = Path.Combine(Root, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public void Start()
        {
            // --no-daemon keeps the service in the started process, so Process.Id is what Stop
            // signals; -d makes Bin its directory.
            var psi = new ProcessStartInfo("mono-service", "--no-daemon -d:" + Bin + " -l:" + LockFile + " MonitoringService.exe")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            Process = Process.Start(psi);
            // Reading with no handler keeps the pipes drained so the service never blocks writing
            // to them.
            Process.BeginOutputReadLine();
            Process.BeginErrorReadLine();
        }

        /// <summary>Sends SIGTERM, as `kill $(cat lockfile)` does, and waits for the process to end.</summary>
        public bool Stop()
        {
            Process.Start("kill", "-TERM " + Process.Id).WaitForExit();
            // False if the service has not ended within 15 seconds.
            return Process.WaitForExit(15000);
        }

        /// <summary>
        /// FileShare.ReadWrite allows reading logs the service still holds open; without an xmllogs
        /// folder the result is empty.
        /// </summary>
        public string Log => string.Join("\n", Directory.Exists(Path.Combine(Work, "xmllogs"))
            ? Directory.GetFiles(Path.Combine(Work, "xmllogs")).Select(f => new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)).ReadToEnd()) : new string[0]);

        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            // Polls every 200 ms: the default 20 seconds allows about 100 checks before returning
            // false.
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > until) return false;
                Thread.Sleep(200);
            }
            return true;
        }

        public void Dispose()
        {
            // SIGTERM first for an orderly stop; Kill only if that wait ran out.
            if (Process != null && !Process.HasExited) { Stop(); if (!Process.HasExited) Process.Kill(); }
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
