/*
 * Two POST actions release the lock on a document, and the remaining GET actions return lookup
 * queries over company tables. Each release first checks the master database for a company row
 * that matches this connection's database name and is not read-only. It then finds the document
 * through the posted version id and nulls four named lock attributes along with the matching
 * document columns, all in one transaction. ReleaseComDocument2 lets the lock holder or an
 * administrative user kind release the lock and throws for anyone else, while ReleaseComDocument
 * quietly returns NoContent to anyone but the holder. Each GET returns an unexecuted IQueryable,
 * so errors raised while the query runs happen after the method's try/catch has been left.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;
using AppApi.Helpers;
using AppApi.Models;
using AppApi.Providers;
using AppModel;
using AppModel.Company;
using AppModel.Master;
using AppUow.Company;
using AppUow.Master;
using Breeze.WebApi2;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json.Linq;


namespace AppApi.Controllers
{
   public partial class CompanyController : ApiController
   {
      /// <summary>
      /// Releases the lock held on the document that owns the given version, failing with a
      /// permission error when the caller is neither the holder nor an administrative user kind.
      /// </summary>
      [HttpPost]
      public HttpResponseMessage ReleaseComDocument2(JObject inputValues)
      {
         string userId = User.Identity.GetUserId();
         string userName = User.Identity.GetUserName();

         // This is read before the try block, so a missing or non-numeric value raises its
         // exception without passing through ExceptionHelper.
         long comDocumentVersionId = inputValues["comDocumentVersionId"].Value<long>();



         try
         {
            #region check if company is live
            // A separate master context is used because the company registry lives outside the
            // company database that _repository is connected to.
            using (MasterDbContext context = new MasterDbContext())
            {
               // A company counts as live when a registry row names this connection's database and
               // its RecordState is anything but Readonly.
               var market = context.MstCompanies.FirstOrDefault(p =>
                  p.Database == _repository.Context.Database.Connection.Database
                  && p.RecordState != (int)CompanyRecordStatesEnum.Readonly);

               if (market == null)
               {
                  // This plain exception is caught below and passed through ExceptionHelper like
                  // every other failure in this method.
                  throw new Exception("Operation failed because company does not exist or is not live!");
               }
            }
            #endregion

            // Leaving this using block without Commit, whether by the early return or by an
            // exception, disposes the transaction and rolls it back, so no partial release is
            // stored.
            using (var trans = _repository.Context.Database.BeginTransaction())
            {
               // The version is only read to find its document, so it is loaded untracked; First
               // throws if the id does not exist.
               var comDocumentVersion = _repository.ComDocumentVersions.AsNoTracking().First(p => p.Id == comDocumentVersionId);

               // The document is tracked because its LockedBy, LockingDate and LockType columns
               // are cleared below and saved by SaveChanges.
               var comDocument = _repository.ComDocuments.First(q => q.Id == comDocumentVersion.ComDocumentId);

               // Lock attributes are found by the name of their ComAttribute, and First throws if
               // the document has no such attribute row.
               var a1 = _repository.ComDocumentAttributes.First(p =>
                p.ComDocumentId == comDocumentVersion.ComDocumentId
                && p.ComAttribute.Name == "DOCUMENT LOCKED BY");

               // A null or empty holder means the document is not locked, so NoContent is returned
               // with nothing changed; the following check lets the caller through when their
               // name, run through GetCleanValue, equals the holder, or when their user kind is
               // SystemAdministrator, CompanyAdministrator or BuiltIn.
               if (a1.StringValue == null || a1.StringValue == "")
               {
                  return new HttpResponseMessage(HttpStatusCode.NoContent);
               }
               else if (a1.StringValue != CompanyRepository.GetCleanValue(userName)
                        && _repository.GetLoggedInUser_UserKind() != UserKindsEnum.SystemAdministrator
                        && _repository.GetLoggedInUser_UserKind() != UserKindsEnum.CompanyAdministrator
                        && _repository.GetLoggedInUser_UserKind() != UserKindsEnum.BuiltIn
                   )
               {
                  // The exception message is the enum member's name, which ExceptionHelper turns
                  // into the HTTP error response.
                  throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
               }

               // The holder is kept both as an attribute value and as a document column, and both
               // are cleared so that they stay in agreement.
               a1.StringValue = null;
               comDocument.LockedBy = null;


               var a2 = _repository.ComDocumentAttributes.First(p =>
                p.ComDocumentId == comDocumentVersion.ComDocumentId
                && p.ComAttribute.Name == "DOCUMENT CHECKOUT LOCATION");

               // Checkout location is cleared only on the attribute; the document gets no matching
               // column update here.
               a2.StringValue = null;

               var a3 = _repository.ComDocumentAttributes.First(p =>
                p.ComDocumentId == comDocumentVersion.ComDocumentId
                && p.ComAttribute.Name == "DOCUMENT LOCKING DATE");

               // The locking date attribute holds its value in DateTimeValue rather than
               // StringValue, so that field is the one reset.
               a3.DateTimeValue = null;


               comDocument.LockingDate = null;


               var a4 = _repository.ComDocumentAttributes.First(p =>
                p.ComDocumentId == comDocumentVersion.ComDocumentId
                && p.ComAttribute.Name == "DOCUMENT LOCK TYPE");

               a4.StringValue = null;

               // Lock type is the last of the four attribute and column pairs; all four are nulled
               // before the single save.
               comDocument.LockType = null;


               // A single SaveChanges writes every attribute and document change, and Commit then
               // makes them permanent together.
               _repository.Context.SaveChanges();
               trans.Commit();
            }

            return new HttpResponseMessage(HttpStatusCode.NoContent);
         }
         catch (Exception ex)
         {
            // ThrowHttpResponseException returns the exception to throw, and the missing-company,
            // missing-row and permission failures all go through it.
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }

      /// <summary>
      /// Releases the lock only for its current holder; any other caller, administrators included,
      /// gets the same NoContent reply as success, and nothing changes.
      /// </summary>
      [HttpPost]
      public HttpResponseMessage ReleaseComDocument(JObject inputValues)
      {
         string userId = User.Identity.GetUserId();
         string userName = User.Identity.GetUserName();

         long comDocumentVersionId = inputValues["comDocumentVersionId"].Value<long>();




         try
         {
            #region check if company is live
            using (MasterDbContext context = new MasterDbContext())
            {
               var market = context.MstCompanies.FirstOrDefault(p =>
                  p.Database == _repository.Context.Database.Connection.Database
                  && p.RecordState != (int)CompanyRecordStatesEnum.Readonly);

               if (market == null)
               {
                  throw new Exception("Operation failed because company does not exist or is not live!");
               }
            }
            #endregion

            // The transaction scope, lookups and early returns behave as in ReleaseComDocument2; a
            // return before Commit rolls back with nothing saved.
            using (var trans = _repository.Context.Database.BeginTransaction())
            {
               var comDocumentVersion = _repository.ComDocumentVersions.AsNoTracking().First(p => p.Id == comDocumentVersionId);

               var comDocument = _repository.ComDocuments.First(q => q.Id == comDocumentVersion.ComDocumentId);

               var a1 = _repository.ComDocumentAttributes.First(p =>
                p.ComDocumentId == comDocumentVersion.ComDocumentId
                && p.ComAttribute.Name == "DOCUMENT LOCKED BY");

               // An unlocked document yields NoContent with no changes.
               if (a1.StringValue == null || a1.StringValue == "")
               {
                  return new HttpResponseMessage(HttpStatusCode.NoContent);
               }
               
               // There is no user-kind override here: a holder name that differs from the caller's
               // cleaned name simply ends the call with NoContent.
               if (a1.StringValue != CompanyRepository.GetCleanValue(userName)
                   )
               {
                  return new HttpResponseMessage(HttpStatusCode.NoContent);
               }

               // From here the same four attribute and column pairs as in ReleaseComDocument2 are
               // nulled, so a document released by either action ends up in the same state.
               a1.StringValue = null;
               comDocument.LockedBy = null;


               var a2 = _repository.ComDocumentAttributes.First(p =>
                p.ComDocumentId == comDocumentVersion.ComDocumentId
                && p.ComAttribute.Name == "DOCUMENT CHECKOUT LOCATION");

               a2.StringValue = null;

               var a3 = _repository.ComDocumentAttributes.First(p =>
                p.ComDocumentId == comDocumentVersion.ComDocumentId
                && p.ComAttribute.Name == "DOCUMENT LOCKING DATE");

               a3.DateTimeValue = null;


               comDocument.LockingDate = null;


               var a4 = _repository.ComDocumentAttributes.First(p =>
                p.ComDocumentId == comDocumentVersion.ComDocumentId
                && p.ComAttribute.Name == "DOCUMENT LOCK TYPE");

               a4.StringValue = null;

               comDocument.LockType = null;


               // The single save and commit make the four clears atomic.
               _repository.Context.SaveChanges();
               trans.Commit();
            }

            return new HttpResponseMessage(HttpStatusCode.NoContent);
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }

      /// <summary>
      /// Returns every icon untracked; Select(a =&gt; a) is an identity projection, and filtering
      /// or paging added to the returned query runs in the database.
      /// </summary>
      [HttpGet]
      public IQueryable<ComIcon> GetAllComIcons()
      {
         try
         {
            IQueryable<ComIcon> query =
               _repository.ComIcons
                  .AsNoTracking()
                  .Select(a => a);


            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }
      /// <summary>
      /// Lists all external application features, untracked and unfiltered.
      /// </summary>
      [HttpGet]
      public IQueryable<ComExternalApplicationFeature> GetAllComExternalApplicationFeatures()
      {
         try
         {
            IQueryable<ComExternalApplicationFeature> query =
               _repository.ComExternalApplicationFeatures
                  .AsNoTracking()
                  .Select(a => a);


            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }

      /// <summary>
      /// Lists all system settings, untracked and unfiltered.
      /// </summary>
      [HttpGet]
      public IQueryable<ComSystemSetting> GetAllComSystemSettings()
      {
         try
         {
            IQueryable<ComSystemSetting> query =
               _repository.ComSystemSettings
                  .AsNoTracking()
                  .Select(a => a);


            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }

      /// <summary>
      /// Filters windows folders by application code; Equals on a string is translated into an SQL
      /// equality comparison.
      /// </summary>
      [HttpGet]
      public IQueryable<ComExternalApplicationWindowsFolder> ComExternalApplicationWindowsFolders(string comExternalApplicationCd)
      {
         try
         {
            IQueryable<ComExternalApplicationWindowsFolder> query =
               _repository.ComExternalApplicationWindowsFolders
                  .AsNoTracking()
                  .Where(p => p.ComExternalApplicationCd.Equals(comExternalApplicationCd))
                  .Select(a => a);


            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }
      /// <summary>
      /// Flattens the root folders of every windows folder that has the given application code;
      /// unlike most queries here it does not call AsNoTracking.
      /// </summary>
      [HttpGet]
      public IQueryable<ComExternalApplicationRootFolder> GetAllComExternalApplicationRootFolders(string comExternalApplicationCd)
      {
         try
         {
            IQueryable<ComExternalApplicationRootFolder> query =
               _repository.ComExternalApplicationWindowsFolders
                  .Where(p => p.ComExternalApplicationCd == comExternalApplicationCd)
                  .SelectMany(q => q.ComExternalApplicationRootFolders);

            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }

      /// <summary>
      /// Collects the DatabaseQualifier of every root folder under the given application code, and
      /// Distinct returns each qualifier once even when several folders share it.
      /// </summary>
      [HttpGet]
      public IQueryable<string> GetAllComExternalApplicationDatabaseQualifier(string comExternalApplicationCd)
      {
         try
         {
            var query = _repository.ComExternalApplicationWindowsFolders
               .Where(p => p.ComExternalApplicationCd == comExternalApplicationCd)
               .SelectMany(q => q.ComExternalApplicationRootFolders.Select(rr => rr.DatabaseQualifier)).Distinct();

            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }
      /// <summary>
      /// Lists all folder operations, untracked.
      /// </summary>
      [HttpGet]
      public IQueryable<ComFolderOperation> GetAllComFolderOperations()
      {
         try
         {
            IQueryable<ComFolderOperation> query =
               _repository.ComFolderOperations
                  .AsNoTracking()
                  .Select(a => a);


            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }

      /// <summary>
      /// Lists all folder permissions, untracked.
      /// </summary>
      [HttpGet]
      public IQueryable<ComFolderPermission> GetAllComFolderPermissions()
      {
         try
         {
            IQueryable<ComFolderPermission> query =
               _repository.ComFolderPermissions
                  .AsNoTracking()
                  .Select(a => a);

            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }

      /// <summary>
      /// Lists all activity types, untracked.
      /// </summary>
      [HttpGet]
      public IQueryable<ComActivityType> GetAllComActivityTypes()
      {
         try
         {
            IQueryable<ComActivityType> query =
               _repository.ComActivityTypes
                  .AsNoTracking()
                  .Select(a => a);

            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }
      /// <summary>
      /// Lists all folder roles, untracked.
      /// </summary>
      [HttpGet]
      public IQueryable<ComFolderRole > GetAllComFolderRoles()
      {
         try
         {
            IQueryable<ComFolderRole> query =
               _repository.ComFolderRoles
                  .AsNoTracking()
                  .Select(a => a);

            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }

      /// <summary>
      /// Returns the operations linked to one folder role; an unknown id yields an empty result,
      /// not an error.
      /// </summary>
      [HttpGet]
      public IQueryable<ComFolderRoleOperation> GetComFolderRoleOperations_ByComFolderRoleId(long comFolderRoleId)
      {
         try
         {
            IQueryable<ComFolderRoleOperation> query =
               _repository.ComFolderRoleOperations
               .AsNoTracking().Where(p => p.ComFolderRoleId == comFolderRoleId)
                  .Select(a => a);


            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }

      /// <summary>
      /// Returns the group memberships whose ComUserSid equals the given value.
      /// </summary>
      [HttpGet]
      public IQueryable<ComUserGroup> GetComUserGroup_ByUserId(string userSid)
      {
         try
         {
            IQueryable<ComUserGroup> query =
               _repository.ComUserGroups
                  .AsNoTracking().Where(p => p.ComUserSid == userSid)
                  .Select(a => a);


            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }
      /// <summary>
      /// Returns the memberships of one group, matched on ComGroupId.
      /// </summary>
      [HttpGet]
      public IQueryable<ComUserGroup> GetComUserGroup_ByGroupId(long groupId)
      {
         try
         {
            IQueryable<ComUserGroup> query =
               _repository.ComUserGroups
                  .AsNoTracking().Where(p => p.ComGroupId == groupId)
                  .Select(a => a);


            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }

      /// <summary>
      /// Returns the role assignments whose ComUserSid equals the given value.
      /// </summary>
      [HttpGet]
      public IQueryable<ComUserRole> GetComUserRole_ByUserId(string userSid)
      {
         try
         {
            IQueryable<ComUserRole> query =
               _repository.ComUserRoles
                  .AsNoTracking().Where(p => p.ComUserSid == userSid)
                  .Select(a => a);


            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }

      /// <summary>
      /// Users are returned with their ComUserRoles loaded through Include, so the roles travel
      /// with each user.
      /// </summary>
      [HttpGet]
      public IQueryable<ComUser> GetAllComUsers()
      {
         try
         {
            IQueryable<ComUser> query =
               _repository.ComUsers
                  .AsNoTracking()
                  .Include(p => p.ComUserRoles)
                  .Select(a => a);

            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }

      /// <summary>
      /// Lists all roles, untracked.
      /// </summary>
      [HttpGet]
      public IQueryable<ComRole> GetAllComRoles()
      {
         try
         {
            IQueryable<ComRole> query =
               _repository.ComRoles
                  .AsNoTracking()
                  .Select(a => a);

            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }

      /// <summary>
      /// Lists all groups, untracked.
      /// </summary>
      [HttpGet]
      public IQueryable<ComGroup> GetAllComGroups()
      {
         try
         {

            IQueryable<ComGroup> query =
               _repository.ComGroups
                  .AsNoTracking()
                  .Select(a => a);

            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }
      /// <summary>
      /// Lists all atomic data types, untracked.
      /// </summary>
      [HttpGet]
      public IQueryable<ComAtomicDataType> GetAllComAtomicDataTypes()
      {
         try
         {
            IQueryable<ComAtomicDataType> query =
               _repository.ComAtomicDataTypes
                  .AsNoTracking()
                  .Select(a => a);

            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }
      /// <summary>
      /// Lists all document extensions, untracked.
      /// </summary>
      [HttpGet]
      public IQueryable<ComDocumentExtension> GetAllComDocumentExtensions()
      {
         try
         {
            IQueryable<ComDocumentExtension> query =
               _repository.ComDocumentExtensions
                  .AsNoTracking()
                  .Select(a => a);

            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }

      /// <summary>
      /// Document classes come sorted by Name with their class attributes included; the ordered
      /// query is returned as a plain IQueryable.
      /// </summary>
      [HttpGet]
      public IQueryable<ComDocumentClass> GetAllComDocumentClasses()
      {
         try
         {
            var query = _repository.ComDocumentClasses
               .AsNoTracking()
               .Include(p => p.ComDocumentClassAttributes)
               .OrderBy(p => p.Name);


            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }

      /// <summary>
      /// Folder categories are returned with their category attributes included and no projection
      /// or ordering.
      /// </summary>
      [HttpGet]
      public IQueryable<ComFolderCategory> GetAllComFolderCategories()
      {
         try
         {
            IQueryable<ComFolderCategory> query =
               _repository.ComFolderCategories
                  .AsNoTracking()
                  .Include(p => p.ComFolderCategoryAttributes);

            return query;
         }
         catch (Exception ex)
         {
            throw ExceptionHelper.ThrowHttpResponseException(ex);
         }
      }
   }
}
