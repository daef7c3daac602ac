/*
 * Holds the view state for editing a folder category's template-folder hierarchy as one flat,
 * bindable list. Init clears the list, fetches the category from the server and the current user
 * from the local repository. It then adds the category as the first item, followed by its template
 * folders in ascending Depth. When there are no template folders the view opens in "Edit" mode,
 * otherwise in "View", and EditRecord switches to Edit later. SaveChanges passes the saving of
 * pending changes to RepositoryContext for the stored company id.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows.Controls;
using DevExpress.Data.Filtering;
using DevExpress.Data.Browsing;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Models;
using Nordetra.Repository;
using Nordetra.ViewModels;
using Breeze.Sharp;

namespace Nordetra.Views.Admin
{
    public class MaintainFolderCategoryHierarchyViewModel : INotifyPropertyChanged
    {
        public event EventHandler OnRequestClose;

        /// <summary>
        /// The category item comes first, then template folders in Depth order, as filled by Init.
        /// </summary>
        private ObservableCollection<ComFolderCategoryFileSystemItem> _comFolderCategoryFileSystemItems = new ObservableCollection<ComFolderCategoryFileSystemItem>();
        private long _companyId;
        private MstUser _loggedInUser;
        private ComFolderCategory _comFolderCategory;

        private bool _isWaitIndicatorVisible;
        private string _waitIndicatorText;
        /// <summary>
        /// Holds "Edit" or "View"; Init picks the value from whether template folders exist.
        /// </summary>
        private string _primaryModeOfOperation;

        #region Constructor, Property and Event Handler

        public MaintainFolderCategoryHierarchyViewModel()
        {
        }

        /// <summary>
        /// Unlike the other properties, setting CompanyId raises no change notification.
        /// </summary>
        public long CompanyId
        {
            get { return _companyId; }
            set
            {
                _companyId = value;
            }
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

        public string PrimaryModeOfOperation
        {
            get { return _primaryModeOfOperation; }
            set
            {
                _primaryModeOfOperation = value;
                RaisePropertyChanged("PrimaryModeOfOperation");
            }
        }

        public bool IsWaitIndicatorVisible
        {
            get { return _isWaitIndicatorVisible; }
            set
            {
                _isWaitIndicatorVisible = value;
                RaisePropertyChanged("IsWaitIndicatorVisible");
            }
        }

        public string WaitIndicatorText
        {
            get { return _waitIndicatorText; }
            set
            {
                _waitIndicatorText = value;
                RaisePropertyChanged("WaitIndicatorText");
            }
        }

        public string Title
        {
            get { return "Maintain FolderCategory - Template Folders"; }
        }

        /// <summary>
        /// The change notification fires only when a different object is assigned, and it also
        /// raises Title.
        /// </summary>
        public ComFolderCategory ComFolderCategory
        {
            get { return _comFolderCategory; }
            set
            {
                if (value != _comFolderCategory)
                {
                    _comFolderCategory = value;
                    RaisePropertyChanged("ComFolderCategory");
                    RaisePropertyChanged("Title");
                }
            }
        }

        public ObservableCollection<ComFolderCategoryFileSystemItem> ComFolderCategoryFileSystemItems
        {
            get { return _comFolderCategoryFileSystemItems; }
            set
            {
                _comFolderCategoryFileSystemItems = value;
                RaisePropertyChanged("ComFolderCategoryFileSystemItems");
            }
        }

        #endregion

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is null-checked so that raising with no subscribers does nothing.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        public async Task<bool> Init(
            long companyId,
            long comFolderCategoryId
        )
        {
            // Clearing first stops repeated Init calls from appending duplicate items.
            ComFolderCategoryFileSystemItems.Clear();
            _companyId = companyId;

            // The user comes from the local repository, while the category below is fetched from
            // the server.
            MstUser loggedInUser = RepositoryLocal.GetMstUser_ByUserName(Nordetra.Services.AuthenticationToken.Username);
            LoggedInUser = loggedInUser;

            ComFolderCategory comFolderCategory = await RepositoryServer.GetComFolderCategory_ById(companyId,
                comFolderCategoryId);
            ComFolderCategory = comFolderCategory;
            AddNode(comFolderCategory);

            // LINQ OrderBy is stable, so for depths 2, 1, 1 the two depth-1 folders keep their
            // order and come before the depth-2 one.
            var lst = ComFolderCategory.ComTemplateFolders.OrderBy(p => p.Depth).ToList();
            foreach (var item in lst)
            {
                AddNode(item);
            }

            // A category with no template folders opens directly in Edit mode.
            if (lst.Count == 0)
            {
                PrimaryModeOfOperation = "Edit";
            }
            else
            {
                PrimaryModeOfOperation = "View";
            }

            return true;
        }

        /// <summary>
        /// Wraps the category itself as a list item; this overload supplies the first item Init
        /// adds.
        /// </summary>
        public void AddNode(ComFolderCategory comFolderCategory)
        {
            ComFolderCategoryFileSystemItem comFolderCategoryFileSystemItem =
                new ComFolderCategoryFileSystemItem(comFolderCategory);

            ComFolderCategoryFileSystemItems.Add(comFolderCategoryFileSystemItem);

        }

        /// <summary>
        /// Wraps one template folder; Init calls this overload once per folder, after the category
        /// item.
        /// </summary>
        public void AddNode(ComTemplateFolder comTemplateFolder)
        {
            ComFolderCategoryFileSystemItem comFolderCategoryFileSystemItem =
                new ComFolderCategoryFileSystemItem(comTemplateFolder);

            ComFolderCategoryFileSystemItems.Add(comFolderCategoryFileSystemItem);
        }

        public void EditRecord()
        {
            PrimaryModeOfOperation = "Edit";
        }

        /// <summary>
        /// Returns true once the awaited save completes, without inspecting saveResult.
        /// </summary>
        public async Task<bool> SaveChanges()
        {
            SaveResult saveResult = await RepositoryContext.SaveChanges(_companyId);

            return true;
        }
    }
}
