/*
 * Backs an admin screen that creates, views and edits a document class and the attributes linked
 * to it, holding the state the view binds to and raising PropertyChanged for it. Init must run
 * first: it picks the company's Breeze entity manager, loads or creates the class, fills the
 * linked-attribute list, then builds the list of attribute names still free to add from it.
 * SetComAttribute picks an existing attribute by name before AddAttribute, which links that
 * attribute or creates a new one; RemoveDocumentClassAttribute undoes a link. AddComDocumentClass
 * and SaveChanges convert the lifespan to minutes, save, and rerun Init so the screen reloads in
 * view mode.
 */
using Breeze.Sharp;
using Nordetra.Extensions;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;
using Nordetra.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Nordetra.Models;

namespace Nordetra.Views.Admin
{
    public class MaintainDocumentClassViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Company-scoped Breeze entity manager, fetched from the app-wide provider in Init.
        /// </summary>
        private EntityManager _em;
        /// <summary>
        /// Set by Init or CompanyId and passed to every repository call and to the save.
        /// </summary>
        private long _companyId;
        private MstUser _loggedInUser;

        private ComDocumentClass _comDocumentClass;
        /// <summary>
        /// Links between the class and its attributes. Init fills it sorted by attribute name;
        /// AddAttribute and RemoveDocumentClassAttribute then change it.
        /// </summary>
        private ObservableCollection<ComDocumentClassAttribute> _comDocumentClassAttributes = new ObservableCollection<ComDocumentClassAttribute>();
        /// <summary>
        /// Names of attributes that can still be linked; a name leaves this list when it is linked
        /// and comes back when the link is removed.
        /// </summary>
        private ObservableCollection<string> _comAttributes = new ObservableCollection<string>();
        private ObservableCollection<ComAtomicDataType> _comAtomicDataTypes = new ObservableCollection<ComAtomicDataType>();

        /// <summary>
        /// Existing attribute chosen by SetComAttribute; while null, AddAttribute creates a new
        /// attribute from AttributeName and AtomicDataTypeId.
        /// </summary>
        private ComAttribute _comAttribute;
        private string _attributeName;
        private long _attributeId;
        /// <summary>
        /// -1 is the value this class uses for no chosen data type; it is reset to -1 after an add
        /// and on clear.
        /// </summary>
        private long _atomicDataTypeId = -1;
        private bool _isMandatory = false;
        private bool _isMultiValued = false;
        private bool _isWaitIndicatorVisible;
        private string _waitIndicatorText;

        /// <summary>
        /// Holds "New", "View" or "Edit" as set by Init and EditRecord.
        /// </summary>
        private string _primaryModeOfOperation;

        /// <summary>
        /// Units the lifespan is entered in; the save methods turn the chosen unit into minutes.
        /// </summary>
        ObservableCollection<string> _items = new ObservableCollection<string> {
       "Minutes",
       "Hours",
       "Days",
       "Months",
       "Years"
   };

        /// <summary>
        /// Init sets "Years" for a new class and "Minutes" for a loaded one, because the saved
        /// lifespan is in minutes.
        /// </summary>
        string _selectedItem;

        public event EventHandler OnRequestClose;

        public MaintainDocumentClassViewModel()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises only when a handler is attached; with no subscriber, property changes are simply
        /// not announced.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public long CompanyId { get { return _companyId; } set { _companyId = value; } }

        public MstUser LoggedInUser
        {
            get { return _loggedInUser; }
            set
            {
                _loggedInUser = value;
                RaisePropertyChanged(nameof(LoggedInUser));
            }
        }

        public string PrimaryModeOfOperation { get { return _primaryModeOfOperation; } set { _primaryModeOfOperation = value; RaisePropertyChanged(nameof(PrimaryModeOfOperation)); } }

        public string AttributeName
        {
            get { return _attributeName; }
            set
            {
                _attributeName = value;
                RaisePropertyChanged(nameof(AttributeName));
            }
        }

        public long AttributeId
        {
            get { return _attributeId; }
            set
            {
                _attributeId = value;
                RaisePropertyChanged(nameof(AttributeId));
            }
        }


        public bool IsMandatory { get { return _isMandatory; } set { _isMandatory = value; RaisePropertyChanged(nameof(IsMandatory)); } }

        public bool IsMultiValued { get { return _isMultiValued; } set { _isMultiValued = value; RaisePropertyChanged(nameof(IsMultiValued)); } }

        public long AtomicDataTypeId { get { return _atomicDataTypeId; } set { _atomicDataTypeId = value; RaisePropertyChanged(nameof(AtomicDataTypeId)); } }

        public bool IsWaitIndicatorVisible { get { return _isWaitIndicatorVisible; } set { _isWaitIndicatorVisible = value; RaisePropertyChanged(nameof(IsWaitIndicatorVisible)); } }

        public string WaitIndicatorText { get { return _waitIndicatorText; } set { _waitIndicatorText = value; RaisePropertyChanged(nameof(WaitIndicatorText)); } }

        /// <summary>
        /// Computed on each read, so the ComDocumentClass setter and Init raise its change. An
        /// entity still in the Added state has not been saved yet.
        /// </summary>
        public string Title { get { if (ComDocumentClass == null) { return null; } else if (ComDocumentClass.EntityAspect.EntityState == EntityState.Added) { return "New DocumentClass"; } else { return "DocumentClass - " + ComDocumentClass.Name; } } }

        public ComDocumentClass ComDocumentClass
        {
            get { return _comDocumentClass; }
            set
            {
                _comDocumentClass = value;
                RaisePropertyChanged(nameof(ComDocumentClass));
                RaisePropertyChanged(nameof(Title));
            }
        }

        public ObservableCollection<ComDocumentClassAttribute> ComDocumentClassAttributes
        {
            get { return _comDocumentClassAttributes; }
            set
            {
                _comDocumentClassAttributes = value;
                RaisePropertyChanged(nameof(ComDocumentClassAttributes));
            }
        }

        public ObservableCollection<string> ComAttributes
        {
            get { return _comAttributes; }
            set
            {
                _comAttributes = value;
                RaisePropertyChanged(nameof(ComAttribute));
            }
        }

        public ObservableCollection<ComAtomicDataType> ComAtomicDataTypes
        {
            get { return _comAtomicDataTypes; }
            set
            {
                _comAtomicDataTypes = value;
                RaisePropertyChanged(nameof(ComAtomicDataType));
            }
        }

        public System.Collections.IEnumerable Items
        {
            get { return this._items; }
        }

        public string SelectedItem
        {
            get { return this._selectedItem; }
            set { this._selectedItem = value; RaisePropertyChanged(nameof(SelectedItem)); }
        }
        /// <summary>
        /// Collections are cleared first so a reload after a save does not duplicate entries.
        /// ComDocumentClassAttributes must be filled before the available names are computed,
        /// because that query excludes names already linked.
        /// </summary>
        public async Task<bool> Init(long companyId, long? comDocumentClassId)
        {
            ComDocumentClassAttributes.Clear();
            ComAttributes.Clear();
            ComAtomicDataTypes.Clear();
            _em = App.EntityManagerProvider.GetCompany(companyId);

            _companyId = companyId;

            // The user is looked up in the local repository by the authentication token's user
            // name.
            var loggedInUser = RepositoryLocal.GetMstUser_ByUserName(AuthenticationToken.Username);
            LoggedInUser = loggedInUser;

            if (comDocumentClassId == null)
            {
                // Assigned through the property so bindings see the new entity. The Title
                // notification at the end covers both branches.
                ComDocumentClass = RepositoryCreator.NewComDocumentClass(companyId);
                PrimaryModeOfOperation = "New";
                SelectedItem = "Years";
            }
            else
            {
                var comDocumentClass = await RepositoryServer.GetComDocumentClass_ById(companyId, comDocumentClassId.Value);
                ComDocumentClass = comDocumentClass;

                // Reads each link's ComAttribute to sort by name, so those attributes must come
                // loaded with the class.
                var lst = (comDocumentClass.ComDocumentClassAttributes.OrderBy(p => p.ComAttribute.Name)).ToList();
                ComDocumentClassAttributes.AddRange(lst);

                PrimaryModeOfOperation = "View";
                SelectedItem = "Minutes";
            }

            var comAttributes = await RepositoryServer.GetAllComAttributes(companyId);

            // Offers only attributes flagged for manual addition whose object kind is null or
            // DocumentClass and that are not linked yet. Example: with "Author" linked and "Title"
            // free, only "Title" is listed.
            var attributeNames = (from q in comAttributes
                                  where q.IsAvailableForManualAddition == true && (q.ApplicableObjectKind == null || q.ApplicableObjectKind == CompanyObjectKind.DocumentClass) &&
                                  !(from r in ComDocumentClassAttributes select r.ComAttribute.Name).Contains(q.Name)
                                  orderby q.Name
                                  select q.Name).ToList();

            ComAttributes.AddRange(attributeNames);
            // Data types come from the local repository, so this call is not awaited.
            var atomicDatatype = RepositoryLocal.GetAllComAtomicDataTypes(companyId);
            ComAtomicDataTypes.AddRange(atomicDatatype);
            // Announced again after both branches so bindings pick up the unit, title and list
            // whichever path ran.
            RaisePropertyChanged(nameof(SelectedItem));
            RaisePropertyChanged(nameof(Title));
            RaisePropertyChanged(nameof(ComDocumentClassAttributes));
            return true;
        }
        /// <summary>
        /// Links either the attribute picked through SetComAttribute or a newly created one, then
        /// clears the input fields for the next entry.
        /// </summary>
        public void AddAttribute()
        {
            if (_comAttribute == null)
            {
                // The new attribute's Id is used at once to build the link, so creation must come
                // first.
                var comAttribute = RepositoryCreator.NewComAttribute(CompanyId, _attributeName, _atomicDataTypeId);

                var comDocumentClassattribute = RepositoryCreator.NewComDoucmentClassAttribute(CompanyId, ComDocumentClass.Id, comAttribute.Id, IsMultiValued, IsMandatory);
                ComDocumentClassAttributes.Add(comDocumentClassattribute);
            }
            else
            {
                var comDocumentClassattribute = RepositoryCreator.NewComDoucmentClassAttribute(CompanyId, ComDocumentClass.Id, _comAttribute.Id, IsMultiValued, IsMandatory);
                ComDocumentClassAttributes.Add(comDocumentClassattribute);
            }
            // Only a reused attribute's name leaves the pick list; a newly created one was never
            // in it.
            if (_comAttribute != null)
            {
                ComAttributes.Remove(_comAttribute.Name);
                RaisePropertyChanged(nameof(ComAttributes));
            }
            RaisePropertyChanged(nameof(ComDocumentClassAttributes));
            AtomicDataTypeId = -1;
            AttributeName = "";
            IsMandatory = false;
            IsMultiValued = false;
        }
        /// <summary>
        /// Converts the entered lifespan to minutes by the chosen unit. Example: 2 with "Days"
        /// becomes 2 × 24 × 60 = 2880. Months count as 30 days and years as 365; any other
        /// SelectedItem leaves the value as entered. It then saves and reloads through Init, which
        /// switches the unit to "Minutes" to match the stored value.
        /// </summary>
        public async Task<bool> AddComDocumentClass()
        {

            if (SelectedItem == "Minutes")
            {
                ComDocumentClass.LifeSpan = ComDocumentClass.LifeSpan * 1;
            }
            else if (SelectedItem == "Hours")
            {
                ComDocumentClass.LifeSpan = ComDocumentClass.LifeSpan * 60;
            }
            else if (SelectedItem == "Days")
            {
                ComDocumentClass.LifeSpan = ComDocumentClass.LifeSpan * 24 * 60;
            }
            else if (SelectedItem == "Months")
            {
                ComDocumentClass.LifeSpan = ComDocumentClass.LifeSpan * 30 * 24 * 60;
            }
            else if (SelectedItem == "Years")
            {
                ComDocumentClass.LifeSpan = ComDocumentClass.LifeSpan * 365 * 24 * 60;
            }

            // Saves through the company's repository context, then reloads by the class Id so the
            // screen shows the server state.
            var saveResult = await RepositoryContext.SaveChanges(_companyId);
            await Init(_companyId, ComDocumentClass.Id);
            return true;
        }
        /// <summary>
        /// Only changes the mode; the view decides which fields become editable.
        /// </summary>
        public void EditRecord()
        {
            PrimaryModeOfOperation = "Edit";
        }

        /// <summary>
        /// Same minute conversion, save and reload as AddComDocumentClass, used when an existing
        /// class is edited.
        /// </summary>
        public async Task<bool> SaveChanges()
        {
            if (SelectedItem == "Minutes")
            {
                ComDocumentClass.LifeSpan = ComDocumentClass.LifeSpan * 1;
            }
            else if (SelectedItem == "Hours")
            {
                ComDocumentClass.LifeSpan = ComDocumentClass.LifeSpan * 60;
            }
            else if (SelectedItem == "Days")
            {
                ComDocumentClass.LifeSpan = ComDocumentClass.LifeSpan * 24 * 60;
            }
            else if (SelectedItem == "Months")
            {
                ComDocumentClass.LifeSpan = ComDocumentClass.LifeSpan * 30 * 24 * 60;
            }
            else if (SelectedItem == "Years")
            {
                ComDocumentClass.LifeSpan = ComDocumentClass.LifeSpan * 365 * 24 * 60;
            }

            var saveResult = await RepositoryContext.SaveChanges(_companyId);
            await Init(_companyId, ComDocumentClass.Id);
            return true;
        }

        /// <summary>
        /// Reverts pending entity changes in the company context. Only PrimaryModeOfOperation is
        /// announced afterwards; the mode value itself stays as it was.
        /// </summary>
        public async void CancelChanges()
        {
            RepositoryContext.RejectChanges(CompanyId);
            RaisePropertyChanged(nameof(PrimaryModeOfOperation));
        }

        /// <summary>
        /// Matches with string.Equals, so the name must be exactly equal, case included. When a
        /// match is found, its data type fills the type field, otherwise the field goes back to -1.
        /// </summary>
        public void SetComAttribute(long companyId,string attributename)
        {
            var comAttributes = RepositoryLocal.GetAllComAttributes(companyId);
            _comAttribute = comAttributes.FirstOrDefault(p => p.Name.Equals(attributename));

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
        /// Resets the inputs used to create a new attribute.
        /// </summary>
        public void ClearTodoItem()
        {
            AtomicDataTypeId = -1;
            AttributeName = "";
        }

        public void GridControlRightClickExecute(string strAttributename)
        {
            string attrName = strAttributename;
        }
        /// <summary>
        /// What happens depends on whether the link was saved. An unsaved link is detached so the
        /// save never sees it; a saved link is marked Deleted so the next save removes it.
        /// </summary>
        public void RemoveDocumentClassAttribute(ComDocumentClassAttribute comDocumentClassattribute)
        {
            if (comDocumentClassattribute.EntityAspect.EntityState == EntityState.Added)
            {
                var comAttribute = comDocumentClassattribute.ComAttribute;
                // A new attribute created with this link is detached as well, so it is not saved
                // on its own.
                if (comAttribute.EntityAspect.EntityState == EntityState.Added)
                {
                    ComAttributes.Remove(comAttribute.Name);
                    comAttribute.EntityAspect.EntityState = EntityState.Detached;
                }
                else
                {
                    // An existing attribute becomes available to link again.
                    ComAttributes.Add(comDocumentClassattribute.ComAttribute.Name);
                }
                ComDocumentClassAttributes.Remove(comDocumentClassattribute);
                comDocumentClassattribute.EntityAspect.EntityState = EntityState.Detached;
            }
            else
            {
                // The entity stays tracked as Deleted, unlike the unsaved case, so that
                // CancelChanges can still restore it.
                ComAttributes.Add(comDocumentClassattribute.ComAttribute.Name);
                ComDocumentClassAttributes.Remove(comDocumentClassattribute);
                comDocumentClassattribute.EntityAspect.EntityState = EntityState.Deleted;
            }
            RaisePropertyChanged(nameof(ComAttributes));
            RaisePropertyChanged(nameof(ComDocumentClassAttributes));
        }
    }
}
