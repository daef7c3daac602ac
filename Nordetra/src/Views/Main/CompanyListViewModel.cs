/*
 * Holds the company list shown to a logged-in user and decides whether that user may create
 * companies. LoggedInUser must be assigned before Init is awaited, because Init reads its UserKind
 * to choose between loading every company and loading only the loggable ones from the server.
 * After that, AddCompany and UpdateCompany keep the list in step with single companies read from
 * the local repository. The LoggedInUser setter also announces AllowCompanyCreation, so bindings
 * re-evaluate it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using DevExpress.Mvvm;

using Nordetra.Services;
using Nordetra.Models;
using Nordetra.Models.Master;
using Nordetra.Repository;
using System.Windows.Input;
using Nordetra.Views;
using Nordetra.Extensions;

namespace Nordetra.Views.Main
{
    //==================================================================================
    //==================================================================================
    //==================================================================================
    public class CompanyListViewModel : INotifyPropertyChanged
    {
        MstUser _loggedInUser;
        public MstUser LoggedInUser
        {
            get { return _loggedInUser; }
            set
            {
                _loggedInUser = value;
                RaisePropertyChanged("LoggedInUser");
                // AllowCompanyCreation has no field of its own and is derived from the user, so it
                // is announced here whenever the user changes.
                RaisePropertyChanged("AllowCompanyCreation");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private ICommand<MstCompany> _showCompanyDetailview;
        public ICommand<MstCompany> ShowCompanyDetailview { get { return _showCompanyDetailview; } set { _showCompanyDetailview = value; RaisePropertyChanged("ShowCompanyDetailview"); } }
        //==================================================================================
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool AllowCompanyCreation
        {
            get
            {
                // With no user set yet, creation is refused instead of the check below
                // dereferencing null.
                if (LoggedInUser == null)
                {
                    return false;
                }

                // Only BuiltIn and SystemAdministrator users may create companies; a
                // CompanyAdministrator or any other kind gets false.
                if (LoggedInUser.UserKind == UserKindsEnum.BuiltIn || LoggedInUser.UserKind == UserKindsEnum.SystemAdministrator)
                {
                    return true;
                }

                return false;
            }
        }
        //==================================================================================
        private ObservableCollection<MstCompany> _companies = new ObservableCollection<MstCompany>();
        public ObservableCollection<MstCompany> Companies
        {
            get { return _companies; }
            set
            {
                _companies = value;
                RaisePropertyChanged("Companies");
            }
        }
        //==================================================================================
        public CompanyListViewModel()
        {

        }
        //==================================================================================
        public async Task<bool> Init()
        {
            // LoggedInUser must already be set, because a null user throws here. Results are
            // appended to whatever Companies already holds rather than replacing it.
            if (LoggedInUser.UserKind == UserKindsEnum.BuiltIn)
            {
                var companies = await RepositoryServer.GetMstCompany_All();
                Companies.AddRange(companies);
            }
            else if (LoggedInUser.UserKind == UserKindsEnum.SystemAdministrator)
            {
                var companies = await RepositoryServer.GetMstCompany_All();
                Companies.AddRange(companies);
            }
            else if (LoggedInUser.UserKind == UserKindsEnum.CompanyAdministrator)
            {
                // Company administrators get only the companies the server returns as loggable,
                // not the full list.
                var companies = await RepositoryServer.GetMstCompanies_Loggable();
                Companies.AddRange(companies);
            }

            // User kinds not matched above leave Companies unchanged and still report success.
            return true;
        }
        //==================================================================================
        public void AddCompany(long companyId)
        {
            // The company is read from the local repository, so it must already be present there.
            // Add also fires the collection's own CollectionChanged.
            var tmp = RepositoryLocal.GetMstCompany_ById(companyId);
            Companies.Add(tmp);

            RaisePropertyChanged("Companies");
        }
        //==================================================================================
        public void UpdateCompany(long companyId)
        {
            var newCompany = RepositoryLocal.GetMstCompany_ById(companyId);
            // The stale entry is matched by Id. If none matches, Remove receives null and removes
            // nothing, so the call acts like AddCompany. The refreshed company is appended at the
            // end rather than at the old entry's position.
            MstCompany oldCompany = Companies.FirstOrDefault(p => p.Id == companyId);

            Companies.Remove(oldCompany);
            Companies.Add(newCompany);
        }
        //==================================================================================
        //==================================================================================
        //==================================================================================
    }
}
