/*
 * Exercises a company's document endpoints against the running web service shared through the
 * WebService collection, checking each HTTP answer and then reading the company database directly.
 * Each test uploads its own files into a folder named by Api.Unique. It drives uploads, downloads,
 * check-out and check-in, mail handling and lifecycle calls with the admin's bearer token, then
 * checks the returned bytes, attribute rows, audit entry counts and state tables. Helpers build
 * the request shapes the desktop and web clients send, and every query opens its own connection.
 * The tests therefore share only the service, the company and its admin token.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OpenMcdf;
using Xunit;

namespace AppApi.Tests
{
    /// <summary>
    /// Document jobs of a company made through the master save, each from its endpoint on files made here: upload
    /// (the desktop client's multipart form with its Content-Disposition parameters, and the web form), lists, check-out
    /// with its lock and audit, check-in of a new version (also with the browser-open user token), downloads, mail
    /// previews and attachments (.eml and .msg), and the lifecycle (delete, restore, restore to another folder, archive,
    /// purge, class and attributes). A download returns exactly the bytes that were uploaded.
    /// </summary>
    [Collection("WebService")]
    public class DocumentTests
    {
        private const long Site = 1;
        private readonly WebService _service;
        private readonly string _admin;
        /// <summary>
        /// Resolved once in the constructor; every URL helper embeds this id, so all requests in a
        /// test run against the same company.
        /// </summary>
        private readonly long _company;

        public DocumentTests(WebService service)
        {
            _service = service;
            _company = Api.Company(service).id;
            _admin = Api.Admin(service);
        }

        /// <summary>
        /// Builds "breeze/company/{company}/{action}"; the action may carry its own query string,
        /// as the list getters do.
        /// </summary>
        private string C(string action) => "breeze/company/" + _company + "/" + action;

        /// <summary>
        /// Same shape under "breeze/apicompany", the web client's controller; its getters wrap
        /// results in "value" or "Items" rather than returning a bare array.
        /// </summary>
        private string AC(string action) => "breeze/apicompany/" + _company + "/" + action;

        private JToken Get(string url) => Api.Json(Api.Get(_service, url, _admin));

        /// <summary>
        /// Opens a fresh connection to the company database for every call, so a test sees what the
        /// service has committed at that moment. It returns the first column of the first row, or
        /// whatever Api.Scalar yields when nothing matches.
        /// </summary>
        private object Scalar(string sql, params (string, object)[] parameters)
        {
            using (var db = Api.Open(_service, Api.Company(_service).database))
                return Api.Scalar(db, sql, parameters);
        }

        /// <summary>
        /// Joins attribute values to attribute names, so callers ask by name such as "DOCUMENT LOCK
        /// TYPE". When no row exists the scalar is not a string, and the cast gives null; the lock
        /// tests rely on that after a release.
        /// </summary>
        private string Attribute(long documentId, string name) =>
            Scalar("SELECT a.StringValue FROM ComDocumentAttribute a JOIN ComAttribute n ON n.Id = a.ComAttributeId WHERE n.Name = @n AND a.ComDocumentId = @d",
                ("@n", name), ("@d", documentId)) as string;

        // Activity types (ComActivityTypesEnum) of the audit entries checked here.
        private const int CreatedDocument = 29, UpdatedDocumentAttribute = 30, DeletedDocument = 32, ModifiedDocumentContent = 33, ViewedDocument = 34, Checkout = 67,
            ArchivedDocument = 31, PurgedDocument = 79, RestoredDocumentToDefault = 35, RestoredDocumentToDifferentLocation = 45;

        /// <summary>
        /// Counts audit rows by numeric activity type and document. Each test's document is new, so
        /// a count of 1 means exactly one entry of that kind was written for it.
        /// </summary>
        private int Audits(long documentId, int activity) =>
            Convert.ToInt32(Scalar("SELECT COUNT(*) FROM ComAuditEntry WHERE ComActivityTypeId = @t AND AuditObjectDocumentId = @d", ("@t", activity), ("@d", documentId)));

        /// <summary>
        /// The highest version Id is taken as the latest. The check-in and release endpoints are
        /// addressed by this version id, not by the document id.
        /// </summary>
        private long LatestVersion(long documentId) =>
            Convert.ToInt64(Scalar("SELECT MAX(Id) FROM ComDocumentVersion WHERE ComDocumentId = @d", ("@d", documentId)));

        private long ClassId(string name) => Convert.ToInt64(Scalar("SELECT Id FROM ComDocumentClass WHERE Name = @n", ("@n", name)));

        /// <summary>
        /// Fails the test with status, reason phrase and body text when the call did not succeed,
        /// which puts the server's error code in the failure message. Only on success does it
        /// return the raw body bytes.
        /// </summary>
        private byte[] Bytes(HttpResponseMessage response)
        {
            Assert.True(response.IsSuccessStatusCode, response.StatusCode + " " + response.ReasonPhrase + ": " + response.Content.ReadAsStringAsync().Result);
            return response.Content.ReadAsByteArrayAsync().Result;
        }

        /// <summary>DownloadDocumentLatestContent as the client posts it: the "machine,path" body, the UTC offset and the purpose.</summary>
        private HttpResponseMessage Latest(long documentId, string outputMode, string purpose)
        {
            // Builds the route from the document id, an output mode ("Readonly" or "Checkedout")
            // and a purpose that picks the audit entry. Check-out stores the "machine,path" body
            // verbatim as the checkout location, as the lock test asserts.
            var request = new HttpRequestMessage(HttpMethod.Post, "api/downloaddocumentlatestcontent/" + _company + "/" + documentId + "/" + outputMode + "?timespanoffset=0&purpose=" + purpose)
            {
                Content = new StringContent("MACHINE,/tmp/checkout")
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _admin);
            return _service.Client.SendAsync(request).Result;
        }

        /// <summary>
        /// Makes deterministic content: the generator is seeded with the length, so a given size
        /// always yields the same bytes. Tests that need two different contents use different
        /// sizes, for example 5000 and 70000.
        /// </summary>
        private static byte[] Random(int length)
        {
            var bytes = new byte[length];
            new Random(length).NextBytes(bytes);
            return bytes;
        }

        /// <summary>A new version posted as the desktop client checks a file in (api/reuploaddocument/{companyId}/{latest version id}).</summary>
        private HttpResponseMessage CheckIn(long versionId, string name, byte[] content)
        {
            // Builds a single multipart part named "file", the field the check-in endpoint reads.
            var part = new ByteArrayContent(content);
            // Setting both FileName and FileNameStar writes the filename and filename* parameters,
            // as the desktop client sends them.
            var disposition = new ContentDispositionHeaderValue("form-data") { Name = "file", FileName = name, FileNameStar = name };
            // The path is percent-escaped before it goes into the header; the endpoint returns it
            // in that escaped form, as the check-in test compares.
            disposition.Parameters.Add(new NameValueHeaderValue("fullNamePath", Uri.EscapeDataString("/tmp/checkout/" + name)));
            part.Headers.ContentDisposition = disposition;
            // Posting against an older version id is refused with "VersionNotLatest", so callers
            // pass LatestVersion(id).
            var request = new HttpRequestMessage(HttpMethod.Post, "api/reuploaddocument/" + _company + "/" + versionId) { Content = new MultipartFormDataContent { part } };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _admin);
            return _service.Client.SendAsync(request).Result;
        }

        private HttpResponseMessage PostC(string action, object body) => Api.Post(_service, C(action), _admin, body);

        /// <summary>
        /// Requires exactly 204; any other success code also fails the test. The message includes
        /// the body so a server error text is visible.
        /// </summary>
        private void NoContent(HttpResponseMessage response) =>
            Assert.True(response.StatusCode == HttpStatusCode.NoContent, response.StatusCode + " " + response.ReasonPhrase + ": " + response.Content.ReadAsStringAsync().Result);

        /// <summary>
        /// ObjectState values used here are 1 for live and 4 for deleted; together they match
        /// consolidatedObjectState in the list queries.
        /// </summary>
        private int ObjectState(long documentId) => Convert.ToInt32(Scalar("SELECT ObjectState FROM ComDocument WHERE Id = @d", ("@d", documentId)));

        /// <summary>
        /// The table name is concatenated into the SQL; callers pass only the fixed names
        /// ComDocumentLive and ComDocumentDeleted, and the Id column is the document id there.
        /// </summary>
        private int InState(string table, long documentId) => Convert.ToInt32(Scalar("SELECT COUNT(*) FROM " + table + " WHERE Id = @d", ("@d", documentId)));

        [Fact]
        public void DesktopUploadStoresTheFileAndTheDownloadsReturnItsBytes()
        {
            // The folder part of the path "{folder}\report.bin" is made by the upload, and its
            // returned folder id is checked against that name below.
            var folder = Api.Unique("Upload");
            var content = Random(100000);
            // Api.Upload returns the new document id and its folder id. With no description given,
            // the stored description is "A file", as asserted below.
            var (id, folderId) = Api.Upload(_service, _admin, folder + @"\report.bin", content);

            Assert.Equal(folder, (string)Scalar("SELECT Name FROM ComFolder WHERE Id = @f", ("@f", folderId)));
            Assert.Equal("report.bin", (string)Scalar("SELECT Name FROM ComDocument WHERE Id = @d", ("@d", id)));
            Assert.Equal("A file", Attribute(id, "DOCUMENT DESCRIPTION"));
            Assert.Equal(1, Audits(id, CreatedDocument));

            var version = LatestVersion(id);
            // Downloads by version id and by document (latest content), and both must equal the
            // uploaded bytes exactly, which covers a multi-chunk 100000-byte file.
            Assert.Equal(content, Bytes(Api.Get(_service, "api/downloaddocumentcontent/" + _company + "/" + version + "?timespanoffset=0", _admin)));
            // Only the "Readonly" download with purpose ViewedDocument writes the view audit
            // counted next; the version download before it adds none, so the count stays 1.
            Assert.Equal(content, Bytes(Latest(id, "Readonly", "ViewedDocument")));
            Assert.Equal(1, Audits(id, ViewedDocument));
            // A read-only download must leave no lock attribute behind.
            Assert.Null(Attribute(id, "DOCUMENT LOCK TYPE"));

            // The upload controllers' own GET gives the document's latest content.
            Assert.Equal(content, Bytes(Api.Get(_service, "api/uploaddocument/" + _company + "/" + id, _admin)));
        }

        [Fact]
        public void ListsShowTheFoldersDocumentsTheDocumentItsVersionsAndAttributes()
        {
            var folder = Api.Unique("List");
            var (a, folderId) = Api.Upload(_service, _admin, folder + @"\a.txt", Encoding.UTF8.GetBytes("first"));
            var (b, _) = Api.Upload(_service, _admin, folder + @"\b.txt", Encoding.UTF8.GetBytes("second"), description: "Second file");

            // comTaskId=-1 and consolidatedObjectState=1 ask for the folder's live documents; the
            // deletion test uses state 4 for deleted ones.
            var list = Get(C("GetComDocuments_By_FolderId?comFolderId=" + folderId + "&comTaskId=-1&consolidatedObjectState=1"));
            // Names are sorted before comparing, so the order the service returns does not matter.
            Assert.Equal(new[] { "a.txt", "b.txt" }, list.Select(d => (string)d["Name"]).OrderBy(n => n));
            Assert.Equal("b.txt", (string)Get(C("GetComDocument_ById?id=" + b)).Single()["Name"]);
            Assert.Equal(b, (long)Get(C("GetPseudoComDocument2_ById?id=" + b)).Single()["Id"]);
            // A fresh upload has exactly one version, numbered 1.
            Assert.Equal(new[] { 1L }, Get(C("GetComDocumentVersions_ByComDocumentId?comDocumentId=" + b)).Select(v => (long)v["DocumentVersion"]));
            var attributes = Get(C("GetComDocumentAttributes_ByComDocumentId?comDocumentId=" + b));
            Assert.Contains(attributes, x => (string)x["StringValue"] == "Second file");

            // The web client's getters.
            Assert.Equal("b.txt", (string)Get(AC("GetDocument?documentId=" + b))["value"]["Name"]);
            // This getter wraps its rows in "Items", unlike the other apicompany getters that use
            // "value".
            Assert.Single(Get(AC("GetDocumentVersionList?comDocumentId=" + b))["Items"]);
            Assert.Contains(Get(AC("GetDocumentAttributeList?comDocumentId=" + b))["value"], x => (string)x["StringValue"] == "Second file");

            // Recent documents come from the user's audit entries (the upload and a view).
            Bytes(Latest(a, "Readonly", "ViewedDocument"));
            // The view of a and the upload of b both leave audit entries for the admin, and the
            // recent list is built from those.
            var recent = Get(C("GetComRecentDocuments")).Select(d => (long)d["Id"]).ToList();
            Assert.Contains(a, recent);
            Assert.Contains(b, recent);
        }

        [Fact]
        public void CheckOutLocksAndAuditsTheDocumentAndReleaseUnlocksIt()
        {
            var content = Random(5000);
            var (id, _) = Api.Upload(_service, _admin, Api.Unique("Lock") + @"\contract.docx", content);

            // The "Checkedout" mode returns the content and sets three attributes in one call:
            // lock type, locking user and the body's location string.
            Assert.Equal(content, Bytes(Latest(id, "Checkedout", "Checkout")));
            Assert.Equal("Checkedout", Attribute(id, "DOCUMENT LOCK TYPE"));
            Assert.Equal("admin", Attribute(id, "DOCUMENT LOCKED BY"));
            Assert.Equal("MACHINE,/tmp/checkout", Attribute(id, "DOCUMENT CHECKOUT LOCATION"));
            Assert.Equal(1, Audits(id, Checkout));
            // The locked-documents list must include this document while the lock lasts.
            Assert.Contains(Get(C("GetComLockedDocuments")), d => (long)d["Id"] == id);

            // A locked document is not handed out for a second lock, only to read.
            var again = Latest(id, "Checkedout", "Checkout");
            // A second check-out is answered with 400 and the error code in the reason phrase, not
            // in the body. A read-only download of the same document still works.
            Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
            Assert.Contains("DOCUMENT_ALREADY_LOCKED", again.ReasonPhrase);
            Assert.Equal(content, Bytes(Latest(id, "Readonly", "ViewedDocument")));

            // Releasing is addressed by the latest version id and answers 204; afterwards both
            // lock attributes are gone and the document leaves the locked list.
            NoContent(PostC("ReleaseComDocument", new { comDocumentVersionId = LatestVersion(id) }));
            Assert.Null(Attribute(id, "DOCUMENT LOCK TYPE"));
            Assert.Null(Attribute(id, "DOCUMENT LOCKED BY"));
            Assert.DoesNotContain(Get(C("GetComLockedDocuments")), d => (long)d["Id"] == id);
        }

        [Fact]
        public void CheckInStoresANewVersionAndReleasesTheLock()
        {
            // Two contents of different sizes, so each version's download can be told apart.
            var first = Encoding.UTF8.GetBytes("version one");
            var second = Random(70000);
            var (id, _) = Api.Upload(_service, _admin, Api.Unique("CheckIn") + @"\plan.txt", first);
            var v1 = LatestVersion(id);
            // Check-out comes first so the check-in below has a lock to release.
            Bytes(Latest(id, "Checkedout", "Checkout"));

            // The check-in answer carries the document id and the escaped full path sent in the
            // Content-Disposition header.
            var answer = Api.Json(CheckIn(v1, "plan.txt", second));
            Assert.Equal(id, (long)answer["id"]);
            Assert.Equal(Uri.EscapeDataString("/tmp/checkout/plan.txt"), (string)answer["fullNamePath"]);

            var v2 = LatestVersion(id);
            // A check-in adds a new version row rather than replacing the content of v1.
            Assert.NotEqual(v1, v2);
            // Version numbers 1 and 2 are sorted before comparing.
            Assert.Equal(new[] { 1L, 2L }, Get(C("GetComDocumentVersions_ByComDocumentId?comDocumentId=" + id)).Select(v => (long)v["DocumentVersion"]).OrderBy(v => v));
            Assert.Equal(second, Bytes(Latest(id, "Readonly", "ViewedDocument")));
            // The old version keeps its own content and is still served by its version id.
            Assert.Equal(first, Bytes(Api.Get(_service, "api/downloaddocumentcontent/" + _company + "/" + v1 + "?timespanoffset=0", _admin)));
            // A GET on the check-in route with a document id returns the latest content.
            Assert.Equal(second, Bytes(Api.Get(_service, "api/reuploaddocument/" + _company + "/" + id, _admin)));
            Assert.Null(Attribute(id, "DOCUMENT LOCK TYPE"));
            // Exactly one content-modified audit entry is written for the check-in; the check-out
            // wrote its own Checkout entry instead.
            Assert.Equal(1, Audits(id, ModifiedDocumentContent));

            // Only the latest version takes a check-in.
            var stale = CheckIn(v1, "plan.txt", first);
            // v1 is now older than v2, so posting against it is refused and no third version is
            // made.
            Assert.Equal(HttpStatusCode.BadRequest, stale.StatusCode);
            Assert.Contains("VersionNotLatest", stale.ReasonPhrase);
        }

        [Fact]
        public void BrowserOpenHandsOutAUserTokenThatChecksInTheNextVersion()
        {
            var content = Random(3000);
            var (id, _) = Api.Upload(_service, _admin, Api.Unique("Browser") + @"\letter.docx", content);
            var v1 = LatestVersion(id);

            // The content comes after a length-prefixed code: >user>document>version>extension>created>modified>company>token.
            var body = Bytes(Latest(id, "Checkedout", "BrowserOpenDocument"));
            // The body starts with ASCII digits giving the code's length, up to the first '>'. For
            // example, "57>..." gives digits = 2 and codeLength = 57.
            var digits = Array.IndexOf(body, (byte)'>');
            var codeLength = int.Parse(Encoding.ASCII.GetString(body, 0, digits));
            // The code spans codeLength bytes starting at that first '>', so splitting it on '>'
            // leaves an empty fields[0]. Then come user sid, document id, version id, extension,
            // two times, company id (fields[7]) and the token (fields[8]).
            var fields = Encoding.ASCII.GetString(body, digits, codeLength).Split('>');
            // The file content starts right after the code, at byte digits + codeLength, and must
            // equal the uploaded bytes.
            Assert.Equal(content, body.Skip(digits + codeLength).ToArray());
            var adminSid = (string)Api.MasterScalar(_service, "SELECT Sid FROM MstUser WHERE UserName = 'admin'");
            Assert.Equal(new[] { adminSid, id.ToString(), v1.ToString(), ".docx" }, fields.Skip(1).Take(4));
            Assert.Equal(_company.ToString(), fields[7]);
            // The purpose BrowserOpenDocument is audited as a view; no Checkout entry is asserted
            // here.
            Assert.Equal(1, Audits(id, ViewedDocument));

            // Posts a check-in the way a browser-opened file is saved back. There is no
            // Authorization header: the token and the user sid in the query stand in for it,
            // against version v1, still the latest at that point.
            HttpResponseMessage CheckIn2(string token, byte[] bytes)
            {
                var part = new ByteArrayContent(bytes);
                part.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "file", FileName = "letter.docx" };
                part.Headers.ContentDisposition.Parameters.Add(new NameValueHeaderValue("FullNamePath", "letter.docx"));
                // The token is escaped because it goes into the query string.
                var url = "api/reuploaddocument2/" + _company + "?comDocumentVersionId=" + v1 + "&code=" + Uri.EscapeDataString(token) + "&userSid=" + adminSid;
                return _service.Client.PostAsync(url, new MultipartFormDataContent { part }).Result;
            }

            // Another token is refused; the handed-out one stores the new version without a bearer token.
            Assert.Equal(HttpStatusCode.BadRequest, CheckIn2(Convert.ToBase64String(Random(80)), Random(10)).StatusCode);
            // An 80-byte random token encoded as base64 does not match the handed-out one, so the
            // call before this line answers 400 and stores nothing.
            var next = Random(4000);
            // The handed-out token from fields[8] is accepted, and the answer names the same
            // document.
            Assert.Equal(id, (long)Api.Json(CheckIn2(fields[8], next))["id"]);
            Assert.Equal(next, Bytes(Latest(id, "Readonly", "ViewedDocument")));
            // The token check-in releases the lock that the browser-open download set.
            Assert.Null(Attribute(id, "DOCUMENT LOCK TYPE"));
            // The same latest-content GET is available under the reuploaddocument2 route.
            Assert.Equal(next, Bytes(Api.Get(_service, "api/reuploaddocument2/" + _company + "/" + id, _admin)));
        }

        [Fact]
        public void WebFormUploadStoresTheFileInTheFolder()
        {
            // The first upload only creates a folder for the web form to target.
            var (_, folderId) = Api.Upload(_service, _admin, Api.Unique("Web") + @"\first.txt", Encoding.UTF8.GetBytes("first"));
            var content = Random(20000);
            // The web form takes an explicit class id, folder id, file name and description,
            // unlike the desktop upload that derives the folder from the path.
            var answer = Api.WebUpload(_service, _admin, ClassId("Unclassified"), folderId, "scan.pdf", "From the browser", content);

            var id = (long)answer["ComDocument"]["Id"];
            Assert.Equal("scan.pdf", (string)answer["ComDocument"]["Name"]);
            Assert.Equal(folderId, (long)answer["ComDocument"]["ComFolderId"]);
            Assert.Equal("From the browser", Attribute(id, "DOCUMENT DESCRIPTION"));
            // The document id from the form's answer also works on the uploaddocument2 GET route.
            Assert.Equal(content, Bytes(Api.Get(_service, "api/uploaddocument2/" + _company + "/" + id, _admin)));
        }

        /// <summary>A mail with a text body and one attachment, as a mail program saves it (.eml).</summary>
        private static byte[] Mail(byte[] attachment) => Encoding.ASCII.GetBytes(string.Join("\r\n",
            "From: Alice <alice@example.org>",
            "To: Bob <bob@example.org>",
            "Subject: Quarterly figures",
            "Date: Mon, 01 Jan 2024 10:00:00 +0000",
            "Message-ID: <q1-figures@example.org>",
            "MIME-Version: 1.0",
            "Content-Type: multipart/mixed; boundary=\"b1\"",
            "",
            "--b1",
            "Content-Type: text/plain; charset=utf-8",
            "",
            "Please find the figures attached.",
            "--b1",
            "Content-Type: application/octet-stream; name=\"figures.csv\"",
            "Content-Disposition: attachment; filename=\"figures.csv\"",
            "Content-Transfer-Encoding: base64",
            "",
            Convert.ToBase64String(attachment, Base64FormattingOptions.InsertLineBreaks),
            "--b1--",
            ""));

        [Fact]
        public void MailUploadKeepsItsPreviewAndAttachments()
        {
            var attachment = Encoding.UTF8.GetBytes("quarter;figure\r\nQ1;100\r\n");
            // The .eml text is built in memory; the attachment is base64 with line breaks
            // inserted, as mail programs wrap it.
            var mail = Mail(attachment);
            var (id, _) = Api.Upload(_service, _admin, Api.Unique("Mail") + @"\figures.eml", mail);
            var version = LatestVersion(id);

            // The upload recognises the mail and stores its type, the attachment's file name and
            // the HasAttachments flag on the document row.
            Assert.Equal("email", Attribute(id, "DOCUMENT TYPE"));
            Assert.Equal("figures.csv", Attribute(id, "EmailAttachment"));
            Assert.True((bool)Scalar("SELECT HasAttachments FROM ComDocument WHERE Id = @d", ("@d", id)));
            // The stored original is returned byte for byte; the preview is kept separately.
            Assert.Equal(mail, Bytes(Latest(id, "Readonly", "ViewedDocument")));

            // The stored preview (the body with the mail's header), by version, as the latest, and through CompanyDataController.
            var preview = Encoding.UTF8.GetString(Bytes(Api.Get(_service, "api/downloaddocumentpreview/" + _company + "/" + version + "?timespanoffset=0", _admin)));
            Assert.Contains("Please find the figures attached.", preview);
            Assert.Contains("Quarterly figures", preview);
            Assert.Equal(preview, Encoding.UTF8.GetString(Bytes(Api.Get(_service, "api/downloaddocumentlatestpreview/" + _company + "/" + id, _admin))));
            var request = new HttpRequestMessage(HttpMethod.Post, "api/downloaddocumentpreview2/" + _company + "/" + version + "?timespanoffset=0");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _admin);
            Assert.Equal(preview, Encoding.UTF8.GetString(Bytes(_service.Client.SendAsync(request).Result)));

            // A single attachment is fetched by version id and its file name, and it must equal
            // the bytes before base64 encoding.
            Assert.Equal(attachment, Bytes(Api.Get(_service, "api/downloademailattachment/" + _company + "/" + version + "/figures.csv", _admin)));
        }

        /// <summary>
        /// The same mail as Outlook saves it (.msg): an OLE compound file with the message's properties as streams
        /// (text as UTF-16) and the attachment in a storage of its own, its attach method (1, by value) in a property stream.
        /// </summary>
        private static byte[] OutlookMail(byte[] attachment)
        {
            // Writes a whole byte array into a new named stream of the given storage.
            void Write(Storage storage, string name, byte[] data) { using (var stream = storage.CreateStream(name)) stream.Write(data, 0, data.Length); }
            // Stores a text property as a "__substg1.0_{tag}" stream encoded as UTF-16
            // little-endian.
            void Text(Storage storage, string tag, string value) => Write(storage, "__substg1.0_" + tag, Encoding.Unicode.GetBytes(value));
            var mail = new MemoryStream();
            // LeaveOpen keeps the MemoryStream usable after the root is disposed. The disposal at
            // the end of the using block writes the compound file out before ToArray reads it.
            using (var root = RootStorage.Create(mail, OpenMcdf.Version.V3, StorageModeFlags.LeaveOpen))
            {
                var header = new byte[32];
                header[12] = header[20] = 1; // next attachment id and attachment count
                Write(root, "__properties_version1.0", header);
                Text(root, "001A001F", "IPM.Note");
                Text(root, "0037001F", "Quarterly figures");
                Text(root, "1000001F", "Please find the figures attached.");
                Text(root, "0C1A001F", "Alice");
                Text(root, "1035001F", "<q1-figures@example.org>");
                // The named-property storage holds three empty streams.
                var names = root.CreateStorage("__nameid_version1.0");
                foreach (var stream in new[] { "00020102", "00030102", "00040102" })
                    Write(names, "__substg1.0_" + stream, new byte[0]);
                // The attachment storage's "#00000000" suffix makes it attachment 0, the only one
                // counted in the header.
                var attached = root.CreateStorage("__attach_version1.0_#00000000");
                // The property stream is eight leading bytes, then a single entry of a 4-byte tag,
                // a 4-byte field and an 8-byte value.
                Write(attached, "__properties_version1.0", new byte[8].Concat(BitConverter.GetBytes(0x37050003)).Concat(BitConverter.GetBytes(6)).Concat(BitConverter.GetBytes(1L)).ToArray());
                // The attachment's raw bytes go in a stream of their own, and its file name in the
                // UTF-16 text stream after it.
                Write(attached, "__substg1.0_37010102", attachment);
                Text(attached, "3707001F", "figures.csv");
            }
            return mail.ToArray();
        }

        [Fact]
        public void OutlookMailUploadKeepsItsPreviewAndAttachments()
        {
            var attachment = Encoding.UTF8.GetBytes("quarter;figure\r\nQ1;100\r\n");
            // The same attachment bytes as in the .eml test, so both formats must expose the same
            // file name and content.
            var mail = OutlookMail(attachment);
            var (id, _) = Api.Upload(_service, _admin, Api.Unique("Msg") + @"\figures.msg", mail);
            var version = LatestVersion(id);

            Assert.Equal("email", Attribute(id, "DOCUMENT TYPE"));
            Assert.Equal("figures.csv", Attribute(id, "EmailAttachment"));
            Assert.Equal(mail, Bytes(Latest(id, "Readonly", "ViewedDocument")));
            var preview = Encoding.UTF8.GetString(Bytes(Api.Get(_service, "api/downloaddocumentlatestpreview/" + _company + "/" + id, _admin)));
            Assert.Contains("Please find the figures attached.", preview);
            Assert.Contains("Quarterly figures", preview);
            Assert.Equal(attachment, Bytes(Api.Get(_service, "api/downloademailattachment/" + _company + "/" + version + "/figures.csv", _admin)));
        }

        [Fact]
        public void DeletedDocumentsAreRestoredInPlaceOrToAnotherFolder()
        {
            // The second upload only provides a folder to restore into later.
            var (id, folderId) = Api.Upload(_service, _admin, Api.Unique("Delete") + @"\memo.txt", Encoding.UTF8.GetBytes("memo"));
            var (_, otherFolderId) = Api.Upload(_service, _admin, Api.Unique("Other") + @"\other.txt", Encoding.UTF8.GetBytes("other"));

            // Document ids are sent as a string, the form this endpoint takes for several ids.
            NoContent(PostC("DeleteComDocuments", new { comDocumentIds = id.ToString() }));
            // Deleting sets ObjectState 4 and moves the row from ComDocumentLive to
            // ComDocumentDeleted.
            Assert.Equal(4, ObjectState(id));
            Assert.Equal(1, InState("ComDocumentDeleted", id));
            Assert.Equal(0, InState("ComDocumentLive", id));
            Assert.Equal(1, Audits(id, DeletedDocument));
            // With state 1 the folder lists nothing, and with state 4 it lists the one deleted
            // document.
            Assert.Empty(Get(C("GetComDocuments_By_FolderId?comFolderId=" + folderId + "&comTaskId=-1&consolidatedObjectState=1")));
            Assert.Single(Get(C("GetComDocuments_By_FolderId?comFolderId=" + folderId + "&comTaskId=-1&consolidatedObjectState=4")));

            // A plain restore returns the document to its own folder with ObjectState 1.
            NoContent(PostC("RestoreComDocument", new { comDocumentId = id }));
            Assert.Equal(1, ObjectState(id));
            Assert.Equal(1, InState("ComDocumentLive", id));
            Assert.Equal(0, InState("ComDocumentDeleted", id));
            Assert.Equal(1, Audits(id, RestoredDocumentToDefault));

            // The document is deleted again before the restore to another folder below.
            NoContent(PostC("DeleteComDocuments", new { comDocumentIds = id.ToString() }));
            // The restore takes the new folder id, moves the document's ComFolderId there and
            // audits it as a move.
            NoContent(PostC("RestoreComDocumentTo", new { comDocumentId = id, newComFolderParentId = otherFolderId }));
            Assert.Equal(1, ObjectState(id));
            Assert.Equal(otherFolderId, Convert.ToInt64(Scalar("SELECT ComFolderId FROM ComDocument WHERE Id = @d", ("@d", id))));
            Assert.Single(Get(C("GetComDocuments_By_FolderId?comFolderId=" + otherFolderId + "&comTaskId=-1&consolidatedObjectState=1")), d => (long)d["Id"] == id);
            Assert.Equal(1, Audits(id, RestoredDocumentToDifferentLocation));
        }

        [Fact]
        public void ClassAndAttributesOfADocumentAreUpdated()
        {
            var (id, _) = Api.Upload(_service, _admin, Api.Unique("Class") + @"\form.txt", Encoding.UTF8.GetBytes("form"));

            // Both ids go as strings. The class change is mirrored in the "DOCUMENT CLASS"
            // attribute as well as the document's column.
            NoContent(PostC("UpdateDocumentClass", new { comDocumentId = id.ToString(), comDocumentClassId = ClassId("TEMPLATE DOCUMENT").ToString() }));
            Assert.Equal(ClassId("TEMPLATE DOCUMENT"), Convert.ToInt64(Scalar("SELECT ComDocumentClassId FROM ComDocument WHERE Id = @d", ("@d", id))));
            Assert.Equal("TEMPLATE DOCUMENT", Attribute(id, "DOCUMENT CLASS"));

            // The post changes name and description and sends an empty attribute list; the new
            // name is written both to the document row and to the "DOCUMENT NAME" attribute.
            Api.Json(Api.Post(_service, AC("UpdateDocumentAttributes?comDocumentId=" + id), _admin, new
            {
                documentInformation = new { documentDescription = "Signed form", documentName = "signed.txt", documentAttributeList = new object[0] }
            }));
            Assert.Equal("signed.txt", (string)Scalar("SELECT Name FROM ComDocument WHERE Id = @d", ("@d", id)));
            Assert.Equal("Signed form", Attribute(id, "DOCUMENT DESCRIPTION"));
            Assert.Equal("signed.txt", Attribute(id, "DOCUMENT NAME"));
            // Three attribute-update entries are counted across the class change and this post
            // together.
            Assert.Equal(3, Audits(id, UpdatedDocumentAttribute));
        }

        [Fact]
        public void PurgedDocumentIsGoneWithItsDependentRows()
        {
            var (id, _) = Api.Upload(_service, _admin, Api.Unique("Purge") + @"\old.txt", Encoding.UTF8.GetBytes("old"));
            // Check-out then check-in leave two versions and their rows, which the purge must
            // remove as well.
            Bytes(Latest(id, "Checkedout", "Checkout"));
            Api.Json(CheckIn(LatestVersion(id), "old.txt", Encoding.UTF8.GetBytes("older")));
            // An empty comFolderId with a document id attaches the note, notification and reminder
            // to the document.
            var target = "comFolderId=&comDocumentId=" + id;
            Api.Json(Api.Post(_service, AC("SaveNote?" + target), _admin, new { noteInformation = new { MemoText = "note" } }));
            Api.Json(Api.Post(_service, AC("SaveNotification?" + target), _admin, new
            {
                notificationInformation = new { MemoText = "notification", EventStartDate = DateTimeOffset.UtcNow, Participants = new[] { (string)Api.MasterScalar(_service, "SELECT Sid FROM MstUser WHERE UserName = 'admin'") } }
            }));
            Api.Json(Api.Post(_service, AC("SaveReminder?" + target), _admin, new { reminderInformation = new { MemoText = "reminder", RemindOn = DateTimeOffset.UtcNow.AddDays(1) } }));
            // The document is deleted first, and the purge then runs on the deleted document.
            NoContent(PostC("DeleteComDocuments", new { comDocumentIds = id.ToString() }));

            NoContent(PostC("PurgeDocument", new { comDocumentId = id.ToString() }));
            // Each string is a table plus its key column, completed with " = @d". The assertion
            // message names the table that still has rows.
            foreach (var rows in new[] { "ComDocument WHERE Id", "ComDocumentDeleted WHERE Id", "ComDocumentVersion WHERE ComDocumentId", "ComDocumentAttribute WHERE ComDocumentId",
                "ComDocumentDeletionPoint WHERE ComDocumentId", "ComNote WHERE ComDocumentId", "ComNotification WHERE ComDocumentId", "ComReminder WHERE ComDocumentId" })
                Assert.True(0 == Convert.ToInt32(Scalar("SELECT COUNT(*) FROM " + rows + " = @d", ("@d", id))), rows);
            // The purge audit entry still refers to the document id after the document row is
            // gone.
            Assert.Equal(1, Audits(id, PurgedDocument));
        }

        [Fact]
        public void ArchivedDocumentMovesItsContentToTheArchiveDatabase()
        {
            // The company's open archive database, made as the admin screen makes one when there is none yet.
            if (Convert.ToInt32(Scalar("SELECT COUNT(*) FROM ComArchiveDatabase WHERE RecordState = 1")) == 0)
                Api.Json(Api.Save(_service, _admin, "company/" + _company, Api.Entity("ComArchiveDatabase:#AppModel.Company", "Added",
                    new Dictionary<string, object> { ["Id"] = -1, ["RecordState"] = 1, ["CreationDateTime"] = DateTimeOffset.UtcNow }, "Id")));
            // The block above creates an open archive database (RecordState 1) only when none
            // exists, so repeated runs reuse one.
            var content = Random(6000);
            var (id, _) = Api.Upload(_service, _admin, Api.Unique("Archive") + @"\ledger.bin", content);

            // The archive call answers 204; the document is then found archived, gets the
            // "ARCHIVED" status attribute and one audit entry.
            NoContent(PostC("ArchiveComDocuments", new { comDocumentIds = id.ToString() }));
            Assert.True(ArchivingTests.Archived(_service, id));
            Assert.Equal("ARCHIVED", Attribute(id, "DOCUMENT STATUS"));
            Assert.Equal(1, Audits(id, ArchivedDocument));
            // The content is read back through the archive helper and must equal the upload byte
            // for byte.
            Assert.Equal(content, ArchivingTests.Download(_service, _company, id, _admin));

            // A document that is not there is not reported archived.
            Assert.Equal(HttpStatusCode.BadRequest, PostC("ArchiveComDocuments", new { comDocumentIds = "999999999" }).StatusCode);
        }
    }
}
