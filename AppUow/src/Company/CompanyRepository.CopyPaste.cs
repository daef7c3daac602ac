/*
 * Copies a document or a whole folder tree to another folder within the company store, and
 * recomputes stored folder paths for child folders. CopyPaste handles a document by cloning its
 * record, its live marker, its chosen attributes, a first version and the content blob of the
 * source's latest version. It handles a folder by checking depth and loop rules, creating the new
 * folder with its paths, links, live marker and attributes, and then calling itself for each live
 * subfolder. Both branches write an audit entry through AddAuditEntry. populateChildFolder walks a
 * flat folder list depth-first, rebuilding IdPath, NamePath and Depth from each parent as stored
 * in the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using Breeze.ContextProvider.EF6;
using Microsoft.AspNet.Identity;
using AppModel;
using AppModel.Company;
using AppUow.Helpers;

namespace AppUow.Company
{
    public partial class CompanyRepository : EFContextProvider<CompanyDbContext>
    {
        #region Helper

        #region ComTemplateFolder

        /// <summary>
        /// Rewrites paths for every folder in the list that descends from the given parent. The
        /// parent is re-read untracked for each call, so each child's values come from what was
        /// last saved. Example: parent IdPath "1\4\", NamePath "Root\A\", Depth 1 and child Id 7
        /// named "B" gives "1\4\7\", "Root\A\B\" and Depth 2. The changes reach the database
        /// through SaveChanges only if the list's entities are tracked by Context.
        /// </summary>
        public void populateChildFolder(List<ComTemplateFolder> comTemplateFolderArray, ComTemplateFolder parentComTemplateFolder)
        {
            var parent = Context.ComTemplateFolders.AsNoTracking().Include("ComFolders")
                .First(p => p.Id == parentComTemplateFolder.Id);
            var comFolderArray = comTemplateFolderArray.Where(q => q.ParentFolderId == parentComTemplateFolder.Id).ToArray();
            foreach (var comTemplateFolder in comFolderArray)
            {
                comTemplateFolder.IdPath = parent.IdPath + comTemplateFolder.Id + "\\";
                comTemplateFolder.NamePath = parent.NamePath + comTemplateFolder.Name + "\\";
                comTemplateFolder.Depth = parent.Depth + 1;
                // Saving before recursing is what lets the nested call read this child's new paths
                // as its parent values.
                Context.SaveChanges();
                populateChildFolder(comTemplateFolderArray, comTemplateFolder);
            }
        }

        #endregion

        /// <summary>
        /// Copies one item into the live folder comNewLocationId; objectKind selects the document
        /// branch when it equals the File name, and any other value is treated as a folder. The con
        /// connection is used only to read the source blob, and ExecuteReader needs it open. Throws
        /// for missing or invalid source or target. Returns quietly if a document of the same name
        /// already exists in the target, or if a source folder is not live.
        /// </summary>
        public void CopyPaste(long comNewLocationId, string objectKind, long comItemId, SqlConnection con)
        {
            // These three are declared outside the try so the finally block can release whatever
            // is still open when an exception is thrown.
            Stream inputStream = null;
            SqlDataReader SqlReader = null;
            SqlCommand SqlCmd = null;
            try
            {
                if (objectKind == ObjectKindsEnum.File.ToString())
                {
                    // Joining with ComDocumentsLive limits the lookup to documents that have a
                    // live marker row.
                    var comItemDocumentQuery = Context.ComDocumentsLive.Where(p => p.Id == comItemId).Join(Context.ComDocuments, x => x.Id, y => y.Id, (x, y) => y);
                    var comItemDocument = comItemDocumentQuery.Include("ComFolder").FirstOrDefault();
                    if (comItemDocument == null)
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
                    }
                    var comFolderQuery = Context.ComFoldersLive.Where(p => p.Id == comNewLocationId).Join(Context.ComFolders, x => x.Id, y => y.Id, (x, y) => y);
                    var comParentFolder = comFolderQuery.FirstOrDefault();
                    if (comParentFolder == null)
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderCreationFailedParentFolderDoesNotExist.ToString());
                    }
                    // Documents may only be placed in folders of depth 3 or more; depths 0 to 2
                    // are rejected.
                    if (comParentFolder.Depth < 3)
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionMoveFailedTargetFolderIsNotValid.ToString());
                    }
                    var comUserSid = HttpContext.Current.User.Identity.GetUserId();
                    var comUserName = HttpContext.Current.User.Identity.GetUserName();
                    // Check whether the document is the same before addition. 
                    var comDocumentCheck = Context.ComDocuments.FirstOrDefault(q => q.ComFolderId == comNewLocationId && q.Name == comItemDocument.Name);
                    // The name check looks at all ComDocuments rows in the target, not only live
                    // ones, so a same-named non-live document also stops the copy.
                    if (comDocumentCheck != null)
                    {
                        return;
                    }
                    var comNewDocument = new ComDocument() { ComFolderId = comNewLocationId, ComDocumentClassId = comItemDocument.ComDocumentClassId, ComDocumentExtensionId = comItemDocument.ComDocumentExtensionId, Name = comItemDocument.Name, ObjectState = comItemDocument.ObjectState };
                    // Save the changes to generate the identifier.
                    Context.ComDocuments.Add(comNewDocument);
                    // The new document's Id is needed as the key for the live row, the attributes,
                    // the simple document and the version below.
                    Context.SaveChanges();
                    var comNewDocumentLive = new ComDocumentLive() { Id = comNewDocument.Id };
                    Context.ComDocumentsLive.Add(comNewDocumentLive);
                    var comDocumentAttributeArray = Context.ComDocumentAttributes.Where(p => p.ComDocumentId == comItemId).Include("ComAttribute").ToList();
                    // Description and size use First, so a source lacking either attribute makes
                    // the copy throw; type and the two dates use FirstOrDefault.
                    var attStringValue = comDocumentAttributeArray.First(p => p.ComAttribute.Name == "DOCUMENT DESCRIPTION");
                    var attStringValue2 = comDocumentAttributeArray.FirstOrDefault(p => p.ComAttribute.Name == "DOCUMENT TYPE");
                    var attDateValueCreation = comDocumentAttributeArray.FirstOrDefault(p => p.ComAttribute.Name == "DOCUMENT CREATION DATE");
                    var attDateValueModified = comDocumentAttributeArray.FirstOrDefault(p => p.ComAttribute.Name == "DOCUMENT MODIFICATION DATE");
                    var attIntegerValue = comDocumentAttributeArray.First(p => p.ComAttribute.Name == "DOCUMENT SIZE");
                    // Every email attachment and email id value is carried over, not just the
                    // first.
                    var emailAttachmentArray = comDocumentAttributeArray.Where(p => p.ComAttribute.Name == "EmailAttachment").Select(p => p.StringValue).ToList();
                    var emailIdArray = comDocumentAttributeArray.Where(p => p.ComAttribute.Name == "EmailId").Select(p => p.StringValue).ToList();
                    DataHelper.AddComDocumentDefaultAttributes(Context, comNewDocument, attStringValue.StringValue, attStringValue2?.StringValue, attIntegerValue.IntegerValue.Value, attDateValueCreation.DateTimeValue, attDateValueModified.DateTimeValue,
                        comUserSid, comUserName, emailAttachmentArray, emailIdArray, false); // This action saves the changes. OriginalCreationDate is set to false.
                    // Simple document.
                    var comSimpleDocument = new ComSimpleDocument() { Id = comNewDocument.Id };
                    Context.ComSimpleDocuments.Add(comSimpleDocument);
                    // Document version
                    var comNewDocumentVersion = new ComDocumentVersion() { ComDocumentId = comNewDocument.Id, DocumentVersion = 1, CreationDateTime = DateTimeOffset.UtcNow, CreatedByComUserSid = comUserSid };
                    Context.ComDocumentVersions.Add(comNewDocumentVersion);
                    Context.SaveChanges();
                    // Picks the source's highest DocumentVersion, so only the newest content is
                    // copied.
                    var comDocumentVersion = Context.ComDocumentVersions.OrderByDescending(p => p.DocumentVersion).First(p => p.ComDocumentId == comItemDocument.Id);
                    // Blob
                    SqlCmd = new SqlCommand("SELECT DATALENGTH (DocumentContent) as content_length, DocumentContent FROM ComDocumentVersionBlob WHERE Id = @id;", con);
                    var parameter = new SqlParameter("id", SqlDbType.BigInt) { Value = comDocumentVersion.Id };
                    SqlCmd.Parameters.Add(parameter);
                    // SequentialAccess lets the content column be read as a stream instead of
                    // being buffered whole, and SingleRow matches the single Id lookup.
                    SqlReader = SqlCmd.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult | CommandBehavior.SingleRow);
                    if (!SqlReader.Read())
                    {
                        SqlReader.Close();
                        SqlReader.Dispose();
                        SqlReader = null;
                        SqlCmd.Dispose();
                        SqlCmd = null;
                    }
                    inputStream = new SqlStreamDownload(SqlReader); // SqlBytes(maxValue); get the actual length from the database as it is possible that the actual length is different from what is entered in.
                    // The copied row gets an empty preview (0x) and only the content is
                    // transferred from the source.
                    var sqlCommand = "INSERT INTO ComDocumentVersionBlob (Id, DocumentPreview, DocumentContent) values (@id, 0x, @data);";
                    var sqlParameter = new List<SqlParameter>();
                    sqlParameter.Add(new SqlParameter("@id", comNewDocumentVersion.Id));
                    sqlParameter.Add(new SqlParameter("@data", SqlDbType.VarBinary, -1) { Value = inputStream });
                    // DoNotEnsureTransaction keeps EF from wrapping this insert in a transaction
                    // of its own.
                    Context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, sqlCommand, sqlParameter.ToArray());
                    // Each resource is nulled after release so the finally block does not close it
                    // a second time.
                    inputStream.Close();
                    inputStream.Dispose();
                    inputStream = null;
                    SqlReader.Close();
                    SqlReader.Dispose();
                    SqlReader = null;
                    SqlCmd.Dispose();
                    SqlCmd = null;
                    // Add the audit.
                    AddAuditEntry(Context.Database, ComActivityTypesEnum.CopyPasteContentToDifferentLocation, comUserSid, comUserName, auditObjectFolderId: comItemDocument.ComFolderId, objecttype: ObjectTypesEnum.Document, value: comItemDocument.ComFolder.NamePath + '?' + comItemDocument.ComFolder.IdPath,
                      auditObjectFolderId2: comParentFolder.Id, auditObjectDocumentId: comItemDocument.Id, auditObjectDocumentName: comItemDocument.Name, value1: comParentFolder.NamePath + '?' + comParentFolder.IdPath);
                    // Saves the remaining tracked changes once the audit entry is added.
                    Context.SaveChanges();
                    return;
                }
                else // FOLDER
                {
                    // Untracked queries here keep the source and target folders out of the change
                    // tracker, so later SaveChanges calls cannot modify them.
                    var comItemFolderQuery = Context.ComFoldersLive.AsNoTracking().Where(p => p.Id == comItemId).Join(Context.ComFolders.AsNoTracking(), x => x.Id, y => y.Id, (x, y) => y);
                    var comItemFolder = comItemFolderQuery.Include("SubFolders").FirstOrDefault();
                    if (comItemFolder == null)
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
                    }
                    // No-op.
                    if (comItemFolder.ObjectState != (int)ObjectStatesEnum.Live)
                    {
                        return;
                    }
                    var comFolderQuery = Context.ComFoldersLive.AsNoTracking().Where(p => p.Id == comNewLocationId).Join(Context.ComFolders.AsNoTracking(), x => x.Id, y => y.Id, (x, y) => y);
                    var comParentFolder = comFolderQuery.FirstOrDefault();
                    if (comParentFolder == null)
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderCreationFailedParentFolderDoesNotExist.ToString());
                    }
                    // Depth rules, traced from the checks: a root target is rejected; a depth 1
                    // target accepts items of depth 2; a depth 2 target accepts items of depth 3
                    // or more; a deeper target accepts items of depth 3 or more. Example: an item
                    // at depth 4 pasted into a depth 2 folder becomes a depth 3 folder.
                    if (comParentFolder.Depth == 0) // THROW ROOT
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionMoveFailedTargetFolderIsNotValid.ToString());
                    }
                    if (comParentFolder.Depth == 1 && comItemFolder.Depth == 1)  // THROW FOLDERS
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionMoveFailedTargetFolderIsNotValid.ToString());
                    }
                    if (comParentFolder.Depth == 1 && comItemFolder.Depth > 2)
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionMoveFailedTargetFolderIsNotValid.ToString());
                    }
                    if (comParentFolder.Depth == 2 && comItemFolder.Depth == 1)
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionMoveFailedTargetFolderIsNotValid.ToString());
                    }
                    if (comParentFolder.Depth == 2 && comItemFolder.Depth == 2)
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionMoveFailedTargetFolderIsNotValid.ToString());
                    }
                    if (comParentFolder.Depth > 2 && comItemFolder.Depth < 3) // THROW DOCUMENTS
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionMoveFailedTargetFolderIsNotValid.ToString());
                    }
                    // Rejects pasting a folder into itself or into one of its descendants.
                    // Example: item IdPath "1\5\" and target "1\5\9\" share the prefix, so the
                    // copy would recurse into its own output.
                    if (comParentFolder.IdPath.StartsWith(comItemFolder.IdPath))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionMoveFailedCausesLoop.ToString());
                    }
                    var comUserSid = HttpContext.Current.User.Identity.GetUserId();
                    var comUserName = HttpContext.Current.User.Identity.GetUserName();
                    var comNewFolder = new ComFolder();
                    comNewFolder.ParentFolderId = comNewLocationId;
                    long comFolderCategoryId = comItemFolder.ComFolderCategoryId;
                    int folderKind = comItemFolder.FolderKind;
                    // Only Attachment and Email categories carry over; any other source category
                    // is replaced by the Unclassified category and folder kind.
                    var comFolderCategoryArray = Context.ComFolderCategories.Where(p => p.Name == FolderKindsEnum.Attachment.ToString() || p.Name == FolderKindsEnum.Email.ToString());
                    if (comFolderCategoryArray.Select(p => p.Id).Contains(comItemFolder.ComFolderCategoryId) == false)
                    {
                        var comFolderCategory = Context.ComFolderCategories.First(p => p.Name == "Unclassified");
                        comFolderCategoryId = comFolderCategory.Id;
                        folderKind = (int)FolderKindsEnum.Unclassified;
                    }
                    comNewFolder.ComFolderCategoryId = comFolderCategoryId;
                    // A unique placeholder fills IdPath until the generated Id is known after the
                    // first save.
                    comNewFolder.IdPath = Guid.NewGuid().ToString(); // Initialise
                    comNewFolder.Name = comItemFolder.Name;
                    comNewFolder.ObjectState = comItemFolder.ObjectState;
                    comNewFolder.FolderKind = folderKind;
                    comNewFolder.ComIconId = comItemFolder.ComIconId;
                    comNewFolder.Depth = comParentFolder.Depth + 1;
                    comNewFolder.NamePath = comParentFolder.NamePath + comItemFolder.Name + "\\";
                    Context.ComFolders.Add(comNewFolder);
                    Context.SaveChanges(); // Database ID is generated here.
                    // The final IdPath is the parent's path plus the new Id and a trailing
                    // backslash, matching the format populateChildFolder builds.
                    comNewFolder.IdPath = comParentFolder.IdPath + comNewFolder.Id.ToString() + "\\";
                    Context.SaveChanges();
                    // Rebuild links.
                    ComFolderHelper.PopulateLinks(Context, comNewFolder.IdPath);
                    Context.SaveChanges();
                    var comNewFolderLive = new ComFolderLive() { Id = comNewFolder.Id };
                    Context.ComFoldersLive.Add(comNewFolderLive);
                    Context.SaveChanges();
                    ComFolderHelper.PopulateComFolderAttributes(Context, comNewFolder, DateTimeOffset.UtcNow, comUserSid, comUserName);
                    // Add the audit.
                    AddAuditEntry(Context.Database, ComActivityTypesEnum.CopyPasteContentToDifferentLocation, comUserSid, comUserName, auditObjectFolderId: comItemFolder.Id, objecttype: ObjectTypesEnum.Document, value: comItemFolder.NamePath + '?' + comItemFolder.IdPath,
                       auditObjectFolderId2: comParentFolder.Id, value1: comNewFolder.NamePath + '?' + comNewFolder.IdPath);
                    // SubFolders were loaded by the Include on the untracked source, so this walks
                    // the source tree rather than the new one. Each live child is copied under the
                    // new folder by a full recursive call, which re-checks the depth and loop
                    // rules at every level.
                    foreach (var comDirectory in comItemFolder.SubFolders)
                    {
                        if (comDirectory.ObjectState != (int)ObjectStatesEnum.Live)
                        {
                            continue;
                        }
                        CopyPaste(comNewFolder.Id, ObjectKindsEnum.Folder.ToString(), comDirectory.Id, con);
                    }
                    // Persists any changes still pending after the subfolder copies.
                    Context.SaveChanges();
                }
            }
            finally
            {
                // Whatever the document branch did not release, because an exception was thrown
                // midway, is released here. The folder branch never sets these variables.
                if (inputStream != null)
                {
                    inputStream.Close();
                    inputStream.Dispose();
                    inputStream = null;
                }
                if (SqlReader != null)
                {
                    // The reader may already be closed yet not nulled, so it is only closed when
                    // still open, and then disposed either way.
                    if (!SqlReader.IsClosed)
                    {
                        SqlReader.Close();
                    }
                }
                if (SqlReader != null)
                {
                    SqlReader.Dispose();
                    SqlReader = null;
                }
                if (SqlCmd != null)
                {
                    SqlCmd.Dispose();
                    SqlCmd = null;
                }
            }
        }        

        #endregion
    }
}
