/*
 * Drives a DevExpress dialog that creates, edits, restores, links or unlinks a company folder and
 * edits its category attributes in the property grid pGrid. The window builds a
 * MaintainFolderViewModel, makes it the DataContext, and loads it asynchronously in Init, which
 * also sets up labels, the icon button and whether the name can be edited. Attribute entities live
 * in _vm.FolderAttributeDictionary, keyed by attribute Id strings, and the grid is refreshed with
 * InvalidateData after each change. Insert and Save run in a fixed order: entity validation,
 * mandatory attribute checks, pruning empty attributes, persisting, then detaching the folder's
 * attributes before setting DialogResult. A failed persist re-attaches the pruned entries.
 */
namespace Nordetra.Views.Main.Explorer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Editors.Settings;
    using DevExpress.Xpf.PropertyGrid;
    using Breeze.Sharp;
    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.Core.Native;
    using Models.Company;
    using Helpers;
    using Repository;

    /// <summary>
    /// Interaction logic for MaintainFolderView.xaml
    /// </summary>
    public partial class MaintainFolderView : DXWindow
    {
        /// <summary>
        /// View model shared by every handler. It is created once in the constructor and never
        /// replaced, so handlers may assume it is non-null after construction succeeds.
        /// </summary>
        private readonly MaintainFolderViewModel _vm;
        /// <summary>
        /// Id of the folder after a successful insert, save or icon change. It stays 0 when the
        /// dialog ends through Close or Cancel, because those paths never assign it.
        /// </summary>
        public long comFolderId = 0;

        /// <summary>
        /// Set at the start of Init. Add_Click passes it to RepositoryCreator when it creates extra
        /// multi-valued attributes.
        /// </summary>
        public long CompanyId;

        public event EventHandler<MessageEventArgs> NewMessage;

        /// <summary>
        /// Initialises a new instance of the <see cref="MaintainFolderView"/> class.
        /// </summary>
        public MaintainFolderView(long companyId, long? comFolderParentId, long? comFolderId, string purpose = null)
        {
            try
            {
                // The view model is wired and made the DataContext before Init runs, so bindings
                // already point at it while the asynchronous load fills it in.
                this.InitializeComponent();
                _vm = new MaintainFolderViewModel();
                // Lets the view model close the window without a reference to it.
                _vm.OnRequestClose += (s, e) => this.Close();
                this.DataContext = _vm;

                // Init is async void and is not awaited, so the constructor returns before loading
                // finishes. Init catches its own failures and shows them in a message box.
                this.Init(companyId, comFolderParentId, comFolderId, purpose);
                // Template parts such as the maximize button are only looked up once the window
                // has loaded.
                this.Loaded += Form_Loaded;
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            //Hides Maximize Button
            var button = (Button)LayoutHelper.FindElementByName(this, DXWindow.ButtonParts.PART_Maximize.ToString());
            // The button is made invisible and ignores clicks instead of being removed, so the
            // window chrome keeps its layout.
            button.IsHitTestVisible = false;
            button.Opacity = 0;
        }

        /// <summary>
        /// Init.
        /// </summary>
        public async void Init(long companyId, long? comFolderParentId, long? comFolderId, string purpose)
        {
            try
            {
                // Stored before the view model load so it is set even if that load throws.
                CompanyId = companyId;
                // Initialization of the ViewModel in the View
                // All this code kept in the ViewModel
                await _vm.Init(companyId, comFolderParentId, comFolderId, purpose);

                //Formatting field data for display purpose

                ComFolderCategory comFolderCategory =  await RepositoryServer.GetComFolderCategory_ById(_vm.CompanyId, _vm.ComFolder.ComFolderCategoryId);

                // The apply-icon button appears only when the folder's category defines an icon
                // and the folder's own ComIconId is not one of the four listed ids. In every other
                // case it is collapsed.
                if(comFolderCategory.ComIconId != null)
                {
                    if(_vm.ComFolder.ComIconId == 18 || _vm.ComFolder.ComIconId == 19 || _vm.ComFolder.ComIconId == 20 || _vm.ComFolder.ComIconId == 28)
                    {
                        ElementApplyIconButton.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ElementApplyIconButton.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    ElementApplyIconButton.Visibility = Visibility.Collapsed;
                }
                

                // Produces text such as "12 Files, 3 Folders" from the view model's child counts.
                folderContains.Content = _vm.ChildFolderDocumentCount.ToString() + " Files, " + _vm.ChildFolderCount.ToString() + " Folders";
                var tmp = Fileextenstion.ToPrettySize(_vm.FolderSize, 2);
                // Shows the formatted size from ToPrettySize with two decimals, followed by the
                // exact byte count in brackets.
                folderSize.Content = tmp + " (" + _vm.FolderSize.ToString() + " bytes)";

                // Kind 8 folders always get a read-only name. Kind 7 folders get one only while
                // LinkStatus is "Linked". Any other kind keeps the name editable.
                if (_vm.ComFolder.FolderKind == 8 || _vm.ComFolder.FolderKind == 7)
                {
                    if (_vm.ComFolder.FolderKind == 8)
                    {
                        ElementName.IsReadOnly = true;
                    }
                    else if (_vm.LinkStatus == "Linked")
                    {
                        ElementName.IsReadOnly = true;
                    }
                }

                // Forces the property grid to re-read the attribute dictionary that the view model
                // load just filled.
                this.pGrid.InvalidateData();

                cmbFolderCategory.Focus();
            }
            catch (Exception exception)
            {
                string msg = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Insert.
        /// </summary>
        private async void ElementInsertButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window is disabled and the wait indicator shown first. The finally block
                // undoes both on every exit, including the early validation returns.
                _vm.WaitIndicatorText = "Adding Folder...";
                _vm.IsWaitIndicatorVisible = true;
                IsEnabled = false;

                // Stale errors are cleared before revalidating, so only the current entity state
                // is reported.
                _vm.ComFolder.EntityAspect.ValidationErrors.Clear();
                var errors = _vm.ComFolder.EntityAspect.Validate().ToList();
                if (errors.Count > 0)
                {
                    {
                        // Joins each Breeze validation message on its own line, so two errors
                        // become "msgA\nmsgB\n" in one box.
                        var errorDescription = "";
                        for (int i = 0; i < errors.Count; i++)
                        {
                            errorDescription = errorDescription + errors[i].Message + "\n";
                        }

                        MessageBox.Show(this, errorDescription, "Validation Errors");
                    }
                    return;
                }

                // Mandatory attributes are checked before any pruning, so a required but empty
                // attribute stops the insert with a message instead of being dropped.
                bool attributeDictionaryValidated = ValidateFolderAttributeDictionary();
                if (!attributeDictionaryValidated)
                    return;

                // Empty attributes are removed from tracking before persisting. If the persist
                // throws, the catch block calls AddTheRemovedEntries to undo this.
                RemoveUnrequiredEntries();

                bool insertCompleted = await _vm.AddComFolder();

                // Read after AddComFolder, so it holds the Id the folder has once the add has
                // completed.
                comFolderId = _vm.ComFolder.Id;

                var lstComFolderAttributes = _vm.ComFolder.ComFolderAttributes.ToList();
                // Works on a ToList snapshot and detaches one attribute at a time, so detaching
                // cannot disturb an enumeration of the navigation collection itself.
                while (lstComFolderAttributes?.Count > 0)
                {
                    var objComFolderAttribute = lstComFolderAttributes?[0];
                    lstComFolderAttributes?.Remove(objComFolderAttribute);
                    objComFolderAttribute.EntityAspect.Detach();
                }

                // Setting DialogResult closes the dialog. MaintainFolderView_OnClosing then checks
                // for pending changes, which is why the attributes were detached just before.
                DialogResult = true;
            }
            catch (Exception exception)
            {
                string msg = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(msg, "Error");

                // Restores the attributes that RemoveUnrequiredEntries detached or marked deleted,
                // so the user can correct the data and try again.
                AddTheRemovedEntries();
                this.pGrid.InvalidateData();
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        /// <summary>
        /// Close.
        /// </summary>
        private void ElementCloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The null-conditional operator lets Close run even when loading never produced a
            // ComFolder. In that case no attributes are detached.
            var lstComFolderAttributes = _vm.ComFolder?.ComFolderAttributes.ToList();
            while (lstComFolderAttributes?.Count > 0)
            {
                var objComFolderAttribute = lstComFolderAttributes?[0];
                lstComFolderAttributes?.Remove(objComFolderAttribute);
                objComFolderAttribute.EntityAspect.Detach();
            }
            DialogResult = false;
        }

        /// <summary>
        /// Edit.
        /// </summary>
        private void ElementEditButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Editing is delegated to the view model. The grid is refreshed so it shows
                // whatever EditRecord changed.
                _vm.EditRecord();
                this.pGrid.InvalidateData();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Removes one attribute row that the folder's category defines, but only when at least one
        /// other row for the same ComAttributeId would remain. For example, with three rows for an
        /// attribute, the selected one is marked Deleted and its key is dropped from the
        /// dictionary. With one row, a message is shown and false is returned. Rows whose attribute
        /// is not defined by the category are left in place and true is returned.
        /// </summary>
        public bool ValidateAndRemoveDictionaryEntry(KeyValuePair<string, object> dictionaryEntry)
        {
            try
            {
                ComFolderAttribute selectedcomFolderAttribute = dictionaryEntry.Value as ComFolderAttribute;

                ComFolder comFolder = selectedcomFolderAttribute.ComFolder;

                ComFolderCategoryAttribute paramobj = comFolder.ComFolderCategory.ComFolderCategoryAttributes.FirstOrDefault(q => q.ComFolderCategoryId == comFolder.ComFolderCategory.Id && q.ComAttributeId == selectedcomFolderAttribute.ComAttributeId);
                if (paramobj != null)
                {
                    var selectedcomFolderAttributes = comFolder.ComFolderAttributes.Where(q => q.ComAttributeId == selectedcomFolderAttribute.ComAttributeId).Select(p => p.ComAttributeId).ToList();

                    if (selectedcomFolderAttributes.Count > 1)
                    {
                        selectedcomFolderAttribute.EntityAspect.EntityState = EntityState.Deleted;
                        // The dictionary key is the attribute Id as a string, matching how
                        // Add_Click adds entries.
                        _vm.FolderAttributeDictionary.Remove(Convert.ToString(selectedcomFolderAttribute.Id));
                    }
                    else
                    {
                        MessageBox.Show("This entry cannot be deleted!");
                        return false;
                    }
                }

                return true;
            }
            catch (Exception exception)
            {
                string msg = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(msg, "Error");
                return false;
            }
        }

        /// <summary>
        /// Returns false and shows a message only when the category marks the attribute mandatory
        /// and all four value fields are empty. A null or empty StringValue counts as empty here.
        /// Attributes the category does not define always pass.
        /// </summary>
        public bool ValidateDictionaryEntry(KeyValuePair<string, object> dictionaryEntry)
        {

            try
            {
                ComFolderAttribute selectedcomFolderAttribute = dictionaryEntry.Value as ComFolderAttribute;

                ComFolder comFolder = selectedcomFolderAttribute.ComFolder;

                ComFolderCategoryAttribute paramobj = comFolder.ComFolderCategory.ComFolderCategoryAttributes.FirstOrDefault(q => q.ComFolderCategoryId == comFolder.ComFolderCategory.Id && q.ComAttributeId == selectedcomFolderAttribute.ComAttributeId);
                if (paramobj != null)
                {
                    if (paramobj.IsMandatory)
                    {
                        if (string.IsNullOrEmpty(selectedcomFolderAttribute.StringValue) && selectedcomFolderAttribute.IntegerValue == null && selectedcomFolderAttribute.DateTimeValue == null && selectedcomFolderAttribute.BooleanValue == null)
                        {
                            string errorDescription = string.Format("The value for attribute {0} is required", paramobj.ComAttribute.Name);
                            MessageBox.Show(errorDescription);
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception exception)
            {
                string msg = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(msg, "Error");
                return false;
            }
        }
        /// <summary>
        /// Treats an attribute as unused when all four values are null. An unsaved one, with Id
        /// below 1, is detached; for example an empty new row with Id -3 simply disappears. A saved
        /// one, such as Id 42, is marked Deleted so the persist removes it. Unlike
        /// ValidateDictionaryEntry, this test uses null, not IsNullOrEmpty, so a StringValue of ""
        /// keeps the row.
        /// </summary>
        public bool RemoveUnrequiredEntries()
        {
            try
            {
                // Iterates a snapshot of the dictionary so changing entity states cannot affect
                // the enumeration.
                var attributeDictionary = _vm.FolderAttributeDictionary.ToList();
                foreach (KeyValuePair<string, object> dictionaryEntry in attributeDictionary)
                {
                    ComFolderAttribute selectedcomFolderAttribute = dictionaryEntry.Value as ComFolderAttribute;

                    if (selectedcomFolderAttribute.StringValue == null && selectedcomFolderAttribute.BooleanValue == null && selectedcomFolderAttribute.IntegerValue == null && selectedcomFolderAttribute.DateTimeValue == null)
                    {
                        if (selectedcomFolderAttribute.Id < 1)
                        {
                            selectedcomFolderAttribute.EntityAspect.EntityState = EntityState.Detached;
                        }
                        else
                        {
                            selectedcomFolderAttribute.EntityAspect.EntityState = EntityState.Deleted;
                        }
                    }
                }
                pGrid.InvalidateData();

                return true;
            }
            catch (Exception exception)
            {
                string msg = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(msg, "Error");
                return false;
            }
        }

        /// <summary>
        /// Reverses RemoveUnrequiredEntries for entries still in the dictionary. Detached rows are
        /// re-attached as Added when their Id is below 1, or as Modified otherwise. Rows marked
        /// Deleted are attached as Modified.
        /// </summary>
        public void AddTheRemovedEntries()
        {
            var attributeDictionary = _vm.FolderAttributeDictionary.ToList();
            foreach (KeyValuePair<string, object> dictionaryEntry in attributeDictionary)
            {
                ComFolderAttribute selectedcomFolderAttribute = dictionaryEntry.Value as ComFolderAttribute;

                if (selectedcomFolderAttribute.EntityAspect.EntityState == EntityState.Detached)
                {
                    if (selectedcomFolderAttribute.Id < 1)
                    {
                        selectedcomFolderAttribute.EntityAspect.Attach(EntityState.Added);
                    }
                    else
                    {
                        selectedcomFolderAttribute.EntityAspect.Attach(EntityState.Modified);
                    }
                }
                else if (selectedcomFolderAttribute.EntityAspect.EntityState == EntityState.Deleted)
                {
                    selectedcomFolderAttribute.EntityAspect.Attach(EntityState.Modified);
                }
            }
        }
        /// <summary>
        /// Stops at the first attribute that fails ValidateDictionaryEntry, so at most one message
        /// box appears per attempt. The grid is refreshed on both the pass and the fail path.
        /// </summary>
        public bool ValidateFolderAttributeDictionary()
        {
            try
            {
                var attributeDictionary = _vm.FolderAttributeDictionary.ToList();
                foreach (KeyValuePair<string, object> dictionaryEntry in attributeDictionary)
                {
                    bool isValid = ValidateDictionaryEntry(dictionaryEntry);
                    if (!isValid)
                    {
                        pGrid.InvalidateData();
                        return false;
                    }
                }

                pGrid.InvalidateData();

                return true;
            }
            catch (Exception exception)
            {
                string msg = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(msg, "Error");
                return false;
            }
        }

        /// <summary>
        /// Save.
        /// </summary>
        private async void ElementSaveButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                IsEnabled = false;
                _vm.WaitIndicatorText = "Saving...";
                _vm.IsWaitIndicatorVisible = true;

                // Same validation sequence as Insert, but the folder is persisted with SaveChanges
                // instead of AddComFolder.
                var errors = _vm.ComFolder.EntityAspect.Validate().ToList();
                if (errors.Count > 0)
                {
                    {
                        var errorDescription = "";
                        for (int i = 0; i < errors.Count; i++)
                        {
                            errorDescription = errorDescription + errors[i].Message + "\n";
                        }

                        MessageBox.Show(this, errorDescription, "Validation Errors");
                    }
                    return;
                }

                bool attributeDictionaryValidated = ValidateFolderAttributeDictionary();
                if (!attributeDictionaryValidated)
                    return;

                // As with Insert, empty attributes are pruned here and restored in the catch block
                // if SaveChanges throws.
                RemoveUnrequiredEntries();

                bool saveCompleted = await _vm.SaveChanges();

                comFolderId = _vm.ComFolder.Id;
                var lstComFolderAttributes = _vm.ComFolder.ComFolderAttributes.ToList();
                while (lstComFolderAttributes?.Count > 0)
                {
                    var objComFolderAttribute = lstComFolderAttributes?[0];
                    lstComFolderAttributes?.Remove(objComFolderAttribute);
                    objComFolderAttribute.EntityAspect.Detach();
                }
                // Closes the dialog as successful once the attributes are detached and comFolderId
                // holds the saved Id.
                DialogResult = true;
            }
            catch (Exception exception)
            {
                string msg = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(msg, "Error");
                AddTheRemovedEntries();
                this.pGrid.InvalidateData();
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        /// <summary>
        /// Cancel.
        /// </summary>
        private void ElementCancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Outside Restore mode, pending changes are reverted. The window closes only when
                // the folder was never saved (Id below 1); for an existing folder it stays open
                // showing the reverted values.
                if (_vm.Purpose != "Restore")
                {
                    _vm.CancelChanges();
                    this.pGrid.InvalidateData();

                    if (_vm.ComFolder.Id < 1)
                    {
                        var lstComFolderAttributes = _vm.ComFolder.ComFolderAttributes.ToList();
                        while (lstComFolderAttributes?.Count > 0)
                        {
                            var objComFolderAttribute = lstComFolderAttributes?[0];
                            lstComFolderAttributes?.Remove(objComFolderAttribute);
                            objComFolderAttribute.EntityAspect.Detach();
                        }
                        DialogResult = false;
                    }
                }
                else
                {
                    // In Restore mode nothing is reverted. The attributes are detached and the
                    // dialog closes as cancelled.
                    var lstComFolderAttributes = _vm.ComFolder.ComFolderAttributes.ToList();
                    while (lstComFolderAttributes?.Count > 0)
                    {
                        var objComFolderAttribute = lstComFolderAttributes?[0];
                        lstComFolderAttributes?.Remove(objComFolderAttribute);
                        objComFolderAttribute.EntityAspect.Detach();
                    }
                    DialogResult = false;
                }
            }
            catch (Exception exception)
            {
                string msg = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Folder category selection changed.
        /// </summary>
        private void LookUpEditBase_OnSelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                ComboBoxEdit cmbFolderCategory = sender as ComboBoxEdit;
                ComFolderCategory selectedComFolderCategory = cmbFolderCategory.SelectedItem as ComFolderCategory;
                // The id is assigned only when it differs, so reselecting the same category does
                // not change the entity.
                if (_vm.ComFolder.ComFolderCategoryId != selectedComFolderCategory.Id)
                {
                    _vm.ComFolder.ComFolderCategoryId = selectedComFolderCategory.Id;
                }

                // Rebuilds the attribute rows for the chosen category before the grid is
                // refreshed.
                _vm.FillFolderAttributeDictionary(selectedComFolderCategory);


                pGrid.InvalidateData();

                // In case of new folder we need to make name blank if not fill it with name title
                if (_vm.PrimaryModeOfOperation == "New")
                {
                    _vm.ComFolder.Name = string.Empty;
                    if (selectedComFolderCategory.Name.ToLower() != "unclassified")
                    {
                        _vm.ComFolder.Name = selectedComFolderCategory.Name;
                    }
                    // Notifies bindings of the name change made directly on the entity.
                    _vm.RaisePropertyChanged("ComFolder");
                }
            }
            catch (Exception exception)
            {
                string msg = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Closing.
        /// </summary>
        private void MaintainFolderView_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // Any close, including one started by setting DialogResult, is cancelled while the
                // repository reports unsaved changes for the company.
                if (RepositoryContext.HasChanges(_vm.CompanyId))
                {
                    MessageBox.Show("Kindly complete the operation before closing this window");
                    e.Cancel = true;
                }
            }
            catch (Exception exception)
            {
                string msg = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(msg, "Error");
            }
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // Both attribute buttons ignore clicks while disabled and act only when hosted inside
            // a DevExpress editor. Otherwise they return without changes.
            if (!((Button)sender).IsEnabled) return;

            try
            {

                BaseEdit editor = BaseEdit.GetOwnerEdit(sender as DependencyObject);
                if (editor is null)
                {
                    return;
                }

                // ReSharper disable once PossibleNullReferenceException
                {
                    // The grid's selected property path is the dictionary key of the attribute row
                    // whose button was clicked.
                    string strPropertyPath = pGrid.SelectedPropertyPath;
                    var keyValuePair = _vm.FolderAttributeDictionary.FirstOrDefault(p => p.Key == strPropertyPath);
                    ComFolderAttribute selectedcomFolderAttribute = keyValuePair.Value as ComFolderAttribute;

                    ComFolder comFolder = selectedcomFolderAttribute.ComFolder;
                    ComFolderCategory ComFolderCategory = comFolder.ComFolderCategory;
                    var popcomFolderCategoryAttributes = ComFolderCategory.ComFolderCategoryAttributes.Where(q => q.ComFolderCategoryId == ComFolderCategory.Id && q.ComAttributeId == selectedcomFolderAttribute.ComAttributeId);
                    ComFolderCategoryAttribute paramobj = popcomFolderCategoryAttributes.FirstOrDefault(p => p.ComAttributeId == selectedcomFolderAttribute.ComAttributeId);
                    if (paramobj == null) return;
                    // Only multi-valued attributes get an extra row. The new entity is keyed by
                    // its own Id string, matching the keys Remove_Click looks up.
                    if (paramobj.IsMultiValued)
                    {
                        ComFolderAttribute comFolderAttribute = RepositoryCreator.NewComFolderAttribute((long)CompanyId, comFolder.Id, paramobj.ComAttributeId);
                        _vm.FolderAttributeDictionary.Add(comFolderAttribute.Id.ToString(), comFolderAttribute);
                    }
                }

                this.pGrid.InvalidateData();
            }
            catch (Exception exception)
            {
                string msg = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(msg, "Error");
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (!((Button)sender).IsEnabled) return;

            try
            {
                BaseEdit editor = BaseEdit.GetOwnerEdit(sender as DependencyObject);
                if (editor is null)
                {
                    return;
                }

                string strPropertyPath = pGrid.SelectedPropertyPath;

                // ReSharper disable once PossibleNullReferenceException
                var keyValuePair = _vm.FolderAttributeDictionary.FirstOrDefault(p => p.Key == strPropertyPath);
                // The return value is not needed here, because ValidateAndRemoveDictionaryEntry
                // shows its own message when removal is refused.
                ValidateAndRemoveDictionaryEntry(keyValuePair);

                this.pGrid.InvalidateData();
            }
            catch (Exception exception)
            {
                string msg = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// De-Link Folder.
        /// </summary>
        private async void ElementDelinkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The question defaults to No, so dismissing it with the keyboard leaves the link
                // unchanged.
                if (MessageBox.Show("You are trying to break the link between VELTEVIK and 3rd Party application on this folder. Are you sure you want to De-Link this folder?", "Delink Folder Confirmation?", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    return;
                }

                await _vm.DelinkFolder();

                // The grid is briefly enabled around the refresh and is left disabled after
                // unlinking.
                pGrid.IsEnabled = true;
                this.pGrid.InvalidateData();
                pGrid.IsEnabled = false;

                // Unlinking makes the name editable, the reverse of the read-only rule Init
                // applies to linked folders.
                ElementName.IsReadOnly = false;

            }
            catch (Exception exception)
            {
                string msg = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Re-Link Folder.
        /// </summary>
        private async void ElementRelinkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show("You are trying to re-establish the link between VELTEVIK and 3rd Party application on this folder. Are you sure you want to Re-Link this folder?", "Relink Folder Confirmation?", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    return;
                }

                await _vm.RelinkFolder();
                this.pGrid.InvalidateData();

                // A relinked folder gets the read-only name Init gives to linked kind 7 folders.
                ElementName.IsReadOnly = true;
            }
            catch (Exception exception)
            {
                string msg = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(msg, "Error");
            }
        }


        /// <summary>
        /// Apply Folder Icon
        /// </summary>
        private async void ElementApplyIconButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show("You are trying to apply icon on linked folder. Are you sure you want to apply icon?", "Change Icon Folder Confirmation?", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    return;
                }

                // The dialog closes as successful after the icon change, with the folder's
                // attributes detached the same way as after Save. A failure here shows a message
                // and keeps the window open.
                await _vm.ChangeColorToIcon();

                comFolderId = _vm.ComFolder.Id;

                var lstComFolderAttributes = _vm.ComFolder.ComFolderAttributes.ToList();
                while (lstComFolderAttributes?.Count > 0)
                {
                    var objComFolderAttribute = lstComFolderAttributes?[0];
                    lstComFolderAttributes?.Remove(objComFolderAttribute);
                    objComFolderAttribute.EntityAspect.Detach();
                }

                DialogResult = true;
            }
            catch (Exception exception)
            {
                string msg = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(msg, "Error");
            }
        }
    }
}
