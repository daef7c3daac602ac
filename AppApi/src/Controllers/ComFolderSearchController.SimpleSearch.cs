using System.Data.Entity;
using System.Linq;
using AppModel;
using AppModel.Company;
using AppUow.Company;
using AppUow.Helpers;
using Microsoft.AspNet.Identity;

namespace AppApi.Controllers
{
    public partial class ComFolderSearchController
    {
        /// <summary>
        /// searchBy 0 is a keyword search on the folders' attribute string values; any other value is a name
        /// search through the free-text function. Only live folders the user may access under searchLocation
        /// are returned; an empty search string returns all of them.
        /// </summary>
        private IQueryable<ComFolder> SimpleSearch(long searchLocation, int searchBy, string searchString)
        {
            var userId = User.Identity.GetUserId();
            searchString = CompanyRepository.GetCleanValue(searchString);

            var listOfFolders = ComFolderQueryHelper.ListOfAccessibleFolders(searchLocation, _repository, userId, ObjectStatesEnum.Live).Select(p => p.Id);

            IQueryable<ComFolder> comFolders = listOfFolders
                .Join(_repository.ComFolders.AsNoTracking(), x => x, z => z.Id, (x, z) => z)
                .Join(_repository.ComFoldersLive.AsNoTracking(), cf => cf.Id, y => y.Id, (cf, y) => cf);

            if (searchString == "")
            {
                return comFolders;
            }

            if (searchBy == 0) // search by keywords
            {
                // A folder can match through several attributes, so the ids are made distinct and joined
                // back to ComFolders to return each folder once.
                return comFolders
                    .Join(_repository.ComFolderAttributes.AsNoTracking().Where(p => p.StringValue != null && p.StringValue.Equals(searchString)),
                        f => f.Id, a => a.ComFolderId, (f, a) => f.Id)
                    .Distinct()
                    .Join(_repository.ComFolders.AsNoTracking(), x => x, y => y.Id, (x, y) => y);
            }

            var param = new ComNameFreeTextSearchParams
            {
                SearchString = searchString,
                ComUserId = userId,
                ClassCategoryId = 0,
                ObjectState = (int)ObjectStatesEnum.Live,
                StartFolderId = searchLocation,
                ObjectKind = 0
            };

            var ids = _repository.Context.ComFolderNameFreeTextSearch.ExecuteFunction(param).ToList().Select(p => p.Id).ToList();
            return comFolders.Where(q => ids.Contains(q.Id));
        }
    }
}
