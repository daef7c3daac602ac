/*
 * Builds read-only Entity Framework queries over folder role assignments and folders, for a Breeze
 * Web API client. The three role lookups share one pattern: they join role rows to ComFolderLines
 * on ParentFolderId and keep lines whose ChildFolderId is the requested folder. A role set on a
 * folder listed as a parent of the target is therefore returned for that target. Each method
 * returns an unexecuted IQueryable.
 */
using System;
using System.Data.Entity;
using AppApi.Providers;
using System.Linq;
using System.Web.Http;
using Breeze.ContextProvider;
using Breeze.WebApi2;
using Newtonsoft.Json.Linq;
using AppApi.Helpers;
using AppModel.Company;
using AppUow.Company;
using AppApi.Models;

namespace AppApi.Controllers
{
  public partial class CompanyController : ApiController
  {
    [HttpGet]
    [Authorize(Roles = "SystemAdministrator, CompanyAdministrator")]
    public IQueryable<ComUserFolderRole> GetUserFolderRoles_By_UserSid_FolderId(string userSid, long comFolderId)
    {
      try
      {
        // Keeps this user's role rows, each with its folder loaded. A row is returned once for
        // every ComFolderLines row that links its folder to comFolderId as a child.
        var query = _repository.ComUserFolderRoles.AsNoTracking().Include(c => c.ComFolder).Where(p => p.ComUserSid == userSid)
          .Join(_repository.ComFolderLines.AsNoTracking(), x => x.ComFolderId, y => y.ParentFolderId, (x, y) => new {x, y}).Where(h => h.y.ChildFolderId == comFolderId).Select(h => h.x);        
        return query;

      }
      catch (Exception ex)
      {
        // The query runs only when enumerated after return, so this catch sees construction
        // errors, not database errors.
        throw ExceptionHelper.ThrowHttpResponseException(ex);
      }
    }

    [HttpGet]
    [Authorize(Roles = "SystemAdministrator, CompanyAdministrator")]
    public IQueryable<ComGroupFolderRole> GetGroupFolderRoles_By_GroupId_FolderId(long groupId, long comFolderId)
    {
      try
      {
        var query = _repository.ComGroupFolderRoles.AsNoTracking().Include(c => c.ComFolder).Where(p => p.ComGroupId == groupId )
          .Join(_repository.ComFolderLines.AsNoTracking(), x => x.ComFolderId, y => y.ParentFolderId, (x, y) => new {x, y}).Where(h => h.y.ChildFolderId == comFolderId).Select(h => h.x);        
        return query;

      }
      catch (Exception ex)
      {
        throw ExceptionHelper.ThrowHttpResponseException(ex);
      }
    }

    [HttpGet]
    [Authorize(Roles = "SystemAdministrator, CompanyAdministrator")]
    public IQueryable<ComGroupFolderRole> GetGroupFolderRoles_By_FolderId(long comFolderId)
    {
      try
      {
        // There is no owner filter here, so role rows from every group on any parent folder of
        // comFolderId are included.
        var query = _repository.ComGroupFolderRoles.AsNoTracking().Include(c => c.ComFolder).Join(_repository.ComFolderLines.AsNoTracking(), x => x.ComFolderId, y => y.ParentFolderId, (x, y) => new {x, y}).Where(h => h.y.ChildFolderId == comFolderId).Select(h => h.x);        
        return query;

      }
      catch (Exception ex)
      {
        throw ExceptionHelper.ThrowHttpResponseException(ex);
      }
    }

    [HttpGet]
    public IQueryable<ComFolder> GetRawFolder(long id)
    {
      try
      {
        // An id that matches no folder yields an empty result rather than an error.
        var query = _repository.ComFolders.AsNoTracking().Where(p => p.Id == id);
        return query;

      }
      catch (Exception ex)
      {
        throw ExceptionHelper.ThrowHttpResponseException(ex);
      }
    }
  }
}
