/*
 * Serves application users from MasterRepository as an OData resource for authenticated callers.
 * Both actions return queries, so EnableQuery applies the client's filter, select and paging
 * options before they run.
 */
using System.Linq;
using System.Web.Http;
using Microsoft.AspNet.OData;

using AppModel.Master;
using AppUow.Master;

namespace AppApi.Controllers
{
    [Authorize]
    public class UsersController : ODataController
    {
        private MasterRepository repo = new MasterRepository();

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        [EnableQuery]
        public IQueryable<ApplicationUser> Get()
        {
            return repo.ApplicationUsers;
        }

        [EnableQuery]
        public SingleResult<ApplicationUser> Get([FromODataUri] string key)
        {
            var result = repo.ApplicationUsers.Where(p => p.Id == key);
            // If no user has this key, EnableQuery answers 404.
            return SingleResult.Create(result);
        }
    }
}
