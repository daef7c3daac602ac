using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Xunit;

namespace AppApi.Tests
{
    /// <summary>
    /// Archiving of all companies (breeze/master/0/StartArchiving2): a live document that has outlived its class's
    /// LifeSpan (minutes, as the admin screen stores it) moves into the company's open archive database and still
    /// downloads; a younger one stays live.
    /// </summary>
    [Collection("WebService")]
    public class ArchivingTests
    {
        private readonly WebService _service;

        public ArchivingTests(WebService service) => _service = service;

        /// <summary>
        /// A document uploaded through the web form into the shared company in a class with a LifeSpan of 30 minutes,
        /// its upload set back by <paramref name="age"/>. The company's archive database is made first, as the admin
        /// screen makes one (a ComArchiveDatabase added through the company save).
        /// </summary>
        internal static (long company, long document, byte[] content) Document(WebService service, string admin, TimeSpan age)
        {
            var (company, database) = Api.Company(service);
            using (var db = Api.Open(service, database))
            {
                if (Convert.ToInt32(Api.Scalar(db, "SELECT COUNT(*) FROM ComArchiveDatabase WHERE RecordState = 1")) == 0)
                    Api.Json(Api.Save(service, admin, "company/" + company, Api.Entity("ComArchiveDatabase:#AppModel.Company", "Added",
                        new Dictionary<string, object> { ["Id"] = -1, ["RecordState"] = 1, ["CreationDateTime"] = DateTimeOffset.UtcNow }, "Id")));
                if (Api.Scalar(db, "SELECT Id FROM ComDocumentClass WHERE Name = 'Short-lived'") == null)
                    Api.Scalar(db, "INSERT INTO ComDocumentClass (Name, ActionOnModification, IsBuiltIn, IsActive, IsAvailableForManualSelection, LifeSpan) VALUES ('Short-lived', 0, 0, 1, 1, 30)");

                var name = Api.Unique("due") + ".txt";
                var content = Guid.NewGuid().ToByteArray();
                var classId = Convert.ToInt64(Api.Scalar(db, "SELECT Id FROM ComDocumentClass WHERE Name = 'Short-lived'"));
                var id = (long)Api.WebUpload(service, admin, classId, 1, name, "due", content)["ComDocument"]["Id"];
                Api.Scalar(db, "UPDATE ComDocument SET UploadedDatetime = @at WHERE Id = @id", ("@at", DateTimeOffset.UtcNow - age), ("@id", id));
                return (company, id, content);
            }
        }

        private static int Count(System.Data.SqlClient.SqlConnection db, string sql, params (string, object)[] parameters) =>
            Convert.ToInt32(Api.Scalar(db, sql, parameters));

        /// <summary>Whether the document is archived: its content gone from the company database into the archive database that its DOCUMENT ARCHIVE LOCATION names.</summary>
        internal static bool Archived(WebService service, long document)
        {
            using (var db = Api.Open(service, Api.Company(service).database))
            {
                if (Convert.ToInt32(Api.Scalar(db, "SELECT ObjectState FROM ComDocument WHERE Id = @id", ("@id", document))) != 2)
                    return false;
                Assert.Equal(1, Count(db, "SELECT COUNT(*) FROM ComDocumentArchived WHERE Id = @id", ("@id", document)));
                Assert.Equal(0, Count(db, "SELECT COUNT(*) FROM ComDocumentLive WHERE Id = @id", ("@id", document)));
                var version = Api.Scalar(db, "SELECT Id FROM ComDocumentVersion WHERE ComDocumentId = @id", ("@id", document));
                Assert.Equal(0, Count(db, "SELECT COUNT(*) FROM ComDocumentVersionBlob WHERE Id = @v", ("@v", version)));
                var archive = (string)Api.Scalar(db, "SELECT a.StringValue FROM ComDocumentAttribute a JOIN ComAttribute n ON n.Id = a.ComAttributeId " +
                    "WHERE n.Name = 'DOCUMENT ARCHIVE LOCATION' AND a.ComDocumentId = @id", ("@id", document));
                Assert.Equal(archive, Api.Scalar(db, "SELECT Database FROM ComArchiveDatabase WHERE RecordState = 1"));
                using (var archiveDb = Api.Open(service, archive))
                    Assert.Equal(1, Count(archiveDb, "SELECT COUNT(*) FROM ComDocumentVersionBlob WHERE Id = @v", ("@v", version)));
                return true;
            }
        }

        /// <summary>The document's content through the client's download (api/downloaddocumentcontent of its version) for the signed-in user.</summary>
        internal static byte[] Download(WebService service, long company, long document, string token)
        {
            long version;
            using (var db = Api.Open(service, Api.Company(service).database))
                version = Convert.ToInt64(Api.Scalar(db, "SELECT Id FROM ComDocumentVersion WHERE ComDocumentId = @id", ("@id", document)));
            var response = Api.Get(service, "api/downloaddocumentcontent/" + company + "/" + version + "?timespanoffset=0", token);
            Assert.True(response.IsSuccessStatusCode, response.StatusCode + ": " + response.Content.ReadAsStringAsync().Result);
            return response.Content.ReadAsByteArrayAsync().Result;
        }

        [Fact]
        public void StartArchiving2MovesDueDocumentsIntoTheArchiveDatabaseWhereTheyStillDownload()
        {
            var admin = Api.Admin(_service);
            var (company, due, content) = Document(_service, admin, TimeSpan.FromHours(1));
            var (_, young, _) = Document(_service, admin, TimeSpan.FromMinutes(10));

            Api.Json(Api.Post(_service, "breeze/master/0/StartArchiving2", admin, null));

            Assert.True(Archived(_service, due));
            Assert.False(Archived(_service, young));
            Assert.Equal(content, Download(_service, company, due, admin));
        }
    }
}
