/*
 * Returns a folder's ancestor chain as folders ordered by depth, answering NotFound when the
 * folder is missing or not accessible. It reads the ids stored in the folder's IdPath and fetches
 * those folders read-only.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Web.Http;
using Breeze.WebApi2;
using AppApi.Helpers;
using AppModel.Company;
using AppApi.Providers;


namespace AppApi.Controllers
{
    public partial class ApiCompanyController : ApiController
    {
        public IHttpActionResult GetFolderHierarchy(long comFolderId)
        {
            try
            {
                var comFolder = _repository.ComFolders.FirstOrDefault(p => p.Id == comFolderId);

                if (comFolder == null)
                    return NotFound();

                // An inaccessible folder gets the same NotFound as a missing one.
                if (!IsCurrentFolderAccessible(comFolderId))
                    return NotFound();

                // The last character of IdPath is dropped before splitting, so "1\5\9\" becomes
                // the ids 1, 5 and 9.
                var ids = comFolder.IdPath.Substring(0, comFolder.IdPath.Length - 1).Split('\\').Select(long.Parse).ToList();

                var comFolders = 
                    _repository.ComFolders.AsNoTracking()
                        .Where(p => ids.Contains(p.Id))
                        .OrderBy(q => q.Depth);

                var retVal = new { comFolders };

                return Ok(retVal); // 200
            }
            catch (Exception ex)
            {
                // Any failure is converted by ExceptionHelper and rethrown.
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

    }
}
