/*
 * Holds the state that the memo and document dialog binds to and raises PropertyChanged so the
 * bindings refresh. Init must be called after construction. It takes the company's EntityManager
 * from the application provider, stores the company id and loads the logged-in user by the
 * username held in the authentication token. The view reads CompanyId later to decide whether the
 * window may close, so Init has to reach that assignment first.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Nordetra.Helpers;
using Nordetra.Models;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;
using Nordetra.Services;
using Breeze.Sharp;
using Microsoft.Win32;
using Nordetra.Views.TaskDialogs;
using NordetraInterfaces;


namespace Nordetra.Views.TaskDialogs
{
    public class MaintainTaskMemosDocumentsViewModel : INotifyPropertyChanged
    {
        
         /// <summary>
         /// This is null until Init assigns the EntityManager for the company.
         /// </summary>
         private EntityManager _em;
        #region Events

        public event EventHandler OnRequestClose;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When there are no subscribers this does nothing. The name passed in must match the
        /// property exactly, or bound controls will not refresh.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

  
        #endregion

        #region Properties

        private long _companyId;


        /// <summary>
        /// The setter stores the value without raising PropertyChanged. The view reads this id when
        /// it closes in order to look up pending changes.
        /// </summary>
        public long CompanyId
        {
            get { return _companyId; }
            set
            {
                _companyId = value;


            }
        }

        private MstUser _loggedInUser;

        public MstUser LoggedInUser
        {
            get { return _loggedInUser; }
            set
            {
                _loggedInUser = value; RaisePropertyChanged("LoggedInUser");
            }
        }

        private string _primaryModeOfOperation;

        public string PrimaryModeOfOperation
        {
            get { return _primaryModeOfOperation; }
            set
            {
                _primaryModeOfOperation = value;
                RaisePropertyChanged("PrimaryModeOfOperation");
            }
        }

        private bool _isWaitIndicatorVisible;

        public bool IsWaitIndicatorVisible
        {
            get { return _isWaitIndicatorVisible; }
            set
            {
                _isWaitIndicatorVisible = value;
                RaisePropertyChanged("IsWaitIndicatorVisible");
            }
        }

        private string _waitIndicatorText;

        public string WaitIndicatorText
        {
            get { return _waitIndicatorText; }
            set
            {
                _waitIndicatorText = value;
                RaisePropertyChanged("WaitIndicatorText");
            }
        }


        private ComDocument _comDocument;

        public ComDocument ComDocument
        {
            get { return _comDocument; }
            set
            {
                _comDocument = value;
                RaisePropertyChanged("ComDocument");
            }
        }

        private string _title;

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged("Title");
            }
        }
      

        /// <summary>
        /// The collection starts empty, so bindings never see null. Adding items notifies through
        /// ObservableCollection itself, while replacing the whole collection raises a change for
        /// this property.
        /// </summary>
        private ObservableCollection<ComTaskNoteMemo> _comTaskNoteMemos = new ObservableCollection<ComTaskNoteMemo>();

        public ObservableCollection<ComTaskNoteMemo> ComTaskNoteMemos
        {
            get { return _comTaskNoteMemos; }
            set
            {
                _comTaskNoteMemos = value;
                RaisePropertyChanged("ComTaskNoteMemos");
            }
        }


        #endregion



        #region Constructors

        public MaintainTaskMemosDocumentsViewModel()
        {
           
            
        }

      
        #endregion

        #region Methods
        
        /// <summary>
        /// To call any initialization procedures
        /// </summary>
        public async Task<bool> Init(long companyId,long comTaskId)
        {
            // The EntityManager is obtained before CompanyId is set. If GetCompany throws,
            // CompanyId keeps its earlier value and the exception goes up to the view's catch.
            _em = App.EntityManagerProvider.GetCompany(companyId);
            CompanyId = companyId;

            // The user lookup runs synchronously inside the async method.
            var loggedInUser = RepositoryLocal.GetMstUser_ByUserName(AuthenticationToken.Username);
            
            
            // The user is assigned through the property so that bindings to LoggedInUser receive a
            // change notification.
            LoggedInUser = loggedInUser;
            // This makes bindings read Title again, although Init assigns no value to it.
            RaisePropertyChanged("Title");


            // The method returns true whenever it finishes. Failures show up as exceptions, never
            // as false.
            return true;

        }


        #endregion

  
    }
}
