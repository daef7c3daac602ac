/*
 * Drives the monitoring service's jobs end to end against FakeWebService, which records every
 * request and answers tokens, folder lists and chunk posts. Each test pairs the fake with a
 * ServiceRun pointed at its Url, sets web.Folders to the watched folders, writes XML files and
 * then polls with ServiceRun.WaitFor for the expected requests or filed copies. The first test
 * runs the service's code inside an AppDomain through InServiceDomain so it can force a token
 * refresh. The others start the service as its own process. Folders are set before the service
 * starts because it reads the list when it starts its work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MonitoringService.Tests
{
    /// <summary>The service's jobs, each from its start under mono-service, against the fake web service.</summary>
    public class JobTests
    {
        /// <summary>
        /// {0} becomes the BA-ClientNo value and {1} holds extra records; nested uses strip the
        /// VELTEVIK root so that the second record is a sibling data element. The fake picks its
        /// reply from words in this value: "Rejected", "Missing", "Lsa" or "Same".
        /// </summary>
        const string Records = "<VELTEVIK><data><application><id>BA</id><database>DB1</database></application><entity><type>BA-Client</type><action>CreatedOrModified</action></entity><attribute><id>BA-ClientNo</id><value>{0}</value></attribute></data>{1}</VELTEVIK>";

        /// <summary>
        /// The id comes back in each post as ComExternalApplicationWindowsFolderId, and CompanyId 1
        /// is the 1 in the post path checked later.
        /// </summary>
        static object Folder(long id, string cd, string name, string path) =>
            new { ComExternalApplicationCd = cd, ComExternalApplicationName = name, ComMoniterdFolderId = id, CompanyId = 1, CompanyName = "Test", WindowsFolder = path };

        [Fact]
        public void StartLogsInWithItsSettingsAndRefreshesTheTokenADayLater()
        {
            using (var web = new FakeWebService())
            using (var run = new ServiceRun(web.Url))
            {
                var folder = run.Folder("bais");
                web.Folders = new[] { Folder(5, "BA", "BAIS", folder) };
                var service = InServiceDomain.Create(run, out var domain);
                service.Start();

                // This is checked without waiting, so the test relies on OnStart having logged in
                // and fetched the folder list before the reflective call returns.
                var token = web.Requests.First();
                Assert.Equal("POST", token.Method);
                Assert.Equal("/Token", token.Path);
                var form = HttpUtility.ParseQueryString(token.Body);
                Assert.Equal("password", form["grant_type"]);
                Assert.Equal("System", form["username"]);
                Assert.Equal(run.Setting("Password"), form["password"]);
                Assert.Equal(run.Setting("ClientId"), form["client_id"]);
                Assert.Equal(run.Setting("ClientSecret"), form["client_secret"]);
                Assert.Equal("True", form["forcelogin"]);
                Assert.Equal("MonitoringService", form["client_application"]);
                // Tokens are numbered per FakeWebService instance, so the first login always gets
                // token-1.
                Assert.Equal("Bearer token-1", web.Requests.Single(r => r.Path == "/breeze/master/0/GetWindowsFolderList").Authorization);

                // The token is backdated by a day and a minute, and RefreshToken runs on a
                // background thread; the second login it makes yields token-2.
                service.RefreshAfterADay();
                Assert.True(ServiceRun.WaitFor(() => web.Requests.Count(r => r.Path == "/Token") == 2));
                // The file is written only after the refresh, so its post must carry the new
                // token.
                File.WriteAllText(Path.Combine(folder, "after.xml"), string.Format(Records, "103", ""));
                Assert.True(ServiceRun.WaitFor(() => web.Requests.Any(r => r.Path.EndsWith("/ProcessXmlChunk"))));
                Assert.Equal("Bearer token-2", web.Requests.Single(r => r.Path.EndsWith("/ProcessXmlChunk")).Authorization);
                service.Stop();
                // The service is stopped first so that its threads are not still running when the
                // domain is unloaded.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void PostsTheChunksOfEachFileAndFilesItUnderSuccessOrErrors()
        {
            using (var web = new FakeWebService())
            using (var run = new ServiceRun(web.Url))
            {
                var bais = run.Folder("bais");
                var native = run.Folder("native");
                web.Folders = new[] { Folder(5, "BA", "BAIS", bais), Folder(6, "NA", "Native", native) };
                // Written before start, this file holds two records, 101 and then 102, so the
                // start-up scan must post both from a single file.
                File.WriteAllText(Path.Combine(bais, "before.xml"), string.Format(Records, "101", string.Format(Records, "102", "").Replace("<VELTEVIK>", "").Replace("</VELTEVIK>", "")));
                run.Start();

                var month = DateTime.UtcNow.ToString("yyyyMM");
                // Filed copies go under a yyyyMM folder taken from the UTC date and are named
                // after the source with " - " and a suffix.
                Assert.True(ServiceRun.WaitFor(() => Directory.Exists(Path.Combine(bais, "success", month)) && Directory.GetFiles(Path.Combine(bais, "success", month), "before - *.xml").Length == 1), run.Log);

                // Files that arrive later: one renamed into place, one written straight in.
                File.WriteAllText(Path.Combine(native, "later.tmp"), "<listoffiles><file><destination><targetdb>c1</targetdb></destination></file></listoffiles>");
                // The rename from .tmp covers a file that appears by rename rather than by a
                // direct write.
                File.Move(Path.Combine(native, "later.tmp"), Path.Combine(native, "later.xml"));
                // "Rejected" makes the fake answer with an error, so this file has to end up under
                // errors.
                File.WriteAllText(Path.Combine(bais, "rejected.xml"), string.Format(Records, "Rejected", ""));
                Assert.True(ServiceRun.WaitFor(() => Directory.Exists(Path.Combine(native, "success", month)) && Directory.GetFiles(Path.Combine(native, "success", month), "later - *.xml").Length == 1), run.Log);
                Assert.True(ServiceRun.WaitFor(() => Directory.Exists(Path.Combine(bais, "errors", month)) && Directory.GetFiles(Path.Combine(bais, "errors", month), "rejected - *.xml").Length == 1), run.Log);
                // Every processed file has left the watched folders, whichever way it was filed.
                Assert.Empty(Directory.GetFiles(bais, "*.xml").Concat(Directory.GetFiles(native, "*.xml")));

                var posts = web.Requests.Where(r => r.Path.EndsWith("/ProcessXmlChunk")).ToList();
                Assert.All(posts, p => Assert.Equal("/api/postdata/1/ProcessXmlChunk", p.Path));
                Assert.All(posts, p => Assert.Equal("Bearer token-1", p.Authorization));
                var chunks = posts.Select(p => JObject.Parse(p.Body)).ToList();
                // The BA chunks arrive in order: both records of before.xml, then the later
                // rejected file.
                Assert.Equal(new[] { "101", "102", "Rejected" }, chunks.Where(c => (string)c["ComExternalApplicationCd"] == "BA").Select(c => (string)System.Xml.Linq.XElement.Parse((string)c["XmlChunk"]).Element("attribute").Element("value")));
                Assert.All(chunks.Where(c => (string)c["ComExternalApplicationCd"] == "BA"), c => Assert.Equal(5L, (long)c["ComExternalApplicationWindowsFolderId"]));
                var nativeChunk = chunks.Single(c => (string)c["ComExternalApplicationCd"] == "NA");
                Assert.Equal(6L, (long)nativeChunk["ComExternalApplicationWindowsFolderId"]);
                // A native list is posted per file element, not as the whole listoffiles document.
                Assert.StartsWith("<file>", (string)nativeChunk["XmlChunk"]);
            }
        }

        [Fact]
        public void ARecordWhoseFileIsMissingWaitsInAFileOfItsOwnAndAFailedLogonOnTheServerIsRetried()
        {
            using (var web = new FakeWebService())
            using (var run = new ServiceRun(web.Url))
            {
                var bais = run.Folder("bais");
                var retried = run.Folder("retried");
                // Two folders share the BA code with different ids, so each watcher works on its
                // own.
                web.Folders = new[] { Folder(5, "BA", "BAIS", bais), Folder(8, "BA", "BAIS", retried) };
                // The first record names a missing file and gets the fake's "does not exist"
                // error; the second, 104, succeeds.
                File.WriteAllText(Path.Combine(bais, "waiting.xml"), string.Format(Records, "Missing", string.Format(Records, "104", "").Replace("<VELTEVIK>", "").Replace("</VELTEVIK>", "")));
                File.WriteAllText(Path.Combine(retried, "lsa.xml"), string.Format(Records, "Lsa", ""));
                run.Start();

                // The list is done; its record that names a missing file is kept back as .oitxml and posted again.
                var success = Path.Combine(bais, "success", DateTime.UtcNow.ToString("yyyyMM"));
                Assert.True(ServiceRun.WaitFor(() => Directory.Exists(success) && Directory.GetFiles(success, "waiting - *.xml").Length == 1), run.Log);
                // Two or more posts of the missing record show that it is posted again after the
                // list was filed.
                Assert.True(ServiceRun.WaitFor(() => web.Requests.Count(r => r.Body != null && r.Body.Contains("Missing")) >= 2), run.Log);
                var waiting = Directory.GetFiles(bais, "*.oitxml").Single();
                Assert.Equal("Missing", (string)System.Xml.Linq.XElement.Parse(File.ReadAllText(waiting)).Element("attribute").Element("value"));
                // A failed logon on the server ("Local Security Authority") leaves the file in place to be posted again.
                Assert.True(ServiceRun.WaitFor(() => web.Requests.Count(r => r.Body != null && r.Body.Contains("Lsa")) >= 2), run.Log);
                // The Lsa reply is retried and is not filed, so there is neither a moved file nor
                // an errors folder.
                Assert.True(File.Exists(Path.Combine(retried, "lsa.xml")));
                Assert.False(Directory.Exists(Path.Combine(retried, "errors")));
            }
        }

        [Fact]
        public void StartsArchivingAtTheSetTime()
        {
            using (var web = new FakeWebService())
            {
                // The time is six seconds ahead and passed as HH:mm:ss together with AutoArchive
                // 1.
                var archiveOn = DateTime.Now.AddSeconds(6);
                using (var run = new ServiceRun(web.Url, new Dictionary<string, string> { ["ArchiveOn"] = archiveOn.ToString("HH:mm:ss"), ["AutoArchive"] = "1" }))
                {
                    // The same GUID twice in a row restarts the service's work before the archive time.
                    var bais = run.Folder("bais");
                    web.Folders = new[] { Folder(5, "BA", "BAIS", bais) };
                    // The fake answers Guid.Empty to the first two Same posts, and the repeated
                    // GUID makes the service restart its work; the second folder-list fetch shows
                    // the restart.
                    File.WriteAllText(Path.Combine(bais, "same.xml"), string.Format(Records, "Same", string.Format(Records, "Same", "").Replace("<VELTEVIK>", "").Replace("</VELTEVIK>", "")));
                    run.Start();
                    Assert.True(ServiceRun.WaitFor(() => web.Requests.Count(r => r.Path == "/breeze/master/0/GetWindowsFolderList") == 2), run.Log);
                    Assert.True(ServiceRun.WaitFor(() => web.Requests.Any(r => r.Path == "/breeze/master/0/StartArchiving2")), run.Log);
                    var archive = web.Requests.Single(r => r.Path == "/breeze/master/0/StartArchiving2");
                    Assert.Equal("POST", archive.Method);
                    // The restart logs in again, so archiving carries the second token.
                    Assert.Equal("Bearer token-2", archive.Authorization);
                    // HH:mm:ss drops the fraction of a second, so the service may fire up to a
                    // second before archiveOn.
                    Assert.True(archive.At >= archiveOn.AddSeconds(-1), archive.At + " < " + archiveOn);
                    // The shorter wait given as the last argument must run out with no second
                    // archive start.
                    Assert.False(ServiceRun.WaitFor(() => web.Requests.Count(r => r.Path == "/breeze/master/0/StartArchiving2") > 1, 3), run.Log);
                }
            }
        }

        [Fact]
        public void StopsCleanlyOnSigterm()
        {
            using (var web = new FakeWebService())
            using (var run = new ServiceRun(web.Url))
            {
                var folder = run.Folder("bais");
                // Two watched folders make the stop shut down more than one watcher.
                web.Folders = new[] { Folder(5, "BA", "BAIS", folder), Folder(7, "BA", "BAIS", run.Folder("bais2")) };
                run.Start();
                // The log line shows the service finished starting before it is signalled.
                Assert.True(ServiceRun.WaitFor(() => run.Log.Contains("Process Started")), run.Log);

                Assert.True(run.Stop(), "the service is still running after SIGTERM");
                Assert.Equal(0, run.Process.ExitCode);
                // A clean stop removes the run's lock file, and the log holds no ERROR or FATAL
                // entry.
                Assert.False(File.Exists(run.LockFile));
                Assert.DoesNotContain("ERROR", run.Log);
                Assert.DoesNotContain("FATAL", run.Log);
            }
        }
    }
}
