/*
 * Holds the purge confirmation state for one company. Init records the company id, and each set of
 * Password raises PropertyChanged so a bound view refreshes, while LoggedInUser and
 * SelectedResultSet are plain properties that notify nothing.
 */
using System.ComponentModel;
using Nordetra.Models.Master;

namespace Nordetra.Views.Main
{
    /// <summary>View model of the purge confirmation: the password typed and, once accepted, the result.</summary>
    public class PurgeFileFolderViewModel : INotifyPropertyChanged
    {
        private string _password;

        public long CompanyId { get; private set; }
        public MstUser LoggedInUser { get; set; }
        public string SelectedResultSet { get; set; }

        public string Password
        {
            get { return _password; }
            set { _password = value; RaisePropertyChanged("Password"); }
        }

        public void Init(long companyId)
        {
            CompanyId = companyId;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
