/*
 * Streams stored document bytes out of the ComDocumentVersionBlob table and, for checkouts,
 * records a lock on the document. The latest-version methods load the document through the Entity
 * Framework context. When the document is archived they switch to the archive database's
 * connection string, then pick the highest DocumentVersion and pass its id to the low-level
 * readers. Those readers open their own SqlConnection and return a FileDownloadModel whose Content
 * stream wraps the still-open reader, so the caller consumes and closes it. Task-class documents
 * are instead rendered to HTML and served from a file in a fresh folder under the server working
 * folder.
 */
namespace AppApi.Helpers
{
    using AppApi.Models;
    using AppModel;
    using AppModel.Company;
    using AppUow.Archive;
    using AppUow.Company;
    using AppUow.Helpers;
    using Breeze.ContextProvider.EF6;
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Web;
    using Microsoft.AspNet.Identity;

    public static class DocumentUploadDownloadHelper
    {
        #region "02.02-SQL-FUNCTIONS: UPLOAD/DOWNLOAD"

        /// <summary>
        /// Refuses the signed-in user a document of a folder they may not view (ContentView). A null folder (no such
        /// document) is left to the caller's own not-found answer.
        /// </summary>
        public static void CheckContentView(CompanyRepository repository, long? comFolderId)
        {
            // Looks up the operations the current user id may perform on the folder and requires
            // ContentView among them; the BadRequest response built by ExceptionHelper carries the
            // enum name as its reason phrase.
            if (comFolderId != null && !ComFolderQueryHelper.GetAllowedOperations(repository.Context, comFolderId.Value, HttpContext.Current.User.Identity.GetUserId()).Contains((long)FolderOperationsEnum.ContentView))
                throw ExceptionHelper.ThrowHttpResponseException(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
        }

        /// <summary>CheckContentView on the folder of the document with this id.</summary>
        public static void CheckDocumentContentView(CompanyRepository repository, long comDocumentId) =>
            CheckContentView(repository, repository.Context.ComDocuments.AsNoTracking().Where(p => p.Id == comDocumentId).Select(p => (long?)p.ComFolderId).FirstOrDefault());

        /// <summary>
        /// Returns false with a null file when no blob row has this id. Otherwise it returns true,
        /// with ContentLength from DATALENGTH and Content streaming column 1, the preview, straight
        /// from the reader, with no code prefix and an empty file name. Any exception releases what
        /// was opened so far and is rethrown.
        /// </summary>
        public static bool GetDocumentPreview(string connectionString, long comDocumentVersionId, out FileDownloadModel file)
        {
            SqlConnection sqlConnection = null;
            SqlDataReader sqlReader = null;
            Stream stream = null;
            SqlCommand command = null;

            try
            {
                sqlConnection = new SqlConnection(connectionString);
                sqlConnection.Open();

                // The length is selected before the blob because the reader is sequential: column
                // 0 must be read before column 1 is streamed.
                command = new SqlCommand("SELECT " +
                        "DATALENGTH (DocumentPreview) as content_length," +
                        "DocumentPreview " +
                    "FROM ComDocumentVersionBlob " +
                    "WHERE Id = @id;", sqlConnection);

                var param = new SqlParameter("id", SqlDbType.BigInt);
                param.Value = comDocumentVersionId;
                command.Parameters.Add(param);

                // SequentialAccess lets the blob be read in pieces instead of buffered whole;
                // CloseConnection ties the connection to the reader, so closing the reader closes
                // the connection.
                sqlReader = command.ExecuteReader(CommandBehavior.SingleResult | CommandBehavior.SingleRow | CommandBehavior.SequentialAccess | CommandBehavior.CloseConnection);

                if (!sqlReader.Read())
                {
                    // No row: disposing the reader also closes the connection because of
                    // CloseConnection.
                    sqlReader.Dispose();
                    sqlReader = null;
                    file = null;
                    return false;
                }

                var fileSize = sqlReader.GetInt64(0); //Store the file size in a variable
                // On success the reader, and through it the open connection, is handed to the
                // stream and not closed here.
                stream = new SqlStreamDownload(sqlReader, 1, null);
                file = new FileDownloadModel { FileName = "", ContentLength = fileSize, Content = stream };
                return true;
            }
            catch (Exception)
            {
                // Cleanup runs in reverse order of creation, and each step is guarded because the
                // failure may have come before that object existed.
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                }

                if (sqlReader != null && !sqlReader.IsClosed)
                {
                    sqlReader.Close();
                }

                if (sqlReader != null)
                {
                    sqlReader.Dispose();
                    sqlReader = null;
                }

                if (command != null)
                {
                    command.Dispose();
                    command = null;
                }

                if (sqlConnection != null)
                {
                    // Still open here when the failure came before a reader took over the
                    // connection.
                    if (sqlConnection.State == ConnectionState.Open)
                    {
                        sqlConnection.Close();
                    }

                    sqlConnection.Dispose();
                    sqlConnection = null;
                }

                // throw; rethrows the original exception with its stack trace.
                throw;
            }
            finally
            {
                if (command != null)
                {
                    command.Dispose();
                    command = null;
                }

                // Only the locals are cleared; the reader and connection now belong to the
                // returned stream or were already released in the catch.
                stream = null;
                sqlReader = null;
                sqlConnection = null;
            }
        }

        /// <summary>
        /// Returns content for one version. Task-class documents come back as rendered HTML in a
        /// temporary file, with tempDirectory set to its folder. Other documents stream
        /// DocumentContent from the blob table, preceded by code when code is not null, with
        /// tempDirectory null. False, with file and tempDirectory null, means no blob row.
        /// </summary>
        public static bool GetDocumentContent(CompanyRepository repository, string connectionString, long comDocumentVersionId, double timespanoffset, string code, out FileDownloadModel file, out string tempDirectory)
        {
            SqlConnection sqlConnection = null;
            SqlDataReader sqlReader = null;
            Stream stream = null;
            SqlCommand command = null;

            try
            {
                var comDocumentVersion = ((IQueryable<ComDocumentVersion>)repository.Context.ComDocumentVersions.AsNoTracking())
                .FirstOrDefault(p => p.Id == comDocumentVersionId);

                // The document's class decides which of the two paths below is taken; First throws
                // when the document row is absent.
                var comDocument = ((IQueryable<ComDocument>)repository.Context.ComDocuments.Include("ComDocumentClass"))
                .First(p => p.Id == comDocumentVersion.ComDocumentId);

                //IF IS A TASK
                if (comDocument.ComDocumentClass.ActionOnModification == (int)ActionOnModificationEnum.Task)
                {
                    var fileContent = repository.GetTaskContent(comDocument, true, timespanoffset);
                    // The rendered task is encoded as UTF-8, and ContentLength is the byte count,
                    // not the string length.
                    var bytes = Encoding.UTF8.GetBytes(fileContent);
                    var serverWorkingFolder = RegistryHelper.GetSettingValue("ServerWorkingFolder");

                    //Create a directory and file in the server working folder to store one unique file
                    tempDirectory = Path.Combine(serverWorkingFolder, Guid.NewGuid().ToString());
                    Directory.CreateDirectory(tempDirectory);
                    // The fixed name task.html cannot clash between calls because each call gets
                    // its own GUID-named folder.
                    var destinyFile = Path.Combine(tempDirectory, "task.html");

                    //Create and attach stream to file created and return it to the caller
                    var fileStream = new FileStream(destinyFile, FileMode.Create);
                    fileStream.Write(bytes, 0, bytes.Length);
                    // Rewinds after writing so the caller reads the HTML from its first byte; the
                    // FileStream is left open for the caller.
                    fileStream.Seek(0, SeekOrigin.Begin);

                    //Construct file information and respond
                    file = new FileDownloadModel { FileName = "", ContentLength = bytes.Length, Content = fileStream };
                    return true;
                }

                //IF IS A FILE
                sqlConnection = new SqlConnection(connectionString);
                sqlConnection.Open();

                // Same query shape as the preview reader, but it reads the DocumentContent column.
                command = new SqlCommand("SELECT\r\n" +
                    "DATALENGTH (DocumentContent) as content_length,\r\n" +
                    "DocumentContent\r\n" +
                    "FROM ComDocumentVersionBlob\r\n" +
                    "WHERE Id = @id;", sqlConnection);

                var param = new SqlParameter("id", SqlDbType.BigInt);
                param.Value = comDocumentVersionId;
                command.Parameters.Add(param);

                //Execute the command without creating a buffer. With it, the file is streamed to the client
                sqlReader = command.ExecuteReader(CommandBehavior.SingleResult | CommandBehavior.SingleRow | CommandBehavior.SequentialAccess | CommandBehavior.CloseConnection);

                if (!sqlReader.Read())
                {
                    sqlReader.Dispose();
                    sqlReader = null;
                    file = null;
                    tempDirectory = null;
                    return false;
                }

                var fileSize = sqlReader.GetInt64(0); //Store the file size in a variable
                // The stream delivers the code's ASCII bytes before the blob, and ContentLength counts both.
                stream = new SqlStreamDownload(sqlReader, 1, code);
                var creationDateTime = comDocument.CreatedDatetime;
                var modificationDateTime = comDocument.ModificationDateTime;

                // Example: a 1,000-byte blob with a 59-character code gives ContentLength 1,059.
                file = new FileDownloadModel
                {
                    FileName = "",
                    ContentLength = fileSize + (code?.Length ?? 0),
                    Content = stream,
                    CreationDateTime = creationDateTime.Value,
                    ModificationDateTime = modificationDateTime.Value,
                    DocumentLatestVersionId = comDocumentVersionId
                };

                // Only the task path hands back a directory.
                tempDirectory = null;
                return true;
            }
            catch (Exception)
            {
                // Same reverse-order cleanup as in GetDocumentPreview, then the exception is
                // rethrown.
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                }

                if (sqlReader != null && !sqlReader.IsClosed)
                {
                    sqlReader.Close();
                }

                if (sqlReader != null)
                {
                    sqlReader.Dispose();
                    sqlReader = null;
                }

                if (command != null)
                {
                    command.Dispose();
                    command = null;
                }

                if (sqlConnection != null)
                {
                    if (sqlConnection.State == ConnectionState.Open)
                    {
                        sqlConnection.Close();
                    }

                    sqlConnection.Dispose();
                    sqlConnection = null;
                }

                throw;
            }
            finally
            {
                // Clears the locals only; on success the open reader belongs to the returned
                // stream.
                stream = null;
                sqlReader = null;
                sqlConnection = null;
            }
        }

        /// <summary>
        /// Resolves the newest version of a document and streams its preview, throwing
        /// DOCUMENT_NOT_FOUND or DOCUMENTVERSIONS_NOT_FOUND when there is nothing to read.
        /// </summary>
        public static bool GetDocumentLatestPreview(CompanyRepository repository, long comDocumentId, out FileDownloadModel file)
        {
            //Get Database ConnectionString
            string connectionString = repository.Context.Database.Connection.ConnectionString;

            //Retrieve comDocument object
            var comDocument = ((IQueryable<ComDocument>)repository.Context.ComDocuments.Include("ComDocumentVersions"))
                .FirstOrDefault(p => p.Id == comDocumentId);

            if (comDocument == null)
                throw new Exception("DOCUMENT_NOT_FOUND");

            if (comDocument.ComDocumentVersions == null || comDocument.ComDocumentVersions.Count == 0)
                throw new Exception("DOCUMENTVERSIONS_NOT_FOUND");

            //If document is archived, point it to the archive database
            if (comDocument.ObjectState == (int)ObjectStatesEnum.Archived)
            {
                // The archive location attribute's string value is passed to ChangeDatabase to
                // retarget a fresh ArchiveDbContext, whose connection string then replaces the
                // company one for the blob read.
                var documentArchiveLocation = comDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "DOCUMENT ARCHIVE LOCATION");
                var archiveDbContext = new ArchiveDbContext();
                ConnectionTools.ChangeDatabase(archiveDbContext, documentArchiveLocation.StringValue, "", "", "", false, "CompanyConnectionString");
                connectionString = archiveDbContext.Database.Connection.ConnectionString;
            }

            //GET DOCUMENT BINARY
            var comDocumentVersion = comDocument.ComDocumentVersions.OrderByDescending(p => p.DocumentVersion).FirstOrDefault();
            // Example: versions 1, 2 and 3 yield the id of version 3, since they are ordered by
            // DocumentVersion descending.
            GetDocumentPreview(connectionString, comDocumentVersion.Id, out file);

            return true;
        }

        /// <summary>
        /// Streams the newest version's content. For any access type other than Readonly it also
        /// checks out the document: it refuses when a lock type is already recorded. Then, inside a
        /// transaction, it writes checkout location, lock type, locked-by and locking date to the
        /// named attributes and to the matching ComDocument properties.
        /// </summary>
        public static bool GetDocumentLatestContent(CompanyRepository repository, string checkoutLocation, long comDocumentId, string requiredAccessType, string userSid, string userName, double timespanoffset, string code, out FileDownloadModel file, out string tempDirectory)
        {
            //Get Database ConnectionString
            string connectionString = repository.Context.Database.Connection.ConnectionString;
            //Retrieve comDocument object
            var comDocument = ((IQueryable<ComDocument>)repository.Context.ComDocuments
                .Include("ComDocumentExtension")
                .Include("ComDocumentVersions")
                .Include("ComDocumentAttributes")
                .Include("ComDocumentAttributes.ComAttribute"))
                .First(p => p.Id == comDocumentId);

            //If document is archived, point it to the archive database
            if (comDocument.ObjectState == (int)ObjectStatesEnum.Archived)
            {
                var documentArchiveLocation = comDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "DOCUMENT ARCHIVE LOCATION");
                ArchiveDbContext archiveDbContext = new ArchiveDbContext();
                ConnectionTools.ChangeDatabase(archiveDbContext, documentArchiveLocation.StringValue, "", "", "", false, "CompanyConnectionString");
                connectionString = archiveDbContext.Database.Connection.ConnectionString;
            }

            //Validations
            if ((comDocument.ObjectState == (int)ObjectStatesEnum.Archived) || (comDocument.ObjectState == (int)ObjectStatesEnum.None))
            {
                // Archived documents, and documents in state None, can only be opened read-only.
                if ((requiredAccessType != RequiredAccessTypesEnum.Readonly.ToString()))
                    throw new Exception("REQUIRED_ACCESS_CANNOT_BE_GRANTED");
            }

            //IF AN OPERATION IS MORE LIMITED THAN 'Open'
            if (requiredAccessType != RequiredAccessTypesEnum.Readonly.ToString())
            {
                //Only check for existent lock if the required access type is not 'Open'
                var comDocumentAttributeLockType = comDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "DOCUMENT LOCK TYPE");

                // Any non-null lock type counts as an existing lock, so a second checkout is
                // refused.
                if (comDocumentAttributeLockType.StringValue != null)
                    throw new Exception("DOCUMENT_ALREADY_LOCKED");
            }

            //GET DOCUMENT VERSION
            var comDocumentVersion = comDocument.ComDocumentVersions.OrderByDescending(p => p.DocumentVersion).First();

            // Read-only access takes no lock and no transaction, and code is passed through
            // unchanged.
            if (requiredAccessType == RequiredAccessTypesEnum.Readonly.ToString())
            {
                // As in the checkout path below, a missing blob row returns false.
                return GetDocumentContent(repository, connectionString, comDocumentVersion.Id, timespanoffset, code, out file, out tempDirectory);
            }

            //SINCE IT IS TO CHECKOUT THE FILE, BEGIN A TRANSACTION FOR ISOLATION
            using (var transaction = repository.Context.Database.BeginTransaction())
            {
                //GET ALL COMDOCUMENTATTRIBUTES OBJECTS TO SET
                var comDocumentAttributeLocation = comDocumentVersion.ComDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "DOCUMENT CHECKOUT LOCATION");
                // Each of the four attributes must exist on the document, since First throws
                // otherwise.
                var comDocumentAttributeLockedBy = comDocumentVersion.ComDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "DOCUMENT LOCKED BY");
                var comDocumentAttributeLockingDate = comDocumentVersion.ComDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "DOCUMENT LOCKING DATE");
                var comDocumentAttributeLockType = comDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "DOCUMENT LOCK TYPE");

                //SET ALL VALUES
                comDocumentAttributeLocation.StringValue = checkoutLocation;
                comDocumentAttributeLockType.StringValue = requiredAccessType;
                comDocument.LockType = requiredAccessType;
                comDocumentAttributeLockedBy.StringValue = CompanyRepository.GetCleanValue(userName);
                comDocument.LockedBy = CompanyRepository.GetCleanValue(userName);
                comDocumentAttributeLockingDate.DateTimeValue = DateTimeOffset.UtcNow;
                comDocument.LockingDate = DateTimeOffset.UtcNow;

                //ADD CODE TO THE STREAMREADER
                if (code != null)
                {
                    var createdDatetime = comDocument.CreatedDatetime;
                    var modificationDateTime = comDocument.ModificationDateTime;
                    // Prepends a header separated by '>': user SID, document id, version id,
                    // extension name, creation and modification times, then the caller's code.
                    // DateTimeOffset.DateTime has unspecified kind, so the round-trip format
                    // writes the clock time without an offset.
                    code = ">" + userSid + ">" + comDocument.Id.ToString() + ">" + comDocumentVersion.Id.ToString() + ">" + comDocument.ComDocumentExtension.Name + ">" + createdDatetime.Value.DateTime.ToString("o", CultureInfo.InvariantCulture) + ">" + modificationDateTime.Value.DateTime.ToString("o", CultureInfo.InvariantCulture) + ">" + code;
                    // The length prefix counts the string before the prefix is added. A
                    // 57-character header becomes "57" plus that header, 59 characters in all, and
                    // ContentLength later adds those 59.
                    code = code.Length.ToString() + code;
                }

                // The lock is saved only when the blob row is found; returning false disposes the
                // transaction before SaveChanges, so no lock is written.
                if (!GetDocumentContent(repository, connectionString, comDocumentVersion.Id, timespanoffset, code, out file, out tempDirectory))
                    return false;
                // SaveChanges runs inside the open transaction and Commit makes the lock durable;
                // the content stream was opened on a separate SqlConnection and is not part of
                // this transaction.
                repository.Context.SaveChanges();
                transaction.Commit();
                return true;
            }
        }

        #endregion
    }
}
