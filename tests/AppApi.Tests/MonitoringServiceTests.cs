using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppApi.Tests
{
    /// <summary>
    /// The monitoring service (007) started with mono-service against the real web service: it logs in as the System
    /// user, reads the watched folders (breeze/master/0/GetWindowsFolderList), posts the records of an XML file dropped
    /// in a native folder (api/postdata/{companyId}/ProcessXmlChunk) and moves the file to success.
    /// </summary>
    [Collection("WebService")]
    public class MonitoringServiceTests : IDisposable
    {
        private readonly WebService _service;
        private readonly string _root = Path.Combine(Path.GetTempPath(), "dms-monitor-" + Guid.NewGuid().ToString("N"));
        private string _database;

        public MonitoringServiceTests(WebService service) => _service = service;

        [Fact]
        public void SystemUserLogsInWithTheSeededDesktopClient()
        {
            Assert.False(string.IsNullOrEmpty(Api.AccessToken(_service, Api.Form("System", _service.AppSetting("SystemUserInitialPassword")))));
        }

        [Fact]
        public void ServiceFilesADroppedNativeFolderFileInItsCompanyAndMovesItToSuccess()
        {
            long company;
            (company, _database) = Api.Company(_service);
            var admin = Api.Admin(_service);
            var acmeName = Api.Unique("Acme");

            // A native folder as the master records it (MstNativeWindowsFolder; no endpoint saves one).
            var folder = Path.Combine(_root, "watched");
            Directory.CreateDirectory(folder);
            Api.MasterScalar(_service, "INSERT INTO MstNativeWindowsFolder (Id, MstCompanyId, Name, IsActive) VALUES (@id, @company, @name, 1)",
                ("@id", (long)Math.Abs(Guid.NewGuid().GetHashCode())), ("@company", company), ("@name", folder));

            var bin = Path.Combine(_root, "bin");
            var built = Path.Combine(WebService.RepoRoot, "007_MonitoringService/bin/Debug/net48");
            foreach (var file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
            {
                var to = Path.Combine(bin, file.Substring(built.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
            var config = XDocument.Load(Path.Combine(built, "MonitoringService.exe.config"));
            var settings = new Dictionary<string, string>
            {
                ["WebUrl"] = _service.Client.BaseAddress.ToString(), ["ServerWorkingFolder"] = Path.Combine(_root, "work"), ["AutoArchive"] = "0",
                ["Password"] = _service.AppSetting("SystemUserInitialPassword"), ["ClientId"] = Api.Desktop, ["ClientSecret"] = "<desktop-client-secret>"
            };
            foreach (var add in config.Root.Element("appSettings").Elements("add"))
                if (settings.TryGetValue((string)add.Attribute("key"), out var value)) add.SetAttributeValue("value", value);
            config.Save(Path.Combine(bin, "MonitoringService.exe.config"));

            var psi = new ProcessStartInfo("mono-service", "--no-daemon -d:" + bin + " -l:" + Path.Combine(_root, "svc.lock") + " MonitoringService.exe")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(psi))
            {
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                try
                {
                    // Dropped after the start: the file it names, then the list written under another name and renamed.
                    Assert.True(WaitFor(() => Log().Contains("Process Started")), Log());
                    File.WriteAllText(Path.Combine(folder, "letter.pdf"), "%PDF-1.4 letter");
                    File.WriteAllText(Path.Combine(folder, "drop.tmp"), "<listoffiles><file><destination><targetdb>" + _database +
                        @"</targetdb><folder>Clients\" + acmeName + "</folder></destination><name>letter.pdf</name><description>Scanned letter</description></file></listoffiles>");
                    File.Move(Path.Combine(folder, "drop.tmp"), Path.Combine(folder, "drop.xml"));

                    var success = Path.Combine(folder, "success");
                    Assert.True(WaitFor(() => Directory.Exists(success) && Directory.GetFiles(success, "drop - *.xml", SearchOption.AllDirectories).Any()), Log());
                    Assert.False(File.Exists(Path.Combine(folder, "drop.xml")));
                }
                finally
                {
                    Process.Start("kill", "-TERM " + process.Id).WaitForExit();
                    Assert.True(process.WaitForExit(15000), "the service did not stop");
                }
            }

            string C(string action) => "breeze/company/" + company + "/" + action;
            JToken Get(string url) => Api.Json(Api.Get(_service, url, admin));
            var root = (long)Get(C("GetComFolderRoots")).Single()["Id"];
            var acme = Get(C("GetAllChildren?id=" + root + "&consolidatedObjectState=1")).Single(f => (string)f["Name"] == acmeName);
            var documents = Get(C("GetComDocuments_By_FolderId?comFolderId=" + (long)acme["Id"] + "&comTaskId=-1&consolidatedObjectState=1"));
            Assert.Equal("letter.pdf", (string)documents.Single()["Name"]);
        }

        private string Log()
        {
            var logs = Path.Combine(_root, "work", "xmllogs");
            return !Directory.Exists(logs) ? "" : string.Join("\n", Directory.GetFiles(logs)
                .Select(f => new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)).ReadToEnd()));
        }

        private static bool WaitFor(Func<bool> condition, int seconds = 120)
        {
            for (var until = DateTime.Now.AddSeconds(seconds); !condition(); Thread.Sleep(200))
                if (DateTime.Now > until) return false;
            return true;
        }

        public void Dispose()
        {
            // The shared company stays; its watched folder, gone with the temporary folder, is made inactive.
            Api.MasterScalar(_service, "UPDATE MstNativeWindowsFolder SET IsActive = 0 WHERE Name = @name", ("@name", Path.Combine(_root, "watched")));
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }
    }
}
