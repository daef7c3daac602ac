/*
 * Serves read-only GET lookups of company entities by id, by parent id or by attribute name, all
 * read from _repository without change tracking. Most actions return an IQueryable that is not run
 * here, so the caller's enumeration executes it. The class, category and missing-values actions
 * run their queries at once and build new objects. The document, pseudo-document and notes actions
 * first load the document or folder and ask ComFolderQueryHelper.GetAllowedOperations for the
 * caller's operations on that folder. They give an empty result unless ContentView is among those
 * operations. Each action passes any exception it catches to
 * ExceptionHelper.ThrowHttpResponseException and throws what that returns.
 */
using System;
using System.Web.Http;
using Breeze.WebApi2;
using AppModel;
using AppUow.Company;
using AppUow.Helpers;
using AppModel.Company;
using AppApi.Helpers;
using AppApi.Providers;
using Microsoft.AspNet.Identity;

using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Claims;


namespace AppApi.Controllers
{
    public partial class CompanyController : ApiController
    {
        #region ComDocumentClass

        /// <summary>
        /// Loads the class with its attributes, then copies each row into a new ComDocumentClass so
        /// IsUsed can be filled in. An unknown id gives an empty list.
        /// </summary>
        [HttpGet]
        public List<ComDocumentClass> GetComDocumentClass_ById(long comDocumentClassId)
        {
            try
            {
                var qry = _repository.ComDocumentClasses.AsNoTracking().Include("ComDocumentClassAttributes").Where(a => a.Id == comDocumentClassId);
                var docClasses = qry.ToList();

                // True when any document, in any folder, refers to this class. It depends only on
                // the argument, so it is computed once and every row of the result gets the same
                // value.
                var isUsed = _repository.ComDocuments.Any(p => p.ComDocumentClassId == comDocumentClassId);

                // The copies take the loaded attribute and document collections as they are. Only
                // IsUsed differs from the loaded entity.
                var result = docClasses.Select(a => new ComDocumentClass
                {
                    Id = a.Id,
                    Name = a.Name,
                    ComDocumentClassAttributes = a.ComDocumentClassAttributes,
                    ComDocuments = a.ComDocuments,
                    ActionOnModification = a.ActionOnModification,
                    AutoTimeStamp = a.AutoTimeStamp,
                    IsUsed = isUsed,
                    ToBeDeleted = a.ToBeDeleted
                }).ToList();

                return result;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        #endregion

        #region ComDocument


        /// <summary>
        /// Collects the folder path, dates, size and the attachment, note and reminder flags of one
        /// document into a DocumentMissingValues.
        /// </summary>
        [HttpGet]
        public DocumentMissingValues GetComDocumentSearchMissingValues_ById(long comDocumentId)
        {
            try
            {
                // FirstOrDefault runs the query now. An unknown id leaves qryDocument null, so the
                // first member access below throws and the catch turns that into an HTTP error.
                var qryDocument = _repository.ComDocuments.AsNoTracking().Include("ComFolder").Include("ComDocumentAttributes").FirstOrDefault(q => q.Id == comDocumentId);

                var folderPath = qryDocument.ComFolder.NamePath;
                // Only reminders that are not dismissed and whose ComDocumentId equals this
                // document's id set the flag.
                var hasReminders = qryDocument.ComReminders.Any(q => q.ComDocumentId != null && q.ComDocumentId == qryDocument.Id && q.IsDismissed == false  );

                // DocumentSize is nullable and .Value throws when it is null, which also ends in
                // the catch.
                var documentMissingValues = new DocumentMissingValues
                {
                    FolderPath = folderPath,
                    CreationDateTime = qryDocument.CreatedDatetime,
                    ModificationDateTime = qryDocument.ModificationDateTime,
                    HasAttachments = qryDocument.HasAttachments,
                    DocumentSize = qryDocument.DocumentSize.Value,
                    HasNotes = qryDocument.HasNotes,
                    UploadDateTime = qryDocument.UploadedDatetime,
                    HasReminders = hasReminders
                };

                return documentMissingValues;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        #endregion


        #region ComNote

        [HttpGet]
        public IQueryable<ComNote> GetComNote_ById(long comNoteId)
        {
            try
            {
                // Returns the note with its folder, its document and that document's folder. The
                // query runs when the caller enumerates it, after this method has returned, so
                // errors raised then do not pass through this catch.
                var qry = _repository.ComNotes.AsNoTracking()
                    .Include("ComFolder")
                    .Include("ComDocument")
                    .Include("ComDocument.ComFolder")
                    .Where(a => a.Id == comNoteId);

                return qry;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }


        #endregion
        #region ComUserSettings

        [HttpGet]
        public IQueryable<ComUserSetting> GetComUserSetting_ById(String comUserSid)
        {
            try
            {
                string userSid = User.Identity.GetUserId();

                // Both conditions must hold, so a comUserSid other than the caller's own yields an
                // empty result rather than another user's settings.
                var qry = _repository.comUserSettings.AsNoTracking().Where(a => a.ComUserSid == comUserSid && a.ComUserSid == userSid);

                return qry;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }


        #endregion

        #region ComDocument


        /// <summary>
        /// Rights come from the document's folder. A missing document throws
        /// DOCUMENT_DOES_NOT_EXIST, which the catch converts, and a caller without ContentView on
        /// that folder gets an empty queryable instead of an error.
        /// </summary>
        [HttpGet]
        public IQueryable<ComDocument> GetComDocument_ById(long id)
        {

            try
            {
                string userSid = User.Identity.GetUserId();
                var document = _repository.ComDocuments.AsNoTracking().FirstOrDefault(p => p.Id == id);
                if (document == null) throw new Exception("DOCUMENT_DOES_NOT_EXIST");

                var operationIds = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, document.ComFolderId, userSid);
                if (!operationIds.Contains((long)FolderOperationsEnum.ContentView))
                {
                    return new List<ComDocument>().AsQueryable();
                }

                // Only after the check is the document read again, this time with its attributes,
                // extension and task participants.
                var qry = _repository.ComDocuments.AsNoTracking().Include("ComDocumentAttributes").Include("ComDocumentExtension").Include("ComTaskParticipants").Where(a => a.Id == id);

                return qry;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }


        #endregion

        #region ComTask

        /// <summary>
        /// An existence check runs first. A missing task gives an empty in-memory queryable, and an
        /// existing one gives a new database query with the same filter.
        /// </summary>
        [HttpGet]
        public IQueryable<ComTask> GetComTask_ById(long id)
        {
            try
            {
                string userSid = User.Identity.GetUserId();
                var task = _repository.ComTasks.AsNoTracking().FirstOrDefault(p => p.Id == id);
                if (task != null)
                {
                    var qry = _repository.ComTasks.AsNoTracking().Where(a => a.Id == id);
                    return qry;
                }

                return new List<ComTask>().AsQueryable();
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }


        #endregion

        #region PseudoComDocument

        /// <summary>
        /// Builds a flat PseudoComDocument2 view of one document after the same folder ContentView
        /// check used by GetComDocument_ById.
        /// </summary>
        [HttpGet]
        public IQueryable<PseudoComDocument2> GetPseudoComDocument2_ById(long id)
        {
            try
            {
                string userSid = User.Identity.GetUserId();

                var document = _repository.ComDocuments.AsNoTracking().FirstOrDefault(p => p.Id == id);
                if (document == null) throw new Exception("DOCUMENT_DOES_NOT_EXIST");
                var operationIds = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, document.ComFolderId, userSid);
                if (!operationIds.Contains((long)FolderOperationsEnum.ContentView))
                {
                    return new List<PseudoComDocument2>().AsQueryable();
                }

                var qryDocument = _repository.ComDocuments.AsNoTracking().Include("ComDocumentClass").Where(a => a.Id == id);
                // First runs now and throws when no attribute has exactly this name, and the catch
                // turns that into an HTTP error. Only the found attribute's Id is used, captured
                // by the projection below.
                var attributeCheckoutLocation = _repository.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT CHECKOUT LOCATION");

                // The projection is translated to SQL and runs on enumeration. CheckoutLocation is
                // the StringValue of the document's first attribute row for the checkout location
                // attribute. HasNotes is true for any note of the document, and HasReminders only
                // for reminders not yet dismissed.
                var qry = qryDocument
                    .Select(
                        comDocument =>
                            new PseudoComDocument2
                            {
                                ParentDocumentId = comDocument.ParentDocumentId,
                                Id = comDocument.Id,
                                Name = comDocument.Name,
                                ComExtensionId = comDocument.ComDocumentExtensionId,
                                ObjectState = comDocument.ObjectState,
                                FolderId = comDocument.ComFolderId,
                                FolderPath = comDocument.ComFolder.NamePath,
                                ComDocumentClassId = comDocument.ComDocumentClassId,
                                ActionOnModification = comDocument.ComDocumentClass.ActionOnModification,
                                UploadedBy = comDocument.UploadedBy,
                                LockType = comDocument.LockType,
                                LockedBy = comDocument.LockedBy,
                                LockingDate = comDocument.LockingDate,
                                CheckoutLocation = comDocument.ComDocumentAttributes.FirstOrDefault(p => p.ComAttributeId == attributeCheckoutLocation.Id).StringValue,
                                UploadDateTime = comDocument.UploadedDatetime.Value,
                                CreationDateTime = comDocument.CreatedDatetime,
                                ModifiedBy = comDocument.ModifiedBy,
                                ModificationDateTime = comDocument.ModificationDateTime,
                                HasAttachments = comDocument.HasAttachments,
                                DocumentSize = comDocument.DocumentSize.Value,
                                HasNotes = comDocument.ComNotes.Any(q => q.ComDocumentId == comDocument.Id),
                                HasReminders = comDocument.ComReminders.Any(q => q.ComDocumentId == comDocument.Id && q.IsDismissed == false),
                            });
                return qry;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }




        #endregion

        #region ComDocumentAttribute

        [HttpGet]
        public IQueryable<ComDocumentAttribute> GetComDocumentAttribute_By_AttributeName(long comDocumentId, string attributeName)
        {
            try
            {
                // The name is matched through the joined ComAttribute, so every attribute row of
                // this document whose attribute carries exactly this name is returned.
                var qry = _repository.ComDocumentAttributes.AsNoTracking().Include("ComAttribute").Where(a => a.ComDocumentId == comDocumentId && a.ComAttribute.Name == attributeName);

                return qry;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }


        #endregion

        #region Notes
        /// <summary>
        /// The folder must exist; otherwise an exception whose message is the
        /// VeltevikExceptionFolderDoesNotExist enum name is thrown and converted by the catch. The
        /// ContentView check applies to this folder itself, and a denied caller gets an empty
        /// queryable.
        /// </summary>
        [HttpGet]
        public IQueryable<ComNote> GetComNotes_ByComFolderId(long comFolderId)
        {
            try
            {
                string userSid = User.Identity.GetUserId();

                var folder = _repository.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == comFolderId);
                if (folder == null) throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());

                var operationIds = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, comFolderId, userSid);
                if (!operationIds.Contains((long)FolderOperationsEnum.ContentView))
                {
                    return new List<ComNote>().AsQueryable();
                }

                // Only notes attached directly to the folder through ComFolderId are returned.
                var qry = _repository.ComNotes.AsNoTracking().Where(a => a.ComFolderId == comFolderId);
                return qry;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }


        [HttpGet]
        public IQueryable<ComDocumentVersion> GetComDocumentVersions_ByComDocumentId(long comDocumentId)
        {
            try
            {
                string userSid = User.Identity.GetUserId();
                // Returns every version of the document, each with its creating user loaded.
                var qry = _repository.ComDocumentVersions.Include("CreatedByComUser").AsNoTracking()
                    .Where(p => p.ComDocumentId == comDocumentId);

                return qry;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        /// <summary>
        /// Returns the task note with this id as a query, which is empty when the id is unknown.
        /// </summary>
        [HttpGet]
        public IQueryable<ComTaskNote> GetComTaskNote_ById(long comTaskNoteId)
        {
            try
            {
                string userSid = User.Identity.GetUserId();
                var qry = _repository.ComTaskNotes.AsNoTracking()
                    .Where(p => p.Id == comTaskNoteId);

                return qry;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        [HttpGet]
        public IQueryable<ComNote> GetComNotes_ByComDocumentId(long comDocumentId)
        {
            try
            {
                string userSid = User.Identity.GetUserId();

                var document = _repository.ComDocuments.AsNoTracking().FirstOrDefault(p => p.Id == comDocumentId);
                if (document == null) throw new Exception("DOCUMENT_DOES_NOT_EXIST");

                // Rights come from the folder that holds the document, as in GetComDocument_ById.
                var operationIds = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, document.ComFolderId, userSid);
                if (!operationIds.Contains((long)FolderOperationsEnum.ContentView))
                {
                    return new List<ComNote>().AsQueryable();
                }

                // Only notes whose ComDocumentId is this document are returned, not notes on its
                // folder.
                var qry = _repository.ComNotes.AsNoTracking().Where(a => a.ComDocumentId == comDocumentId);

                return qry;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }


        #endregion

        #region ComFolderAttribute

        [HttpGet]
        public IQueryable<ComFolderAttribute> GetComFolderAttributes_ByComFolderId(long comFolderId)
        {
            try
            {
                // Returns the folder's attribute rows as a query, with no rights check on the
                // folder.
                var qry = _repository.ComFolderAttributes.AsNoTracking().Where(a => a.ComFolderId == comFolderId);
                return qry;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }


        #endregion

        #region ComDocumentAttribute


        [HttpGet]
        public IQueryable<ComDocumentAttribute> GetComDocumentAttributes_ByComDocumentId(long comDocumentId)
        {
            try
            {
                // Returns all attribute rows of the document, without loading their ComAttribute.
                var qry = _repository.ComDocumentAttributes.AsNoTracking().Where(a => a.ComDocumentId == comDocumentId);

                return qry;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }


        #endregion

        #region ComFolderCategory

        /// <summary>
        /// Works like GetComDocumentClass_ById: the category is loaded with its attributes and
        /// template folders, and each row is copied so IsUsed can be set.
        /// </summary>
        [HttpGet]
        public List<ComFolderCategory> GetComFolderCategory_ById(long comFolderCategoryId)
        {
            try
            {
                var qry = _repository.ComFolderCategories.AsNoTracking()
                    .Include("ComFolderCategoryAttributes")
                    .Include("ComTemplateFolders")
                    .Where(a => a.Id == comFolderCategoryId);

                var folderCategories = qry.ToList();

                // True when any folder uses this category. It is computed once, so every row gets
                // the same value.
                var result =    _repository.ComFolders.Any(p => p.ComFolderCategoryId == comFolderCategoryId);

                var folderCategories2 = folderCategories.Select(a => new ComFolderCategory
                {
                    Id = a.Id,
                    Name = a.Name,
                    ComIconId = a.ComIconId,
                    ComFolderCategoryAttributes = a.ComFolderCategoryAttributes,
                    ComTemplateFolders = a.ComTemplateFolders,
                    AutoTimeStamp = a.AutoTimeStamp,
                    IsActive = a.IsActive,
                    ComExternalApplicationCd = a.ComExternalApplicationCd,
                    IsUsed = result,
                    ToBeDeleted = a.ToBeDeleted,
                    IsBuiltIn = a.IsBuiltIn,
                    IsAvailableForManualSelection = a.IsAvailableForManualSelection
                }).ToList();
                return folderCategories2;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        #endregion

        #region ComAttribute

        [HttpGet]
        public IQueryable<ComAttribute> GetAllComAttributes()
        {
            try
            {
                // Select(a => a) leaves the set unchanged, so the whole table is returned as an
                // unfiltered query.
                var qry = _repository.ComAttributes.AsNoTracking().Select(a => a);

                return qry;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }


        #endregion

        #region ComUserGroup


        [HttpGet]
        public IQueryable<ComUserGroup> GetAllComUserGroups()
        {
            try
            {
                // Like GetAllComAttributes, this returns the whole table as an unfiltered query.
                var qry = _repository.ComUserGroups.AsNoTracking().Select(a => a);

                return qry;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }


        #endregion

        #region ComUserRole


        [HttpGet]
        public IQueryable<ComUserRole> GetAllComUserRoles()
        {
            try
            {
                // Returns the whole role table as an unfiltered query.
                var qry = _repository.ComUserRoles.AsNoTracking().Select(a => a);

                return qry;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }


        #endregion

        #region ComExternalApplication


        [HttpGet]
        public IQueryable<ComExternalApplication> GetAllComExternalApplications()
        {
            try
            {
                // Returns the whole external application table as an unfiltered query.
                var qry = _repository.ComExternalApplications.AsNoTracking().Select(a => a);

                return qry;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        #endregion

        #region ComExternalApplicationWindowsFolder

        /// <summary>
        /// Get all external application windows folders.
        /// </summary>
        /// <returns>Entity Collection</returns>
        public IQueryable<ComExternalApplicationWindowsFolder> GetAllComExternalApplicationWindowsFolders()
        {
            // This action has no HttpGet attribute. Web API still treats a public action whose
            // name starts with Get as a GET action by convention.
            try
            {
                var qry = _repository.ComExternalApplicationWindowsFolders.AsNoTracking().Select(a => a);

                return qry;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }


        #endregion

    }
}
