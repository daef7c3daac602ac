/*
 * Returns a viewable preview of one document version, choosing its source by document class,
 * extension, archive state and whether the requested version is the latest. Initialize binds the
 * repository to the company database. Get resolves the version, checks folder access and switches
 * to the archive connection if needed. It then takes one of these paths: it renders task HTML,
 * streams raw text or HTML, streams a stored preview, or builds a preview from the raw content in
 * a per-request working folder. In one path it also writes the generated preview back to the blob
 * table. Generated files live under the ServerWorkingFolder setting, and that folder is handed to
 * FileHttpResponseMessage.
 */
using AppApi.Helpers;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web;
using AppApi.Models;
using AppUow.Master;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.IO;
using AppUow.Company;
using AppModel.Company;
using AppUow.Helpers;
using AppUow.Archive;
using System.Data.SqlClient;
using Breeze.ContextProvider;

namespace AppApi.Controllers
{
    [Authorize]
    public class DownloadDocumentPreviewController : ApiController
    {
        /// <summary>
        /// A controller-scoped repository with no database until Initialize calls SetDatabase.
        /// Every query in Get goes through it, except reads that use conStr.
        /// </summary>
        private readonly CompanyRepository _repository = new CompanyRepository();

        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);

            long companyId = Convert.ToInt64(base.RequestContext.RouteData.Values["companyId"]);
            string dbName = null;
            using (var mdb = new MasterDbContext())
            {
                // Rejects unknown and Offline companies with 400. The doubled AsNoTracking has the
                // same effect as a single call.
                dbName = mdb.MstCompanies.AsNoTracking().AsNoTracking().FirstOrDefault(p => p.Id == companyId && p.RecordState != (int)AppModel.CompanyRecordStatesEnum.Offline)?.Database;
                if (dbName == null)
                {
                    var errResp = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "SPECIFIED_COMPANY_IS_NOT_LIVE");
                    throw new HttpResponseException(errResp);
                }
            }
            _repository.SetDatabase(dbName);
        }

        [HttpGet]
        public HttpResponseMessage Get(long other, double timespanoffset)
        {
            FileDownloadModel fileDownloadModel;
            string errorMessage = null;
            // Starts as the company database and changes only for archived documents. Every
            // GetDocumentContent and GetDocumentPreview call below reads through it.
            var conStr = _repository.Context.Database.Connection.ConnectionString;
            // FirstOrDefault gives null when no version has this id, and the next line
            // dereferences the result.
            var documentVersion = _repository.Context.ComDocumentVersions
                .AsNoTracking()
                .Include("ComDocument")
                .Include("ComDocument.ComDocumentAttributes")
                .Include("ComDocument.ComDocumentAttributes.ComAttribute")
                .FirstOrDefault(p => p.Id == other);

            var comDocument = documentVersion.ComDocument;
            // The folder-level view check runs before anything is read from either database.
            DocumentUploadDownloadHelper.CheckContentView(_repository, comDocument.ComFolderId);

            // The archive location attribute's StringValue names the archive database. Only the
            // connection string of the new context is kept, for the helper calls below.
            if (comDocument.ObjectState == (int)AppModel.ObjectStatesEnum.Archived)
            {
                var arcLoc = comDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "DOCUMENT ARCHIVE LOCATION");
                var arcDb = new ArchiveDbContext();
                arcDb.ChangeDatabase(arcLoc.StringValue);
                conStr = arcDb.Database.Connection.ConnectionString;
            }

            // Reloads the owning document, this time tracked, with all its versions, its class and
            // its extension. These drive the branch choice below.
            var document = _repository.Context.ComDocuments.Include("ComDocumentVersions")
                .Include("ComDocumentClass")
                .Include("ComDocumentExtension")
                .First(p => p.Id == comDocument.Id);

            // Picks the highest DocumentVersion number. For example, with versions 1, 2 and 3 and
            // a request for version 2, this is version 3, and the request counts as an older
            // version.
            var lastVersionDocument = document.ComDocumentVersions.OrderByDescending(p => p.DocumentVersion).First();

            // Task-class documents are never read from blob storage. Their preview is HTML
            // rendered by GetTaskContent and written to task.html in a fresh GUID folder.
            if (document.ComDocumentClass.ActionOnModification == (int)AppModel.ActionOnModificationEnum.Task)
            {
                var taskContent = _repository.GetTaskContent(document, true, timespanoffset);
                byte[] bytes = Encoding.UTF8.GetBytes(taskContent);
                // Each request gets its own GUID subfolder of the configured working folder, so
                // concurrent previews do not overwrite each other's files.
                var tempFolder = RegistryHelper.GetSettingValue("ServerWorkingFolder");
                var tempGuid = Guid.NewGuid().ToString();
                var workingFolder = Path.Combine(tempFolder, tempGuid);
                Directory.CreateDirectory(workingFolder);
                var tempFile = Path.Combine(workingFolder, "task.html");
                var fs = new FileStream(tempFile, FileMode.Create);
                fs.Write(bytes, 0, bytes.Length);
                // The stream is rewound after writing so that StreamContent reads the file from
                // its start. No Content-Length header is set on this path.
                fs.Seek(0, SeekOrigin.Begin);

                // The working folder path is passed to FileHttpResponseMessage together with the
                // file stream.
                var fmException = new FileHttpResponseMessage(workingFolder);
                fmException.Content = new StreamContent(fs);
                return fmException;

            }
            else if (string.Equals(document.ComDocumentExtension.Name.ToLower(), ".txt".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                string.Equals(document.ComDocumentExtension.Name.ToLower(), ".html".ToLower(), StringComparison.OrdinalIgnoreCase))
            {
                // Plain text and HTML need no conversion, so the raw content is streamed exactly
                // as in the content download. False gives 404, and an error message is passed into
                // FileHttpResponseMessage.
                if (!DocumentUploadDownloadHelper.GetDocumentContent(_repository, conStr, other, timespanoffset, null, out fileDownloadModel, out errorMessage))
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound, "Invalid ID");
                }
                else
                {
                    if (errorMessage == null)
                    {
                        System.Web.HttpContext.Current.Response.AddHeader("Content-Length", fileDownloadModel.ContentLength.ToString());
                        System.Web.HttpContext.Current.Response.BufferOutput = false;
                        var response = new HttpResponseMessage(HttpStatusCode.OK);
                        response.Content = new StreamContent(fileDownloadModel.Content);
                        return response;
                    }
                    else
                    {
                        var fmException = new FileHttpResponseMessage(errorMessage);
                        fmException.Content = new StreamContent(fileDownloadModel.Content);
                        return fmException;
                    }
                }
            }
            else
            {
                // Archived documents, and versions older than the latest, are handled here. For
                // example, requesting version 2 while version 3 exists takes this branch.
                if (comDocument.ObjectState == (int)AppModel.ObjectStatesEnum.Archived
                    || lastVersionDocument.DocumentVersion > documentVersion.DocumentVersion)
                {
                    // Extensions here are converted on demand and the result is not stored. The
                    // ToLower calls plus OrdinalIgnoreCase make ".PDF" match ".pdf". Other
                    // extensions fall through to the stored preview.
                    if (string.Equals(document.ComDocumentExtension.Name.ToLower(), ".msg".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".pdf".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".docx".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".doc".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".rtf".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".xlsx".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".xls".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".ods".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".xps".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".bmp".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".jpg".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".jpeg".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".png".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".emf".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".wmf".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".tif".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".tiff".ToLower(), StringComparison.OrdinalIgnoreCase)
                        )
                    {
                        // Fetches the raw content first, because the preview is built from a real
                        // file on disk. False gives 404.
                        if (!DocumentUploadDownloadHelper.GetDocumentContent(_repository, conStr, other, timespanoffset, null, out fileDownloadModel, out errorMessage))
                        {
                            return Request.CreateResponse(HttpStatusCode.NotFound, "Invalid ID");
                        }
                        else
                        {
                            var tempFolder = RegistryHelper.GetSettingValue("ServerWorkingFolder");
                            var tempGuid = Guid.NewGuid().ToString();
                            var workingFolder = Path.Combine(tempFolder, tempGuid);
                            Directory.CreateDirectory(workingFolder);
                            // GetCleanFileName turns the document name into the file name inside
                            // the GUID folder, and that file receives the raw content.
                            var tempFile = Path.Combine(workingFolder, CompanyRepository.GetCleanFileName(comDocument.Name));

                            // Long paths are shortened by cutting the name before its last dot, so
                            // the extension survives and the whole path becomes 259 characters.
                            if (tempFile.Length > 259)
                            {
                                var lastDotIndex = tempFile.LastIndexOf(".");
                                if (lastDotIndex > -1)
                                {
                                    var extension = tempFile.Substring(lastDotIndex);
                                    var fileName = tempFile.Substring(0, tempFile.Length - extension.Length);

                                    if(fileName.Length > 259 - extension.Length)
                                    {
                                        // Example: a 300-character path ending in ".docx" has a
                                        // 295-character part before the dot. That is more than
                                        // 254, so it is cut to 254 characters and the extension is
                                        // added back, for 259 in total. A path with no dot is left
                                        // as it is.
                                        tempFile = fileName.Substring(0, 259 - extension.Length) + extension;
                                    }     
                                }
                            }

                            // The file is closed before GeneratePreview opens it by path.
                            var fs = new FileStream(tempFile, FileMode.Create);
                            fileDownloadModel.Content.CopyTo(fs);
                            fs.Close();

                            List<string> emlFileList = new List<string>();
                            List<string> msgFileList = new List<string>();

                            var pdfWorkingFolder = Path.Combine(workingFolder, Guid.NewGuid().ToString());
                            Directory.CreateDirectory(pdfWorkingFolder);
                            // The lists start empty and are passed along with a separate GUID
                            // subfolder inside the working folder. The generated preview comes
                            // back as a byte array.
                            var pdfContent = DocumentHelper.GeneratePreview(tempFile, pdfWorkingFolder, emlFileList, msgFileList);
                            
                            // The header uses the generated bytes' length, not the original
                            // content length.
                            System.Web.HttpContext.Current.Response.AddHeader("Content-Length", pdfContent.Length.ToString());
                            System.Web.HttpContext.Current.Response.BufferOutput = false;
 
                            // FileMode.Create truncates the source file, so the raw content is
                            // replaced by the preview bytes. The stream is then rewound so
                            // StreamContent sends it from the start.
                            var tmpFStream = new FileStream(tempFile, FileMode.Create);
                            tmpFStream.Write(pdfContent, 0, pdfContent.Length);
                            tmpFStream.Flush();
                            tmpFStream.Seek(0, SeekOrigin.Begin); 

                            // Passes the outer working folder, which also contains the preview
                            // subfolder, to FileHttpResponseMessage along with the stream.
                            var result = new FileHttpResponseMessage(workingFolder);
                            result.Content = new StreamContent(tmpFStream);
                            return result;
                        }
                    }

                    else
                    {
                        // For extensions outside the list, archived or older versions serve
                        // whatever GetDocumentPreview finds through conStr. False gives 404.
                        if (!DocumentUploadDownloadHelper.GetDocumentPreview(conStr, other, out fileDownloadModel))
                        {
                            return Request.CreateResponse(HttpStatusCode.NotFound, "Invalid ID");
                        }
                        else
                        {
                            System.Web.HttpContext.Current.Response.AddHeader("Content-Length", fileDownloadModel.ContentLength.ToString());
                            System.Web.HttpContext.Current.Response.BufferOutput = false;
                            var response = new HttpResponseMessage(HttpStatusCode.OK);
                            response.Content = new StreamContent(fileDownloadModel.Content);
                            return response;
                        }
                    }
                }
                else
                {
                    // This is the latest version of a document that is not archived. For the
                    // listed extensions, a stored preview is tried first and one is generated only
                    // when it is empty.
                    if (string.Equals(document.ComDocumentExtension.Name.ToLower(), ".msg".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".pdf".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".docx".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".doc".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".rtf".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".xlsx".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".xls".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".ods".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".xps".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".bmp".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".jpg".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".jpeg".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".png".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".emf".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".wmf".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".tif".ToLower(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(document.ComDocumentExtension.Name.ToLower(), ".tiff".ToLower(), StringComparison.OrdinalIgnoreCase)
                        )
                    {
                        // When no stored preview can be read, this path answers 200 with an empty
                        // body and Content-Length 0, unlike the 404 used elsewhere.
                        if (!DocumentUploadDownloadHelper.GetDocumentPreview(conStr, other, out fileDownloadModel))
                        {
                            System.Web.HttpContext.Current.Response.AddHeader("Content-Length", "0");
                            System.Web.HttpContext.Current.Response.BufferOutput = false;
                            var errResponse = new HttpResponseMessage(HttpStatusCode.OK);
                            
                            return errResponse;
                        }
                        else
                        {
                            // A zero length means no preview has been stored yet. The preview is
                            // built from the raw content and saved, so later calls take the
                            // stored-preview branch below.
                            if (fileDownloadModel.ContentLength == 0)
                            {
                                // The raw content is written to disk under the same 259-character
                                // path rule as the older-version branch.
                                if (!DocumentUploadDownloadHelper.GetDocumentContent(_repository, conStr, other, timespanoffset, null, out fileDownloadModel, out errorMessage))
                                {
                                    return Request.CreateResponse(HttpStatusCode.NotFound, "Invalid ID");
                                }
                                else
                                {
                                    var tempFolder = RegistryHelper.GetSettingValue("ServerWorkingFolder");
                                    var tempGuid = Guid.NewGuid().ToString();
                                    var workingFolder = Path.Combine(tempFolder, tempGuid);
                                    Directory.CreateDirectory(workingFolder);

                                    var tempFile = Path.Combine(workingFolder, CompanyRepository.GetCleanFileName(comDocument.Name));

                                    if (tempFile.Length > 259)
                                    {
                                        var lastDotIndex = tempFile.LastIndexOf(".");
                                        if (lastDotIndex > -1)
                                        {
                                            var extension = tempFile.Substring(lastDotIndex);
                                            var fileName = tempFile.Substring(0, tempFile.Length - extension.Length);

                                            if (fileName.Length > 259 - extension.Length)
                                            {
                                                tempFile = fileName.Substring(0, 259 - extension.Length) + extension;
                                            }
                                        }
                                    }

                                    var fs = new FileStream(tempFile, FileMode.Create);
                                    fileDownloadModel.Content.CopyTo(fs);
                                    fs.Close();

                                    List<string> emlFileList = new List<string>();
                                    List<string> msgFileList = new List<string>();

                                    var pdfWorkingFolder = Path.Combine(workingFolder, Guid.NewGuid().ToString());
                                    Directory.CreateDirectory(pdfWorkingFolder);
                                    // Produces the preview bytes that are both stored in the
                                    // database and returned to the caller.
                                    var pdfContent = DocumentHelper.GeneratePreview(tempFile, pdfWorkingFolder, emlFileList, msgFileList);

                                    // This branch is reached only for documents that are not
                                    // archived, so the company context used here points at the
                                    // same database as conStr.
                                    var sql = @"UPDATE ComDocumentVersionBlob
                                    SET DocumentPreview = @previewContent
                                    WHERE id = @id;";
                                    using (FileStream stream = new FileStream(tempFile, FileMode.Open))
                                    {
                                        List<SqlParameter> parameters = new List<SqlParameter>();
                                        // The row is keyed by the latest version's id. That is the
                                        // requested version here, because the older-version case
                                        // was routed away above. The bytes are sent as SQL
                                        // parameters, not embedded in the statement text.
                                        parameters.Add(new SqlParameter("@id", lastVersionDocument.Id));
                                        parameters.Add(new SqlParameter("@previewContent", pdfContent));
                                        _repository.Context.Database.ExecuteSqlCommand(sql, parameters.ToArray());
                                    }

                                    // Hands the document and the two lists, as left by
                                    // GeneratePreview, to the attribute sync helper once the
                                    // preview is saved.
                                    DataHelper.SyncComDocumentAttributesOverwriteForOldDocuments(_repository, comDocument, emlFileList, msgFileList);

                                    // As in the older-version branch, the source file is
                                    // overwritten with the preview bytes and rewound. The outer
                                    // working folder goes to FileHttpResponseMessage.
                                    System.Web.HttpContext.Current.Response.AddHeader("Content-Length", pdfContent.Length.ToString());
                                    System.Web.HttpContext.Current.Response.BufferOutput = false;
                                    var tmpFStream = new FileStream(tempFile, FileMode.Create);
                                    tmpFStream.Write(pdfContent, 0, pdfContent.Length);
                                    tmpFStream.Flush();
                                    tmpFStream.Seek(0, SeekOrigin.Begin);
                                    var result = new FileHttpResponseMessage(workingFolder);
                                    result.Content = new StreamContent(tmpFStream);
                                    return result;
                                }
                            }
                            else
                            {
                                // A stored preview already exists, so it is streamed directly with
                                // its own length and buffering off.
                                System.Web.HttpContext.Current.Response.AddHeader("Content-Length", fileDownloadModel.ContentLength.ToString());
                                System.Web.HttpContext.Current.Response.BufferOutput = false;
                                var response = new HttpResponseMessage(HttpStatusCode.OK);
                                response.Content = new StreamContent(fileDownloadModel.Content);
                                return response;
                            }

                        }
                    }
                    else
                    {
                        // For other extensions on the latest version, the stored preview is served
                        // as-is, and a failed lookup gives 404.
                        if (!DocumentUploadDownloadHelper.GetDocumentPreview(conStr, other, out fileDownloadModel))
                        {
                            return Request.CreateResponse(HttpStatusCode.NotFound, "Invalid ID");
                        }
                        else
                        {
                            System.Web.HttpContext.Current.Response.AddHeader("Content-Length", fileDownloadModel.ContentLength.ToString());
                            System.Web.HttpContext.Current.Response.BufferOutput = false;
                            var response = new HttpResponseMessage(HttpStatusCode.OK);
                            response.Content = new StreamContent(fileDownloadModel.Content);
                            return response;
                        }
                    }
                }

            }
        }

    }
}
