/*
 * View model that loads, for one company and document id, the logged-in user and the matching
 * document from the server, exposing both through notifying properties. The constructor only
 * stores the ids; Init must be awaited before LoggedInUser or ComDocument hold values.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DevExpress.Xpf.Core.Native;
using Newtonsoft.Json;
using Nordetra.Extensions;
using Nordetra.Helpers;
using Nordetra.Models;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;
using Nordetra.Services;
using Nordetra.Views.Main;

namespace Nordetra.Views.Main
{
    public class VeltevikTaskViewModel : INotifyPropertyChanged
    {
        private MstUser _loggedInUser;
        ComDocument _comDocument;
        private long _comDocumentId;

        public long CompanyId;

        public ComDocument ComDocument
        {
            get { return this._comDocument; }
            set
            {
                this._comDocument = value;
                RaisePropertyChanged("ComDocument");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public MstUser LoggedInUser
        {
            get { return _loggedInUser; }
            set
            {
                _loggedInUser = value;
                RaisePropertyChanged("LoggedInUser");
            }
        }

        /// <summary>
        /// Public field with no notification; nothing in this class assigns it, so it stays null
        /// unless set from outside.
        /// </summary>
        public string HtmlText = null;
        public VeltevikTaskViewModel(long companyId, long comDocumentId)
        {
            this.CompanyId = companyId;
            this._comDocumentId = comDocumentId;
        }

        /// <summary>
        /// Awaits the user lookup and then the document lookup in sequence, and each assignment
        /// raises PropertyChanged. Returns true once both complete; a failing call surfaces as an
        /// exception from the awaited task rather than as false.
        /// </summary>
        public async Task<bool> Init()
        {
            //Get Logged In User Details
            MstUser loggedInUser = await RepositoryServer.GetMstUser_ByUserName(AuthenticationToken.Username);
            LoggedInUser = loggedInUser;

            //Get Com Document Corresponding to the Given Document Id
            ComDocument selectedDocument = await RepositoryServer.GetComDocument_ById(this.CompanyId, this._comDocumentId);
            ComDocument = selectedDocument;
            return true;
        }
    }
}
