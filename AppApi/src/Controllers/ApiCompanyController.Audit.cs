/*
 * Serves a newest-first page of audit entries, each paired with its actor's user name, narrowed to
 * one document, one folder or one actor, and decides whether the current user may see a folder.
 * GetAuditEntryList calls IsCurrentFolderAccessible before filtering by a document or folder, and
 * answers 404 when it returns false. Access holds when the user, directly or through an active
 * group, has any role on the folder or on a folder linked to it in ComFolderLines.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Web.Http;
using AppApi.Helpers;
using AppApi.Providers;
using AppUow.Company;
using Breeze.WebApi2;
using Microsoft.AspNet.Identity;

namespace AppApi.Controllers
{
    public partial class ApiCompanyController : ApiController
    {
        /// <summary>
        /// Pages hold 20 entries and skip counts entries, so skip 40 returns the 41st to 60th
        /// newest.
        /// </summary>
        public IHttpActionResult GetAuditEntryList(string comActorSid, long? comFolderId, long? comDocumentId, int skip)
        {
            try
            {
                var currentUserSid = User.Identity.GetUserId();
                var setAudit = _repository.ComAuditEntries.AsNoTracking().Select(x => x);
                // A document id wins over a folder id, which wins over an actor sid; with none
                // given, every entry is paged.
                if (comDocumentId != null)
                {
                    // The document's entries are shown to a user who may see its folder; a hidden folder
                    // gets the same 404 as a missing one, as in the other actions.
                    var documentFolderId = _repository.ComDocuments.AsNoTracking().Where(p => p.Id == (long)comDocumentId).Select(p => (long?)p.ComFolderId).FirstOrDefault();
                    // The cast to long? makes a missing document come back as null rather than 0.
                    if (documentFolderId == null || !IsCurrentFolderAccessible((long)documentFolderId))
                        return NotFound();
                    setAudit = setAudit.Where(p => p.AuditObjectDocumentId != null && p.AuditObjectDocumentId == (long)comDocumentId).Select(x => x);
                }
                else if (comFolderId != null)
                {
                    if (!IsCurrentFolderAccessible((long)comFolderId))
                        return NotFound();
                    // An entry matches if the folder sits in any of its three folder columns.
                    setAudit = setAudit.Where(p => (p.AuditObjectFolderId != null && p.AuditObjectFolderId == (long)comFolderId) || (p.AuditObjectFolderId2 != null && p.AuditObjectFolderId2 == (long)comFolderId) || (p.AuditObjectFolderId3 != null && p.AuditObjectFolderId3 == (long)comFolderId)).Select(x => x);
                }
                else if (comActorSid != null)
                    setAudit = setAudit.Where(p => p.ActorSid == comActorSid).Select(x => x);

                // The inner join drops entries whose ActorSid has no matching user. This LINQ
                // query is deferred, so it runs only when the result is enumerated.
                var execQueryList = setAudit
                                    .Join(_repository.ComUsers, x => x.ActorSid, y => y.Sid, (x, y) => new { x, y })
                                    .OrderByDescending(x => x.x.Id)
                                    .Select(x => new { ComAuditEntry = x.x, x.y.UserName })
                                    .Skip(skip).Take(20);
                var queryResult = new { ComAuditEntries = execQueryList };

                return Ok(queryResult);
            }
            catch (Exception e)
            {
                // HttpResponseExceptions pass through unchanged; any other error goes through
                // ExceptionHelper.
                if (e is HttpResponseException)
                    throw;
                throw ExceptionHelper.ThrowHttpResponseException(e);
            }
        }

        public bool IsCurrentFolderAccessible(long comFolderId)
        {
            var currentFolder = _repository.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == comFolderId);
            // An unknown folder counts as inaccessible, which the caller turns into 404.
            if (currentFolder == null)
                return false;
            var currentFolderIdPathWithoutIt = currentFolder.IdPath;
            // The trailing separator is cut before splitting, so an IdPath of "1\5\9\" gives [1,
            // 5, 9]; a non-numeric segment makes long.Parse throw.
            var currentFolderIdParents = currentFolderIdPathWithoutIt.Substring(0, currentFolderIdPathWithoutIt.Length - 1).Split('\\').Select(long.Parse).ToList();
            var userSid = User.Identity.GetUserId();
            // Only groups in the Active record state grant access.
            var setGroups = _repository.ComUserGroups.AsNoTracking().Where(f2 => f2.ComUserSid == userSid && f2.ComGroup.RecordState == (int)AppModel.GroupRecordStatesEnum.Active).Select(f2 => f2.ComGroup.Id);
            // Folders linked under this one, plus those linked above it; the second arm skips
            // lines whose parent is this folder itself, so such a line is picked up by the first
            // arm only.
            var setChildcurrent = (_repository.Context.ComFolders.AsNoTracking()
                                        .Join(_repository.Context.ComFolderLines.AsNoTracking(), x => x.Id, a => a.ChildFolderId, (x, a) => new { x, a })
                                        .Where(x => x.a.ParentFolderId == currentFolder.Id)
                                        .Select(x => x.x))
                                   .Concat
                                   (
                                        _repository.Context.ComFolders.AsNoTracking()
                                        .Join(_repository.Context.ComFolderLines.AsNoTracking(), x => x.Id, a => a.ParentFolderId, (x, a) => new { x, a })
                                        .Where(x => x.a.ChildFolderId == currentFolder.Id && x.a.ParentFolderId != currentFolder.Id)
                                        .Select(x => x.x)
                                   );

            // Any role row counts; its kind is never checked.
            var setUserFolderRoleLeft = setChildcurrent.Join(_repository.ComUserFolderRoles.AsNoTracking().Where(p => p.ComUserSid == userSid), x => x.Id, y => y.ComFolderId, (x, y) => y);
            var setGroupFolderRoleLeft = setChildcurrent.Join(_repository.ComGroupFolderRoles.AsNoTracking().Where(p => setGroups.Any(q => q == p.ComGroupId)), x => x.Id, y => y.ComFolderId, (x, y) => y);

            var setUserFolderRoleRight = setUserFolderRoleLeft.Join(_repository.Context.ComFolders, y => y.ComFolderId, z => z.Id, (y, z) => new { ComFolderId = y.ComFolderId, IdPath = z.IdPath });
            var setGroupFolderRoleRight = setGroupFolderRoleLeft.Join(_repository.Context.ComFolders, y => y.ComFolderId, z => z.Id, (y, z) => new { ComFolderId = y.ComFolderId, IdPath = z.IdPath });
            // Concat keeps duplicates, which is harmless because only the existence of a row is
            // tested.
            return setUserFolderRoleRight.Any() || setGroupFolderRoleRight.Any();
        }

    }

}
