/*
 * Holds what the document information pane binds to. SetActiveDocument records the requested ids
 * and empties the version list, and when both ids are present it fetches the document and then its
 * versions from the server repository. ComDocument and IsWaitIndicatorVisible raise
 * PropertyChanged on every set. The version list reports its own changes as an
 * ObservableCollection.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Nordetra.Extensions;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;

namespace Nordetra.Views.Main.Explorer
{
    /// <summary>
    /// View model of the document information pane: the selected document and its versions,
    /// newest first.
    /// </summary>
    public class DocumentInformationViewModel : INotifyPropertyChanged
    {
        private ComDocument _comDocument;
        private bool _isWaitIndicatorVisible;

        public long? CompanyId { get; set; }
        /// <summary>
        /// Only SetActiveDocument assigns this id, and it does so even when the other id is
        /// missing.
        /// </summary>
        public long? ComDocumentId { get; private set; }
        public MstUser LoggedInUser { get; set; }
        public ObservableCollection<ComDocumentVersion> ComDocumentVersions { get; } = new ObservableCollection<ComDocumentVersion>();

        public ComDocument ComDocument
        {
            get { return _comDocument; }
            set { _comDocument = value; RaisePropertyChanged("ComDocument"); }
        }

        public bool IsWaitIndicatorVisible
        {
            get { return _isWaitIndicatorVisible; }
            set { _isWaitIndicatorVisible = value; RaisePropertyChanged("IsWaitIndicatorVisible"); }
        }

        /// <summary>Loads the document and its versions; without a company or document the pane is emptied.</summary>
        public async Task<bool> SetActiveDocument(long? companyId, long? comDocumentId)
        {
            CompanyId = companyId;
            ComDocumentId = comDocumentId;
            // The list is emptied before the id check, so an empty selection leaves no versions of
            // the previous document behind.
            ComDocumentVersions.Clear();
            if (!companyId.HasValue || !comDocumentId.HasValue)
            {
                ComDocument = null;
                // Every path that returns gives true; load failures reach the caller as exceptions
                // instead.
                return true;
            }
            try
            {
                // The document is fetched before its versions, so if the versions call throws,
                // ComDocument already holds the new document while the list stays empty.
                ComDocument = await RepositoryServer.GetComDocument_ById(companyId.Value, comDocumentId.Value);
                var versions = await RepositoryServer.GetComDocumentVersions_ByComDocumentId(companyId.Value, comDocumentId.Value);
                // Sorted newest first: versions 1, 3, 2 are added as 3, 2, 1.
                ComDocumentVersions.AddRange(versions.OrderByDescending(p => p.DocumentVersion));
            }
            finally
            {
                // This runs in finally, so the indicator is hidden whether loading succeeded or
                // threw.
                IsWaitIndicatorVisible = false;
            }
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
