/*
 * Loads the lists that the task import screen picks from, for one company. Init fills
 * ComExternalApplications from the local repository. Once an application is chosen,
 * bindgDatabaseQualifier fetches its qualifiers and root folders from the server, and
 * bindComExternalApplicationAttributes narrows the local attributes to it. Each loader clears its
 * collections before refilling them, so the bound lists never keep entries of an earlier
 * application. Both loaders read CompanyId, which the constructor or Init sets, and CancelChanges
 * rejects the pending changes of that same company.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Nordetra.Extensions;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;

namespace Nordetra.Views.Main
{
    /// <summary>
    /// View model of the task import: the external application, its database qualifier and
    /// entity attribute that the sample sheet and the imported tasks refer to.
    /// </summary>
    public class TaskImportViewModel : INotifyPropertyChanged
    {
        private string _databaseQualifierName;

        public TaskImportViewModel(long companyId)
        {
            CompanyId = companyId;
        }

        public long CompanyId { get; private set; }
        public MstUser LoggedInUser { get; set; }
        public string ExternalApplicationCd { get; set; }
        public long ComExternalEntitieId { get; set; }

        public string DatabaseQualifierName
        {
            get { return _databaseQualifierName; }
            set { _databaseQualifierName = value; RaisePropertyChanged("DatabaseQualifierName"); }
        }

        public ObservableCollection<ComExternalApplication> ComExternalApplications { get; } = new ObservableCollection<ComExternalApplication>();
        public ObservableCollection<string> DatabaseQualifiers { get; } = new ObservableCollection<string>();
        public ObservableCollection<ComExternalApplicationRootFolder> ComExternalApplicationRootFolders { get; } = new ObservableCollection<ComExternalApplicationRootFolder>();
        public ObservableCollection<ComAttribute> ComAttributes { get; } = new ObservableCollection<ComAttribute>();

        /// <summary>
        /// Init overwrites the company id given to the constructor, so a later call can switch
        /// companies; the work runs synchronously and the returned task is already completed with
        /// true.
        /// </summary>
        public Task<bool> Init(long companyId)
        {
            CompanyId = companyId;
            ComExternalApplications.Clear();
            ComExternalApplications.AddRange(RepositoryLocal.GetComExternalApplication_All(companyId));
            return Task.FromResult(true);
        }

        /// <summary>The database qualifiers and root folders the application has in this company.</summary>
        public async Task<bool> bindgDatabaseQualifier(string externalApplicationCd)
        {
            // Qualifiers are refilled before root folders are requested; if the second server call
            // throws, the new qualifiers stay while the root folder list, already cleared, stays
            // empty.
            DatabaseQualifiers.Clear();
            DatabaseQualifiers.AddRange(await RepositoryServer.GetAllComExternalApplicationDatabaseQualifier(CompanyId, externalApplicationCd));
            ComExternalApplicationRootFolders.Clear();
            ComExternalApplicationRootFolders.AddRange(await RepositoryServer.GetAllComExternalApplicationRootFolders(CompanyId, externalApplicationCd));
            return true;
        }

        /// <summary>The attributes that belong to the application (its entity keys).</summary>
        public Task<bool> bindComExternalApplicationAttributes(string externalApplicationCd)
        {
            ComAttributes.Clear();
            // The repository returns attributes of every external application of the company; the
            // Where keeps only those whose code equals the argument by C# string equality, which
            // is ordinal and case-sensitive.
            ComAttributes.AddRange(RepositoryLocal.GetComAttributesForExternalApplication(CompanyId)
                .Where(p => p.ComExternalApplicationCd == externalApplicationCd));
            return Task.FromResult(true);
        }

        public void CancelChanges()
        {
            RepositoryContext.RejectChanges(CompanyId);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
