/*
 * Runs the built monitoring service as a child process under a temporary root folder and checks
 * what it does to real files, the master and company databases and the web service. The test
 * copies the build output into that root and rewrites the copy's config and xsl. It then drops
 * files and polls the file system, the service's logs and the database until each expected result
 * appears. Finally it reads the results back through the company API. The fields `_root` and
 * `_database` are shared with `Dispose`, which deactivates the watched folders and deletes the
 * root after each test.
 */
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
    /// in a native folder (api/postdata/{companyId}/ProcessXmlChunk) and of one dropped in an external application's
    /// folder after applying that application's xsl, moves each file to success, and starts archiving (StartArchiving2)
    /// at its set time, which has passed when it starts.
    /// </summary>
    [Collection("WebService")]
    public class MonitoringServiceTests : IDisposable
    {
        private readonly WebService _service;
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own random root. It
        /// holds the copied binaries, the watched folders, the service's working folder and its
        /// lock file.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "dms-monitor-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Stays null unless the end-to-end test gets as far as creating the company, so `Dispose`
        /// skips the company database when it is null.
        /// </summary>
        private string _database;

        public MonitoringServiceTests(WebService service) => _service = service;

        [Fact]
        public void SystemUserLogsInWithTheSeededDesktopClient()
        {
            // The password comes from the web service's own app settings; the test only requires
            // that a non-empty access token comes back.
            Assert.False(string.IsNullOrEmpty(Api.AccessToken(_service, Api.Form("System", _service.AppSetting("SystemUserInitialPassword")))));
        }

        [Fact]
        public void ServiceFilesDroppedNativeAndExternalApplicationFilesAndStartsArchiving()
        {
            // The database name is kept in a field so that `Dispose` can clean up even when an
            // assertion fails later.
            long company;
            (company, _database) = Api.Company(_service);
            var admin = Api.Admin(_service);
            var acmeName = Api.Unique("Acme");
            // The due value and the content from this document are checked only at the end, after
            // the service has archived it.
            var (_, due, content) = ArchivingTests.Document(_service, admin, TimeSpan.FromHours(1));

            // A native folder as the master records it (MstNativeWindowsFolder; no endpoint saves one).
            var folder = Path.Combine(_root, "watched");
            Directory.CreateDirectory(folder);
            Api.MasterScalar(_service, "INSERT INTO MstNativeWindowsFolder (Id, MstCompanyId, Name, IsActive) VALUES (@id, @company, @name, 1)",
                ("@id", (long)Math.Abs(Guid.NewGuid().GetHashCode())), ("@company", company), ("@name", folder));

            // A WinBEAT folder of the company (ComExternalApplicationWindowsFolder), its clients filed below a root folder set later.
            var winbeat = Path.Combine(_root, "winbeat");
            Directory.CreateDirectory(winbeat);
            long winbeatId;
            using (var db = Api.Open(_service, _database))
            {
                // Enables the external application with code WB, whose folder row is inserted
                // next.
                Api.Scalar(db, "UPDATE ComExternalApplication SET IsEnabled = 1 WHERE Cd = 'WB'");
                Api.Scalar(db, "INSERT INTO ComExternalApplicationWindowsFolder (WindowsFolder, IsActive, ComExternalApplicationCd) VALUES (@w, 1, 'WB')", ("@w", winbeat));
                // Reads back the generated Id by folder path. It is needed for the root folder row
                // and for the expected client handle.
                winbeatId = Convert.ToInt64(Api.Scalar(db, "SELECT Id FROM ComExternalApplicationWindowsFolder WHERE WindowsFolder = @w", ("@w", winbeat)));
            }

            var bin = Path.Combine(_root, "bin");
            var built = Path.Combine(WebService.RepoRoot, "MonitoringService/bin/Debug/net48");
            // Copies the whole build tree, keeping relative paths, so the config and xsl can be
            // rewritten without touching the build output.
            foreach (var file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
            {
                // The extra character skipped by `built.Length + 1` is the separator after the
                // build folder.
                var to = Path.Combine(bin, file.Substring(built.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
            var config = XDocument.Load(Path.Combine(built, "MonitoringService.exe.config"));
            var settings = new Dictionary<string, string>
            {
                ["WebUrl"] = _service.Client.BaseAddress.ToString(), ["ServerWorkingFolder"] = Path.Combine(_root, "work"), ["AutoArchive"] = "1", ["ArchiveOn"] = "00:00:00",
                ["Password"] = _service.AppSetting("SystemUserInitialPassword"), ["ClientId"] = Api.Desktop, ["ClientSecret"] = "<desktop-client-secret>"
            };
            // Only keys already present in the config are overwritten; a dictionary key that has
            // no matching `add` element is never added.
            foreach (var add in config.Root.Element("appSettings").Elements("add"))
                if (settings.TryGetValue((string)add.Attribute("key"), out var value)) add.SetAttributeValue("value", value);
            config.Save(Path.Combine(bin, "MonitoringService.exe.config"));
            // WinBEAT's xsl (the one shipped passes records through) made to turn the application's own export into records.
            File.WriteAllText(Path.Combine(bin, "xsl", "WinBEAT.xsl"), @"<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"">
  <xsl:template match=""/export""><VELTEVIK><xsl:for-each select=""client""><data><application><id>WB</id><database>WBDB</database></application>
    <entity><type>WB-Client</type><action>CreatedOrModified</action></entity><attribute><id>WB-ClientCode</id><value><xsl:value-of select=""@code"" /></value></attribute>
    <attribute><id>WB-ClientUniqueID</id><value><xsl:value-of select=""@id"" /></value></attribute></data></xsl:for-each></VELTEVIK></xsl:template>
</xsl:stylesheet>");

            // `--no-daemon` keeps the service in the foreground as this process; the lock file
            // lives in the per-test root so parallel runs do not share it.
            var psi = new ProcessStartInfo("mono-service", "--no-daemon -d:" + bin + " -l:" + Path.Combine(_root, "svc.lock") + " MonitoringService.exe")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(psi))
            {
                // Reading both redirected streams asynchronously keeps their pipes drained, so the
                // service cannot block on a full output buffer.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                try
                {
                    // Dropped after the start: the file it names, then the list written under another name and renamed.
                    Assert.True(WaitFor(() => Log().Contains("Process Started")), Log());
                    // The PDF is written before the list that names it, so it already exists when
                    // the list is processed.
                    File.WriteAllText(Path.Combine(folder, "letter.pdf"), "%PDF-1.4 letter");
                    File.WriteAllText(Path.Combine(folder, "drop.tmp"), "<listoffiles><file><destination><targetdb>" + _database +
                        @"</targetdb><folder>Clients\" + acmeName + "</folder></destination><name>letter.pdf</name><description>Scanned letter</description></file></listoffiles>");
                    File.Move(Path.Combine(folder, "drop.tmp"), Path.Combine(folder, "drop.xml"));

                    var success = Path.Combine(folder, "success");
                    // The processed list lands under `success` as "drop - *.xml", in any
                    // subfolder. Passing `Log()` puts the service's logs into the failure message.
                    Assert.True(WaitFor(() => Directory.Exists(success) && Directory.GetFiles(success, "drop - *.xml", SearchOption.AllDirectories).Any()), Log());
                    Assert.False(File.Exists(Path.Combine(folder, "drop.xml")));

                    // Its company's clients go below the folder the native list made.
                    using (var db = Api.Open(_service, _database))
                        Api.Scalar(db, "INSERT INTO ComExternalApplicationRootFolder (ComExternalApplicationWindowsFolderId, ComFolderId, DatabaseQualifier) SELECT @w, Id, 'WBDB' FROM ComFolder WHERE Name = @n",
                            ("@w", winbeatId), ("@n", acmeName));
                    // The xsl turns this client into a record with code acmeName + "W" and unique
                    // id 77.
                    File.WriteAllText(Path.Combine(winbeat, "clients.xml"), "<export><client code=\"" + acmeName + "W\" id=\"77\" /></export>");
                    Assert.True(WaitFor(() => Directory.Exists(Path.Combine(winbeat, "success")) && Directory.GetFiles(Path.Combine(winbeat, "success"), "clients - *.xml", SearchOption.AllDirectories).Any()), Log());
                    Assert.True(WaitFor(() => ArchivingTests.Archived(_service, due)), Log());
                }
                finally
                {
                    // `kill -TERM` sends a stop signal the service can handle, and the `finally`
                    // block stops it even when an assertion above fails.
                    Process.Start("kill", "-TERM " + process.Id).WaitForExit();
                    Assert.True(process.WaitForExit(15000), "the service did not stop");
                }
            }

            // Local helpers build company API URLs and fetch them as the admin user.
            string C(string action) => "breeze/company/" + company + "/" + action;
            JToken Get(string url) => Api.Json(Api.Get(_service, url, admin));
            var root = (long)Get(C("GetComFolderRoots")).Single()["Id"];
            // The folder named after acmeName is the one the native list's "Clients\" path created
            // under the single root.
            var acme = Get(C("GetAllChildren?id=" + root + "&consolidatedObjectState=1")).Single(f => (string)f["Name"] == acmeName);
            var documents = Get(C("GetComDocuments_By_FolderId?comFolderId=" + (long)acme["Id"] + "&comTaskId=-1&consolidatedObjectState=1"));
            Assert.Equal("letter.pdf", (string)documents.Single()["Name"]);
            // The expected handle joins the client id 77, the xsl's root element name, the folder
            // row id and the database qualifier from the xsl, separated by hyphens.
            using (var db = Api.Open(_service, _database))
                Assert.Equal("77-VELTEVIK-" + winbeatId + "-WBDB", Api.Scalar(db, "SELECT a.StringValue FROM ComFolderAttribute a JOIN ComAttribute n ON n.Id = a.ComAttributeId " +
                    "JOIN ComFolder f ON f.Id = a.ComFolderId WHERE n.Name = 'WB-ClientUniqueHandle' AND f.Name = @n", ("@n", acmeName + "W")));
            // The archived document must download with the same content it was created with.
            Assert.Equal(content, ArchivingTests.Download(_service, company, due, admin));
        }

        private string Log()
        {
            var logs = Path.Combine(_root, "work", "xmllogs");
            // `FileShare.ReadWrite` lets the logs be read while the service still has them open.
            // The method returns an empty string before the log folder exists.
            return !Directory.Exists(logs) ? "" : string.Join("\n", Directory.GetFiles(logs)
                .Select(f => new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)).ReadToEnd()));
        }

        private static bool WaitFor(Func<bool> condition, int seconds = 120)
        {
            // The condition is checked before any sleep, so a true condition returns at once.
            // Otherwise the loop polls every 200 ms and returns false once the local-clock
            // deadline passes.
            for (var until = DateTime.Now.AddSeconds(seconds); !condition(); Thread.Sleep(200))
                if (DateTime.Now > until) return false;
            return true;
        }

        /// <summary>
        /// Also runs after the login test, which creates no folders. Its update then matches no
        /// rows, and the company step is skipped because `_database` is null.
        /// </summary>
        public void Dispose()
        {
            // The shared company stays; its watched folders, gone with the temporary folder, are made inactive.
            Api.MasterScalar(_service, "UPDATE MstNativeWindowsFolder SET IsActive = 0 WHERE Name = @name", ("@name", Path.Combine(_root, "watched")));
            if (_database != null)
                using (var db = Api.Open(_service, _database))
                    Api.Scalar(db, "UPDATE ComExternalApplicationWindowsFolder SET IsActive = 0 WHERE WindowsFolder = @w", ("@w", Path.Combine(_root, "winbeat")));
            // An `IOException`, for example from a file still in use, leaves the temporary folder
            // behind instead of failing the test.
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }
    }
}
