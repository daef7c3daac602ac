/*
 * Backs a folder properties dialog for one company's folder, which is either a new folder under a
 * parent or an existing one. Init must run first: it loads the folder, icons, selectable
 * categories, link status and child counts, and sets PrimaryModeOfOperation to "New" or "View".
 * Each assignment of PrimaryModeOfOperation rebuilds FolderAttributeDictionary from ComFolder, so
 * ComFolder must be set before it. Edit, save, cancel, delink and relink change tracked entities
 * and then save or reject them through RepositoryContext for the company. Most of these then
 * re-run Init or rebuild the attributes, so the bound properties follow the stored state.
 */
using Breeze.Sharp;
using DevExpress.Xpf.Grid;
using Nordetra.Extensions;
using Nordetra.Helpers;
using Nordetra.Models;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;
using Nordetra.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Nordetra.Views.Main.Explorer
{
    public class MaintainFolderViewModel : INotifyPropertyChanged
    {
        EntityManager _em;
        long _companyId;
        string _location;
        MstUser _loggedInUser;
        ComFolder _comFolder;
        long _comFolderCategoryId;
        FolderAttributeDictionary _folderAttributeDictionary = new FolderAttributeDictionary();
        ObservableCollection<ComIcon> _comIcons = new ObservableCollection<ComIcon>();
        ObservableCollection<ComFolderCategory> _comFolderCategories = new ObservableCollection<ComFolderCategory>();
        bool _isWaitIndicatorVisible;
        string _waitIndicatorText;
        string _primaryModeOfOperation;
        string _linkStatus;
        bool _Bool;
        string _icon;
        string _operation;
        long _childFolderCount;
        long _childFolderDocumentCount;
        long _folderSize;

        public event EventHandler OnRequestClose;

        public long CompanyId
        {
            get { return _companyId; }
        }

        #region INotifyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        public MstUser LoggedInUser
        {
            get { return _loggedInUser; }
            set { _loggedInUser = value; RaisePropertyChanged("LoggedInUser"); }
        }

        public FolderAttributeDictionary FolderAttributeDictionary
        {
            get { return _folderAttributeDictionary; }
            set { _folderAttributeDictionary = value; RaisePropertyChanged("FolderAttributeDictionary"); }
        }

        public ObservableCollection<ComIcon> ComIcons
        {
            get { return _comIcons; }
            set { _comIcons = value; RaisePropertyChanged("ComIcons"); }
        }

        public ObservableCollection<ComFolderCategory> ComFolderCategories
        {
            get { return _comFolderCategories; }
            set { _comFolderCategories = value; RaisePropertyChanged("ComFolderCategories"); }
        }

        public long ComFolderCategoryId
        {
            get { return _comFolderCategoryId; }
            set
            {
                _comFolderCategoryId = value;
                RaisePropertyChanged("ComFolderCategoryId");
            }
        }

        public long ChildFolderCount
        {
            get { return _childFolderCount; }
            set
            {
                _childFolderCount = value;
                RaisePropertyChanged("ChildFolderCount");
            }
        }

        public long ChildFolderDocumentCount
        {
            get { return _childFolderDocumentCount; }
            set
            {
                _childFolderDocumentCount = value;
                RaisePropertyChanged("ChildFolderDocumentCount");
            }
        }

        public long FolderSize
        {
            get { return _folderSize; }
            set
            {
                _folderSize = value;
                RaisePropertyChanged("FolderSize");
            }
        }

        public string PrimaryModeOfOperation
        {
            get { return _primaryModeOfOperation; }
            set
            {
                // The mode is stored before the rebuild because FillFolderAttributeDictionary
                // branches on it; ComFolder must already be assigned, since its category is read
                // here.
                _primaryModeOfOperation = value;
                FillFolderAttributeDictionary(ComFolder.ComFolderCategory);

                RaisePropertyChanged("PrimaryModeOfOperation");
            }
        }

        public string LinkStatus
        {
            get { return _linkStatus; }
            set
            {
                _linkStatus = value;
                RaisePropertyChanged("LinkStatus");
            }
        }

        /// <summary>
        /// Not cached: the result is re-evaluated on every read, and the ComFolder setter raises a
        /// change notice so bindings read it again.
        /// </summary>
        public bool AllowModificationOfProperties
        {
            get
            {
                try
                {
                    if(ComFolder == null)
                    {
                        return false;
                    }
                    // An unsaved folder (Id below 1) is editable without any permission check.
                    if (ComFolder.Id < 1)
                    {
                        return true;
                    }

                    if (ComFolder.ComFolderCategory.Name == "TEMPLATE FOLDER")
                    {
                    }

                    if (ComFolder.AllowedOperations == null)
                    {
                        // The permitted operations are fetched once per folder and awaited through
                        // Result, so this getter blocks the calling thread until the server call
                        // returns.
                        var tskGetAllowedOperations = System.Threading.Tasks.Task.Run(() => RepositoryServer.GetAllowedOperations_ByFolderId(CompanyId, ComFolder.Id));
                        ComFolder.AllowedOperations = tskGetAllowedOperations.Result;
                        // Resetting the state to Unchanged keeps this cached value from showing up
                        // as a pending edit of the folder.
                        ComFolder.EntityAspect.EntityState = EntityState.Unchanged;
                    }
                    // The list is matched token by token after splitting on commas. If Maintain's
                    // integer were 3, "1,3,7" would allow editing while "13" would not.
                    var lstComCompanyId = ComFolder.AllowedOperations.Split(',').ToList();
                    if (lstComCompanyId.Any(o=>o==((int)AdministrationOperationsEnum.Maintain).ToString()))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
                catch (System.Exception ex)
                {
                    // Any failure, including the server call, is shown to the user and treated as
                    // no permission.
                    var errorMessage = ExceptionHelper.GetCustomMessage(ex);
                    MessageBox.Show(errorMessage, "Error");

                    return false;
                }

            }
        }

        public string Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                RaisePropertyChanged("Icon");
            }
        }

        public string Operation
        {
            get { return _operation; }
            set
            {
                _operation = value;
                RaisePropertyChanged("Operation");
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
            get
            {
                // With a null ComFolder the lifted comparison is false, so the check falls through
                // to Purpose; an unsaved folder takes precedence over a "Restore" purpose.
                if (ComFolder?.Id < 1)
                {
                    return "New Folder";
                }
                else if(Purpose == "Restore")
                {
                    return "Do you wish to restore this folder (just the container, without restoring contents)?";
                }
                return "Folder Properties";
            }
        }

        public ComFolder ComFolder
        {
            get { return _comFolder; }
            set
            {
                // Notifies only when a different instance is assigned. Title and
                // AllowModificationOfProperties are raised as well because both are computed from
                // the folder.
                if (_comFolder != value)
                {
                    _comFolder = value;
                    RaisePropertyChanged("ComFolder");
                    RaisePropertyChanged("Title");
                    RaisePropertyChanged("AllowModificationOfProperties");
                }
            }
        }

        public string Location
        {
            get { return _location; }
            set
            {
                _location = value;
                RaisePropertyChanged("Location");
                RaisePropertyChanged("Title");
            }
        }

        public string _purpose { get; set; }

        public string Purpose
        {
            get { return _purpose; }
            set
            {
                _purpose = value;
                RaisePropertyChanged("Purpose");
            }
        }

        public bool Bool
        {
            get { return _Bool; }
            set
            {
                _Bool = value;
                RaisePropertyChanged("Bool");
            }
        }


        /// <summary>
        /// Loads or creates the folder and fills every bound list. Without comFolderId,
        /// comFolderParentId must have a value and a new folder is created under that parent in
        /// "New" mode. With comFolderId, the existing folder is loaded in "View" mode. The save and
        /// cancel paths call this again with the folder's Id to reload it.
        /// </summary>
        public async Task<bool> Init(long companyId, long? comFolderParentId, long? comFolderId, string purpose)
        {
            _em = App.EntityManagerProvider.GetCompany(companyId);
            _companyId = companyId;

            var loggedInUser = RepositoryLocal.GetMstUser_ByUserName(AuthenticationToken.Username);
            LoggedInUser = loggedInUser;

            Purpose = purpose;

            var lstComIcons = RepositoryLocal.GetComIcons_Folders(_companyId);
            // Clear and AddRange refill the same collection instance, so bindings to ComIcons keep
            // working across repeated Init calls.
            ComIcons.Clear();
            ComIcons.AddRange(lstComIcons);

            if (!comFolderId.HasValue)
            {
                var comFolderParent = await RepositoryComFolder.FetchFolder(CompanyId, comFolderParentId.Value, "", "");

                Location = comFolderParent.NamePath;
                ComFolder = RepositoryCreator.NewComFolder(CompanyId, comFolderParentId.Value, comFolderParent.Depth);
                ComFolderCategoryId = ComFolder.ComFolderCategoryId;

                // Must follow the ComFolder assignment: this setter builds the attribute set from
                // the new folder's category.
                PrimaryModeOfOperation = "New";
            }
            else
            {
                var lst = await RepositoryComFolder.GetComFolderAttributes_ByComFolderId(CompanyId, comFolderId.Value);

                ComFolder = await RepositoryComFolder.FetchFolder(CompanyId, comFolderId.Value, "", "");

                Location = ComFolder.NamePath;
                ComFolderCategoryId = ComFolder.ComFolderCategoryId;
                PrimaryModeOfOperation = "View";

                //get link status
                var comAttribute = RepositoryLocal.GetComAttribute_ByName(CompanyId, "FOLDER LINK STATUS");
                // When the company defines a "FOLDER LINK STATUS" attribute, LinkStatus defaults
                // to "NotApplicable" and takes the folder's stored value only when that value is
                // non-empty. When the attribute is absent, LinkStatus keeps its previous value.
                if (comAttribute != null)
                {
                    LinkStatus = "NotApplicable";
                    var fldtLinkedStatus = lst.FirstOrDefault(q => q.ComAttributeId == comAttribute.Id);
                    if (fldtLinkedStatus != null)
                    {
                        if(!string.IsNullOrEmpty(fldtLinkedStatus.StringValue))
                        {
                            LinkStatus = fldtLinkedStatus.StringValue;
                        }
                    }
                }

                
                // Child folder count, document count and size are each queried with the folder's
                // ObjectState passed along.
                ChildFolderCount = await RepositoryComFolder.GetFolderCount(CompanyId, comFolderId.Value, ComFolder.ObjectState);
                ChildFolderDocumentCount = await RepositoryComFolder.GetFolderDocumentCount(CompanyId, comFolderId.Value, ComFolder.ObjectState);
                FolderSize = await RepositoryComFolder.GetFolderSize(CompanyId, comFolderId.Value, ComFolder.ObjectState);
            }

            // If the folder's own category is not open for manual selection, every active category
            // is listed, since the filtered list would leave out the category the folder already
            // has. Otherwise only active, manually selectable categories are offered.
            if (!ComFolder.ComFolderCategory.IsAvailableForManualSelection)
            {
                var comFolderCategories = RepositoryLocal.GetAllComFolderCategories(_companyId).Where(p => p.IsActive);
                ComFolderCategories.Clear();
                ComFolderCategories.AddRange(comFolderCategories);
            }
            else
            {
                var comFolderCategories = RepositoryLocal.GetAllComFolderCategories(_companyId).Where(p => p.IsAvailableForManualSelection && p.IsActive).ToList();
                ComFolderCategories.Clear();
                ComFolderCategories.AddRange(comFolderCategories);
            }

            // FolderKind is compared with the integer values of FolderKindsEnum. Any kind other
            // than Cabinet or Site gets the plain folder icon and "Add Folder".
            if (ComFolder.FolderKind == Convert.ToInt32(FolderKindsEnum.Cabinet))
            {
                Icon = "pack://application:,,,/Nordetra;component/Images/nordetra/open-cabinet.gif";
                Operation = "Add " + FolderKindsEnum.Cabinet.ToString();
            }
            else if (ComFolder.FolderKind == Convert.ToInt32(FolderKindsEnum.Site))
            {
                Icon = "pack://application:,,,/Nordetra;component/Images/nordetra/close-site.gif";
                Operation = "Add " + FolderKindsEnum.Site.ToString();
            }
            else
            {
                Icon = "pack://application:,,,/Nordetra;component/Images/Folder_Closed.png";
                Operation = "Add " + FolderKindsEnum.Folder.ToString();
            }

            // Raised again explicitly because the ComFolder setter stays silent when the same
            // instance is assigned during a reload.
            RaisePropertyChanged("ComFolder");
            RaisePropertyChanged("ComFolderCategoryId");
            RaisePropertyChanged("Title");

            return true;
        }

        /// <summary>
        /// Rebuilds FolderAttributeDictionary, keyed by attribute Id as text, for the current mode.
        /// "View" shows every stored attribute of the folder. Other modes show only attributes that
        /// the given category does not manage automatically, creating new attribute entities where
        /// the folder lacks one.
        /// </summary>
        public void FillFolderAttributeDictionary(ComFolderCategory comFolderCategory)
        {
            FolderAttributeDictionary.Clear();

            // Unsaved attributes from an earlier rebuild are detached first so that switching
            // modes does not pile up duplicates. The list is copied with ToList so the loop works
            // on a snapshot rather than the live collection.
            var lstAddedFolderAttribute = ComFolder.ComFolderAttributes.Where(p => p.EntityAspect.EntityState == EntityState.Added).ToList();
            while (lstAddedFolderAttribute.Count > 0)
            {
                var tt = lstAddedFolderAttribute[0];
                tt.EntityAspect.EntityState = EntityState.Detached;
                lstAddedFolderAttribute.Remove(tt);
            }

            if (ComFolder == null) return;

            // With no mode set yet, the dictionary stays empty.
            if (PrimaryModeOfOperation == null) return;
            if (PrimaryModeOfOperation == "View")
            {
                var lstFolderCategoryAttribute = ComFolder.ComFolderAttributes;

                foreach (var ttt in lstFolderCategoryAttribute)
                {
                    FolderAttributeDictionary.Add(ttt.Id.ToString(), ttt);
                }
            }
            else
            {
                if (ComFolder.Id < 1)
                {
                    // For an unsaved folder, every non-auto-managed category attribute gets a
                    // fresh entity; Boolean ones start at false.
                    var lstFolderCategoryAttribute = comFolderCategory.ComFolderCategoryAttributes.Where(p => p.IsValueAutoManaged == false).ToList();
                    foreach (var oo in lstFolderCategoryAttribute)
                    {
                        var tt = RepositoryCreator.NewComFolderAttribute(CompanyId, ComFolder.Id, oo.ComAttributeId);

                        if (oo.ComAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.Boolean)
                        {
                            tt.BooleanValue = false;
                        }

                        FolderAttributeDictionary.Add(tt.Id.ToString(), tt);
                    }
                }
                else
                {
                    // Example: with non-auto-managed category attributes A, B and C and stored
                    // attributes A and D, the result is the existing A plus new B and C, while D
                    // is left out.
                    var lstFolderCategoryAttribute = comFolderCategory.ComFolderCategoryAttributes.Where(p => p.IsValueAutoManaged == false).Select(q => q.ComAttributeId).ToList();
                    var lstFolderAttribute = ComFolder.ComFolderAttributes.Where(p => lstFolderCategoryAttribute.Contains(p.ComAttributeId)).ToList();

                    foreach (var ttt in lstFolderAttribute)
                    {
                        FolderAttributeDictionary.Add(ttt.Id.ToString(), ttt);
                    }

                    var existing = ComFolder.ComFolderAttributes.Select(p => p.ComAttributeId).ToList();
                    var lstToCreate = lstFolderCategoryAttribute.Where(p => !existing.Contains(p)).ToList();
                    foreach (var xxx in lstToCreate)
                    {
                        var tt = RepositoryCreator.NewComFolderAttribute(CompanyId, ComFolder.Id, xxx);
                        FolderAttributeDictionary.Add(tt.Id.ToString(), tt);
                    }
                }

                RaisePropertyChanged("FolderAttributeDictionary");
            }

        }

        /// <summary>
        /// Saves all pending changes of the company context, then reloads through Init in View mode
        /// by the folder's Id. The save result is not inspected, and true is returned.
        /// </summary>
        public async Task<bool> AddComFolder()
        {
            var saveResult = await RepositoryContext.SaveChanges(_companyId);

            await Init(_companyId, null, ComFolder.Id, null);

            return true;
        }

        /// <summary>
        /// BeginEdit opens an edit on the entity. The "Edit" mode then rebuilds the attributes and
        /// creates entities for category attributes the folder is missing.
        /// </summary>
        public void EditRecord()
        {
            ComFolder.EntityAspect.Entity.BeginEdit();
            PrimaryModeOfOperation = "Edit";
        }

        /// <summary>
        /// Same flow as AddComFolder. Init receives a null purpose, so Purpose is cleared by the
        /// reload.
        /// </summary>
        public async Task<bool> SaveChanges()
        {
            var saveResult = await RepositoryContext.SaveChanges(_companyId);

            await Init(_companyId, null, ComFolder.Id, null);
            return true;
        }

        /// <summary>
        /// Pending changes for the whole company are rejected before any mode switch. This method
        /// is async void, so callers cannot await the reload. From "Edit" it returns to "View" and
        /// re-runs Init; in "New" the mode stays as it is and only the notification is raised.
        /// </summary>
        public async void CancelChanges()
        {
            RepositoryContext.RejectChanges(CompanyId);
            if (PrimaryModeOfOperation == "Edit")
            {
                PrimaryModeOfOperation = "View";
                await Init(CompanyId, null, ComFolder.Id, null);
            }
            RaisePropertyChanged("PrimaryModeOfOperation");
        }

        /// <summary>
        /// Acts only when the company defines "FOLDER LINK STATUS" and the folder's stored value is
        /// exactly "Linked". That value becomes "Delinked", is saved and mirrored into LinkStatus,
        /// and the attributes are rebuilt. Any other state leaves everything unchanged, and true is
        /// returned either way.
        /// </summary>
        public async Task<bool> DelinkFolder()
        {
            //get link status
            var comAttribute = RepositoryLocal.GetComAttribute_ByName(CompanyId, "FOLDER LINK STATUS");
            if (comAttribute != null)
            {
                var lst = await RepositoryComFolder.GetComFolderAttributes_ByComFolderId(CompanyId, ComFolder.Id);
                var fldtLinkedStatus = lst.FirstOrDefault(q => q.ComAttributeId == comAttribute.Id);

                if (fldtLinkedStatus != null)
                {
                    if (fldtLinkedStatus.StringValue == "Linked")
                    {
                        fldtLinkedStatus.StringValue = "Delinked";

                        var saveResult = await RepositoryContext.SaveChanges(_companyId);
                        LinkStatus = "Delinked";
                        FillFolderAttributeDictionary(ComFolder.ComFolderCategory);
                        RaisePropertyChanged("ComFolder");
                    }
                }
            }
            return true;
        }
        
        /// <summary>
        /// Applies only when the category has an external application code, the folder has a stored
        /// "FOLDER COLOUR" attribute and the category has an icon id.
        /// </summary>
        public async Task<bool> ChangeColorToIcon()
        {
            var comFolderCategory = RepositoryLocal.GetComFolderCategory_ById(CompanyId, ComFolder.ComFolderCategoryId);

            if (comFolderCategory.ComExternalApplicationCd != null)
            {
                var comAttribute = RepositoryLocal.GetComAttribute_ByName(CompanyId, "FOLDER COLOUR");
                var lstFolderAttributes = await RepositoryComFolder.GetComFolderAttributes_ByComFolderId(CompanyId, ComFolder.Id);

                var fldColorAttribute = lstFolderAttributes.FirstOrDefault(q => q.ComAttributeId == comAttribute.Id);
                var comFolder = await RepositoryComFolder.FetchFolder(CompanyId, ComFolder.Id, "", "");

                if (fldColorAttribute != null)
                {
                    if (comFolderCategory.ComIconId != null)
                    {

                        // Searches IconsEnum for the member whose integer equals the category's
                        // ComIconId. That member's name is saved as the colour, then the folder's
                        // ComIconId is set and saved in a second call. If no member matches,
                        // nothing is written.
                        foreach (var icon in Enum.GetValues(typeof(IconsEnum)))
                        {
                            if (Convert.ToInt32(icon) == comFolderCategory.ComIconId)
                            {
                                fldColorAttribute.StringValue = Convert.ToString(icon);
                                var saveResult1 = await RepositoryContext.SaveChanges(_companyId);
                                comFolder.ComIconId = (int)comFolderCategory.ComIconId;

                                var saveResult2 = await RepositoryContext.SaveChanges(_companyId);

                                break;
                            }

                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Mirrors DelinkFolder: only a stored "Delinked" value is switched back to "Linked". The
        /// change is saved and copied to LinkStatus, followed by an attribute rebuild.
        /// </summary>
        public async Task<bool> RelinkFolder()
        {
            //get link status
            var comFolderLinkStatusAttr = RepositoryLocal.GetComAttribute_ByName(CompanyId, "FOLDER LINK STATUS");
            var comFolderCategoryAttr = RepositoryLocal.GetComAttribute_ByName(CompanyId, "FOLDER CATEGORY");
            if (comFolderLinkStatusAttr != null)
            {
                var lst = await RepositoryComFolder.GetComFolderAttributes_ByComFolderId(CompanyId, ComFolder.Id);
                var fldtLinkedStatus = lst.FirstOrDefault(q => q.ComAttributeId == comFolderLinkStatusAttr.Id);

                if (fldtLinkedStatus != null)
                {
                    if (fldtLinkedStatus.StringValue == "Delinked")
                    {
                        var fldtCategory = lst.FirstOrDefault(q => q.ComAttributeId == comFolderCategoryAttr.Id);

                        fldtLinkedStatus.StringValue = "Linked";

                        var saveResult = await RepositoryContext.SaveChanges(_companyId);
                        LinkStatus = "Linked";
                        FillFolderAttributeDictionary(ComFolder.ComFolderCategory);
                        RaisePropertyChanged("ComFolder");
                    }
                }
            }
            return true;
        }
    }
}
