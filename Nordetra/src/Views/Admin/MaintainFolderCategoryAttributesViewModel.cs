/*
 * Holds the editing state for one folder category in a company: its assigned attributes, the
 * attribute names still free to assign, the atomic data types, and a flat list of tree items built
 * from the category and its template folders. Init must run first. It clears every collection,
 * binds the company, and either creates a new category in New mode or loads an existing one from
 * the server in View mode. AddAttribute and RemoveFolderCategoryAttribute move names between the
 * assigned list and ComAttributes while creating, detaching or deleting entities. SaveChanges and
 * AddComFolderCategory persist the company's pending changes and then rerun Init to reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Breeze.Sharp;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Nordetra.Models.Master;
using Nordetra.Models.Company;
using Nordetra.Repository;
using Nordetra.Helpers;
using Nordetra.ViewModels;
using Nordetra.Services;
using Nordetra.Extensions;
using System.Threading.Tasks;
using Nordetra.Models;

namespace Nordetra.Views.Admin
{
    /// <summary>
    /// Most setters call RaisePropertyChanged with their own property name so bound controls
    /// refresh; CompanyId is the exception and raises nothing.
    /// </summary>
    public class MaintainFolderCategoryAttributesViewModel : INotifyPropertyChanged
    {
        public event EventHandler OnRequestClose;
        EntityManager _em;
        long _companyId;
        /// <summary>
        /// The existing attribute picked through SetComAttribute; while null, AddAttribute creates
        /// a brand-new attribute from AttributeName and AtomicDataTypeId instead.
        /// </summary>
        ComAttribute _comAttribute;
        string _attributeName;
        long _attributeId;
        bool _isWaitIndicatorVisible;
        string _waitIndicatorText;
        string _primaryModeOfOperation;
        /// <summary>
        /// -1 means no data type is selected; SetComAttribute, AddAttribute and ClearTodoItem all
        /// return it to -1.
        /// </summary>
        long _atomicDataTypeId = -1;
        bool _isMultiValued = false;
        bool _isMandatory = false;

        MstUser _loggedInUser;
        public MstUser LoggedInUser
        {
            get { return _loggedInUser; }
            set { _loggedInUser = value; RaisePropertyChanged(nameof(LoggedInUser)); }
        }

        public long CompanyId
        {
            set { _companyId = value; }
            get { return _companyId; }
        }

        public string PrimaryModeOfOperation
        {
            get { return _primaryModeOfOperation; }
            set { _primaryModeOfOperation = value; RaisePropertyChanged(nameof(PrimaryModeOfOperation)); }
        }

        public string AttributeName
        {
            get { return _attributeName; }
            set { _attributeName = value; RaisePropertyChanged(nameof(AttributeName)); }
        }

        public long AttributeId
        {
            get { return _attributeId; }
            set { _attributeId = value; RaisePropertyChanged(nameof(AttributeId)); }
        }

        public bool IsMultiValued
        {
            get { return _isMultiValued; }
            set { _isMultiValued = value; RaisePropertyChanged(nameof(IsMultiValued)); }
        }

        public bool IsMandatory
        {
            get { return _isMandatory; }
            set { _isMandatory = value; RaisePropertyChanged(nameof(IsMandatory)); }
        }

        public long AtomicDataTypeId
        {
            get { return _atomicDataTypeId; }
            set { _atomicDataTypeId = value; RaisePropertyChanged(nameof(AtomicDataTypeId)); }
        }

        public bool IsWaitIndicatorVisible
        {
            get { return _isWaitIndicatorVisible; }
            set { _isWaitIndicatorVisible = value; RaisePropertyChanged(nameof(IsWaitIndicatorVisible)); }
        }

        public string WaitIndicatorText
        {
            get { return _waitIndicatorText; }
            set { _waitIndicatorText = value; RaisePropertyChanged(nameof(WaitIndicatorText)); }
        }

        /// <summary>
        /// Derived only from ComFolderCategory: null when nothing is loaded, a fixed new-category
        /// caption while the entity is still in the Added state, otherwise the category name.
        /// Having no setter, it depends on the ComFolderCategory setter and Init to raise its
        /// notification.
        /// </summary>
        public String Title
        {
            get
            {
                if (ComFolderCategory == null)
                    return null;
                if (ComFolderCategory.EntityAspect.EntityState == EntityState.Added)
                {
                    return "New FolderCategory";
                }
                else
                    return "FolderCategory - " + ComFolderCategory.Name;
            }
        }

        ComFolderCategory _comFolderCategory = null;
        public ComFolderCategory ComFolderCategory
        {
            set
            {
                _comFolderCategory = value;
                RaisePropertyChanged(nameof(ComFolderCategory));
                RaisePropertyChanged(nameof(Title));
            }
            get { return _comFolderCategory; }
        }

        ObservableCollection<ComFolderCategoryAttribute> _comFolderCategoryAttributes = new ObservableCollection<ComFolderCategoryAttribute>();
        public ObservableCollection<ComFolderCategoryAttribute> ComFolderCategoryAttributes
        {
            set
            {
                _comFolderCategoryAttributes = value;
                RaisePropertyChanged(nameof(ComFolderCategoryAttributes));
            }
            get { return _comFolderCategoryAttributes; }
        }

        /// <summary>
        /// Plain names rather than entities; Init fills it with eligible names that are not yet
        /// assigned, and the add and remove methods take names out of it and put them back.
        /// </summary>
        ObservableCollection<string> _comAttributes = new ObservableCollection<string>();
        public ObservableCollection<string> ComAttributes
        {
            set
            {
                _comAttributes = value;
                RaisePropertyChanged("ComAttributes");
            }
            get { return _comAttributes; }
        }

        ObservableCollection<ComAtomicDataType> _comAtomicDataTypes = new ObservableCollection<ComAtomicDataType>();
        public ObservableCollection<ComAtomicDataType> ComAtomicDataTypes
        {
            set
            {
                _comAtomicDataTypes = value;
                RaisePropertyChanged("ComAtomicDataTypes");
            }
            get { return _comAtomicDataTypes; }
        }

        /// <summary>
        /// A flat list whose first item wraps the category itself, followed by its template folders
        /// in the order AddNode is called.
        /// </summary>
        ObservableCollection<ComFolderCategoryFileSystemItem> _comFolderCategoryFileSystemItems = new ObservableCollection<ComFolderCategoryFileSystemItem>();
        public ObservableCollection<ComFolderCategoryFileSystemItem> ComFolderCategoryFileSystemItems
        {
            set
            {
                _comFolderCategoryFileSystemItems = value;
                RaisePropertyChanged(nameof(ComFolderCategoryFileSystemItems));
            }
            get { return _comFolderCategoryFileSystemItems; }
        }

        public MaintainFolderCategoryAttributesViewModel()
        {
        }

        /// <summary>
        /// Every collection is cleared first, so rerunning Init after a save rebuilds the lists
        /// instead of appending duplicate rows. A null id takes the new-category path; any other id
        /// is loaded from the server.
        /// </summary>
        public async Task<bool> Init(long companyId, long? comFolderCategoryId)
        {
            ComFolderCategoryFileSystemItems.Clear();
            ComFolderCategoryAttributes.Clear();
            ComAttributes.Clear();
            ComAtomicDataTypes.Clear();
            _em = App.EntityManagerProvider.GetCompany(companyId);
            _companyId = companyId;
            // The current user is resolved from the local store by the authenticated user name.
            var loggedInUser = RepositoryLocal.GetMstUser_ByUserName(AuthenticationToken.Username);
            LoggedInUser = loggedInUser;
            if (comFolderCategoryId == null)
            {
                // Assigned through the property so bindings see the new entity.
                ComFolderCategory = RepositoryCreator.NewComFolderCategory(companyId);
                PrimaryModeOfOperation = "New";
                // A new category has no template folders yet, so its tree holds only the category
                // node.
                ComFolderCategoryFileSystemItem itm = new ComFolderCategoryFileSystemItem(_comFolderCategory);
                ComFolderCategoryFileSystemItems.Add(itm);
                RaisePropertyChanged(nameof(ComFolderCategoryFileSystemItems));
            }
            else
            {
                ComFolderCategory comFolderCategory = await RepositoryServer.GetComFolderCategory_ById(companyId, comFolderCategoryId.Value);
                ComFolderCategory = comFolderCategory;
                // Assigned attributes are sorted by attribute name, so for example Owner is listed
                // before Region.
                var lst = comFolderCategory.ComFolderCategoryAttributes.OrderBy(p => p.ComAttribute.Name).ToList();
                ComFolderCategoryAttributes.AddRange(lst);
                PrimaryModeOfOperation = "View";

                // The category node is added first, then template folders by ascending Depth, so a
                // depth 1 folder comes before a depth 2 one.
                AddNode(comFolderCategory);
                var lst2 = comFolderCategory.ComTemplateFolders.OrderBy(p => p.Depth).ToList();
                foreach (var record in lst2)
                {
                    AddNode(record);
                }
            }
            // This step must follow the loading of assigned attributes, because the filter drops
            // any name already in ComFolderCategoryAttributes. A candidate must also allow manual
            // addition and apply either to folders or to no specific kind (null). For example, if
            // Region is already assigned, it is left out even when it is otherwise eligible.
            var comAttributes = await RepositoryServer.GetAllComAttributes(companyId);
            var attributeNames = comAttributes.Where(q => q.IsAvailableForManualAddition && (q.ApplicableObjectKind == null || q.ApplicableObjectKind == (int)EnumObjectKind.ComFolder) &&
                    !ComFolderCategoryAttributes.Select(r => r.ComAttribute.Name).Contains(q.Name)).OrderBy(q => q.Name).Select(s => s.Name);
            ComAttributes.AddRange(attributeNames);

            // Data types come from the local store, unlike attributes, which are fetched from the
            // server.
            var atomicDatatype = RepositoryLocal.GetAllComAtomicDataTypes(companyId);
            ComAtomicDataTypes.AddRange(atomicDatatype);
            RaisePropertyChanged(nameof(this.Title));
            RaisePropertyChanged(nameof(this.ComFolderCategoryAttributes));
            return true;
        }

        /// <summary>
        /// Needs ComFolderCategory set by Init, since its Id links the new row. It uses the
        /// attribute picked through SetComAttribute, or first creates a new one, and then adds a
        /// link carrying the current IsMultiValued and IsMandatory flags. The input fields are
        /// reset afterwards.
        /// </summary>
        public void AddAttribute()
        {
            if (_comAttribute == null)
            {
                var comAttribute = RepositoryCreator.NewComAttribute(this.CompanyId, _attributeName, _atomicDataTypeId);
                var comFolderCategoryAttribute = RepositoryCreator.NewComFolderCategoryAttribute(this.CompanyId, this.ComFolderCategory.Id, comAttribute.Id, this.IsMultiValued, this.IsMandatory);
                ComFolderCategoryAttributes.Add(comFolderCategoryAttribute);
            }
            else
            {
                var comFolderCategoryAttribute = RepositoryCreator.NewComFolderCategoryAttribute(this.CompanyId, this.ComFolderCategory.Id, _comAttribute.Id, this.IsMultiValued, this.IsMandatory);
                ComFolderCategoryAttributes.Add(comFolderCategoryAttribute);
            }
            // A newly created attribute never appeared in the list of choices, so only a picked
            // existing attribute has its name removed.
            if (_comAttribute != null)
            {
                ComAttributes.Remove(_comAttribute.Name);
                RaisePropertyChanged(nameof(ComAttributes));
            }
            RaisePropertyChanged(nameof(ComFolderCategoryAttributes));
            AtomicDataTypeId = -1;
            AttributeName = "";
            IsMultiValued = false;
            IsMandatory = false;
        }

        /// <summary>
        /// After saving, Init is rerun with the category's Id, so it takes the existing-category
        /// path and returns to View mode with fresh server data.
        /// </summary>
        public async Task<bool> AddComFolderCategory()
        {
            var saveResult = await RepositoryContext.SaveChanges(_companyId);

            await Init(_companyId, ComFolderCategory.Id);
            return true;
        }

        /// <summary>
        /// Only the mode changes here; no entity is touched until a save or cancel.
        /// </summary>
        public void EditRecord()
        {
            PrimaryModeOfOperation = "Edit";
        }

        /// <summary>
        /// Saves every pending change in the company's context, not only this category's, and then
        /// reloads through Init.
        /// </summary>
        public async Task<bool> SaveChanges()
        {
            var saveResult = await RepositoryContext.SaveChanges(_companyId);
            await Init(_companyId, ComFolderCategory.Id);
            return true;
        }

        /// <summary>
        /// Rejects all pending changes for the company. PrimaryModeOfOperation keeps its value; its
        /// notification is only raised again so bindings reread it.
        /// </summary>
        public void CancelChanges()
        {
            RepositoryContext.RejectChanges(CompanyId);
            RaisePropertyChanged(nameof(PrimaryModeOfOperation));
        }

        /// <summary>
        /// Matching uses string.Equals, which is ordinal and case-sensitive, so typing region does
        /// not find Region, and AtomicDataTypeId falls back to -1. A match copies that attribute's
        /// data type into AtomicDataTypeId.
        /// </summary>
        public void SetComAttribute(long companyId, string attributename)
        {
            var temp = RepositoryLocal.GetAllComAttributes(companyId);
            _comAttribute = temp.FirstOrDefault(p => p.Name.Equals(attributename));
            if (_comAttribute == null)
            {
                AtomicDataTypeId = -1;
            }
            else
            {
                AtomicDataTypeId = _comAttribute.ComAtomicDataTypeId;
            }
            RaisePropertyChanged(nameof(AtomicDataTypeId));
        }

        /// <summary>
        /// Resets only the name and the data type; the multi-valued and mandatory flags keep their
        /// values.
        /// </summary>
        public void ClearTodoItem()
        {
            AtomicDataTypeId = -1;
            AttributeName = "";
        }

        public void GridControlRightClickExecute(string strAttributename)
        {
            string strTemp = strAttributename;
        }

        /// <summary>
        /// There are three cases. A link that was never saved is detached, so no save ever sends
        /// it; if its attribute is also new, that attribute is detached too and its name is
        /// dropped. A never-saved link to an existing attribute returns that name to the choices. A
        /// saved link is marked Deleted, so the next save removes it on the server, and its name
        /// becomes available again.
        /// </summary>
        public void RemoveFolderCategoryAttribute(ComFolderCategoryAttribute comFolderCategoryattribute)
        {
            if (comFolderCategoryattribute.EntityAspect.EntityState == EntityState.Added)
            {
                ComAttribute comAttribute = comFolderCategoryattribute.ComAttribute;
                if (comAttribute.EntityAspect.EntityState == EntityState.Added)
                {
                    ComAttributes.Remove(comAttribute.Name);
                    comAttribute.EntityAspect.EntityState = EntityState.Detached;
                }
                else
                {
                    ComAttributes.Add(comFolderCategoryattribute.ComAttribute.Name);
                }
                ComFolderCategoryAttributes.Remove(comFolderCategoryattribute);
                comFolderCategoryattribute.EntityAspect.EntityState = EntityState.Detached;
            }
            else
            {
                ComAttributes.Add(comFolderCategoryattribute.ComAttribute.Name);
                ComFolderCategoryAttributes.Remove(comFolderCategoryattribute);
                comFolderCategoryattribute.EntityAspect.EntityState = EntityState.Deleted;
            }
            RaisePropertyChanged(nameof(ComAttributes));
            RaisePropertyChanged(nameof(ComFolderCategoryAttributes));
        }

        /// <summary>
        /// Appends at the end, so the order of calls sets the display order of the tree items.
        /// </summary>
        public void AddNode(ComFolderCategory comFolderCategory)
        {
            ComFolderCategoryFileSystemItem itm = new ComFolderCategoryFileSystemItem(comFolderCategory);
            ComFolderCategoryFileSystemItems.Add(itm);
        }

        public void AddNode(ComTemplateFolder comTemplateFolder)
        {
            ComFolderCategoryFileSystemItem itm = new ComFolderCategoryFileSystemItem(comTemplateFolder);
            ComFolderCategoryFileSystemItems.Add(itm);
        }




        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null-conditional invoke does nothing when no view is subscribed.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
