/*
 * Runs a dialog that creates or edits a task document: its description, dates, document class,
 * typed attribute values shown in the property grid `pGrid`, and the list of task participants.
 * The view model is built in the constructor and loaded asynchronously. Grid buttons then edit
 * `_vm.DocumentAttributeDictionary`, whose keys are attribute ids as strings and whose values are
 * `ComDocumentAttribute` entities. Insert and Save run the same checks in order: description,
 * dates, owner and supervisor rules, entity validation, then mandatory attributes. They then mark
 * empty attributes for removal and save through `RepositoryContext`. Closing is blocked while
 * unsaved changes remain, so the window is left through Save, Insert or Cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.PropertyGrid;
using Nordetra.Helpers;
using Nordetra.Models.Company;
using Nordetra.Repository;
using Nordetra.Views.Main;

namespace Nordetra.Views.TaskDialogs
{
    /// <summary>
    /// Interaction logic for MaintainTaskDocumentView.xaml
    /// </summary>
    public partial class MaintainTaskDocumentView : DXWindow
    {
        /// <summary>
        /// Shared by every handler; each reads or edits entities through this view model and then
        /// calls `pGrid.InvalidateData` so the grid shows the change.
        /// </summary>
        private readonly MaintainTaskDocumentViewModel _vm;

        /// <summary>
        /// Set from `_vm.ComDocument.Id` only after a successful save, so the caller can read the
        /// saved task's id once the dialog returns true.
        /// </summary>
        public long ComTaskId;
        public event EventHandler<MessageEventArgs> NewMessage;

        /// <summary>
        /// `comTaskId` is nullable; the view model's `Init` receives it unchanged, together with
        /// the folder, company and description.
        /// </summary>
        public MaintainTaskDocumentView(long companyId, long comFolderId, long? comTaskId, string taskDescription)
        {
            this.InitializeComponent();

            _vm = new MaintainTaskDocumentViewModel();
            this.DataContext = _vm;
            // `Init` is async void and is not awaited here, so the window can appear before the
            // view model has finished loading.
            this.Init(companyId, comFolderId, comTaskId, taskDescription);
            Loaded += Form_Loaded;
        }

        /// <summary>
        /// Hides the window's own close button and makes it ignore clicks. The user must then leave
        /// through the dialog's buttons, which keeps the close path under the Closing check.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            Button button = (Button)LayoutHelper.FindElementByName(this, DXWindow.ButtonParts.PART_CloseButton.ToString());
            button.IsHitTestVisible = false;
            button.Opacity = 0;
        }

        /// <summary>
        /// Exceptions are caught here because an async void method has no task for the caller to
        /// observe. A load failure is shown as a message box and the window stays open.
        /// </summary>
        public async void Init(long companyId, long comFolderId, long? comTaskId, string taskDescription)
        {
            try
            {
                await _vm.Init(companyId, comFolderId, comTaskId, taskDescription);
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Removes one attribute value row. A value whose attribute is defined on the document's
        /// class can be removed only while the document holds more than one value for that
        /// attribute. For example, two rows for attribute 7 allow one to go, but a single row is
        /// refused. A value whose attribute is not on the class can always be removed. Returns
        /// false when removal is refused or throws.
        /// </summary>
        public bool ValidateAndRemoveDictionaryEntry(KeyValuePair<string, object> dictionaryEntry)
        {
            try
            {
                string lastKey = pGrid.SelectedPropertyPath;
                var selectedComDocumentAttribute =
                    (dictionaryEntry.Value as ComDocumentAttribute);

                var comDocument = selectedComDocumentAttribute.ComDocument;
                // Looks up the class's definition of this attribute. A null result means the
                // attribute is an extra value outside the document class.
                var match = comDocument.ComDocumentClass.ComDocumentClassAttributes.FirstOrDefault(q =>
                    q.ComDocumentClassId == comDocument.ComDocumentClass.Id &&
                    q.ComAttributeId == selectedComDocumentAttribute.ComAttributeId);
                if (match != null)
                {
                    // Counts every document attribute that shares this attribute id, including the
                    // selected one.
                    var list = comDocument.ComDocumentAttributes.Where(q => q.ComAttributeId == selectedComDocumentAttribute.ComAttributeId).Select(p => p.ComAttributeId).ToList();
                    if (list.Count > 1)
                    {
                        // Marking the entity Deleted lets the next save remove it. The dictionary
                        // entry is dropped by its id key so the grid no longer lists it.
                        selectedComDocumentAttribute.EntityAspect.EntityState = Breeze.Sharp.EntityState.Deleted;
                        bool exited = _vm.DocumentAttributeDictionary.Remove(Convert.ToString(selectedComDocumentAttribute.Id));
                    }
                    else
                    {
                        MessageBox.Show("This entry cannot be deleted!", null, MessageBoxButton.OK, MessageBoxImage.Information);
                        return false;
                    }
                }
                else
                {
                    selectedComDocumentAttribute.EntityAspect.EntityState = Breeze.Sharp.EntityState.Deleted;
                    bool exited = _vm.DocumentAttributeDictionary.Remove(Convert.ToString(selectedComDocumentAttribute.Id));
                }
                return true;
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
                return false;
            }
        }

        /// <summary>
        /// Checks one entry against its class definition. When the class marks the attribute
        /// mandatory, at least one of the four typed values must be non-null. Only null counts as
        /// missing, so an empty `StringValue` passes. Attributes not on the class, or not
        /// mandatory, always pass.
        /// </summary>
        public bool ValidateDictionaryEntry(KeyValuePair<string, object> dictionaryEntry)
        {
            try
            {
                var selectedcomDocumentAttribute =
                    (dictionaryEntry.Value as ComDocumentAttribute);
                var comDocument = selectedcomDocumentAttribute.ComDocument;
                var match = comDocument.ComDocumentClass.ComDocumentClassAttributes.FirstOrDefault(q =>
                    q.ComDocumentClassId == comDocument.ComDocumentClassId &&
                    q.ComAttributeId == selectedcomDocumentAttribute.ComAttributeId);
                if (match != null)
                {
                    if (match.IsMandatory)
                    {
                        // All four typed slots are tested because a value may be stored in any one
                        // of them, depending on the attribute's type.
                        if (selectedcomDocumentAttribute.StringValue == null && selectedcomDocumentAttribute.IntegerValue == null &&
                            selectedcomDocumentAttribute.DateTimeValue == null && selectedcomDocumentAttribute.BooleanValue == null)
                        {
                            var messageBoxText = string.Format("The value for attribute {0} is required",
                                match.ComAttribute.Name);
                            MessageBox.Show(messageBoxText);
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
                return false;
            }
        }

        /// <summary>
        /// Validates a snapshot of the dictionary and stops at the first failing entry, so at most
        /// one "required" message appears per attempt. The grid is refreshed on both the pass and
        /// fail paths.
        /// </summary>
        public bool ValidateDocumentAttributeDictionary()
        {
            try
            {
                var dctionaryList = _vm.DocumentAttributeDictionary.ToList();
                foreach (var dictionaryEntry in dctionaryList)
                {
                    var exists = ValidateDictionaryEntry(dictionaryEntry);
                    if (!exists)
                    {
                        pGrid.InvalidateData();
                        return false;
                    }
                }
                pGrid.InvalidateData();
                return true;
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
                return false;
            }
        }

        /// <summary>
        /// Prepares the document for saving by dropping attribute rows that hold no value. Here an
        /// empty string counts as no value. Rows with `Id` below 1 are treated as never saved and
        /// detached, so the save does not insert them. Other rows are marked Deleted so the save
        /// removes them. Entries stay in the dictionary, which lets `AddTheRemovedEntries` find
        /// them again.
        /// </summary>
        public bool RemoveUnrequiredEntries()
        {
            try
            {
                var dctionaryList = _vm.DocumentAttributeDictionary.ToList();
                foreach (var dictionaryEntry in dctionaryList)
                {
                    var attribute = (dictionaryEntry.Value as ComDocumentAttribute);
                    if (string.IsNullOrEmpty(attribute.StringValue) && attribute.BooleanValue == null && attribute.IntegerValue == null &&
                        attribute.DateTimeValue == null)
                    {
                        if (attribute.Id < 1)
                        {
                            attribute.EntityAspect.EntityState = Breeze.Sharp.EntityState.Detached;
                        }
                        else
                        {
                            attribute.EntityAspect.EntityState = Breeze.Sharp.EntityState.Deleted;
                        }
                    }
                }
                pGrid.InvalidateData();
                return true;
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
                return false;
            }
        }

        /// <summary>
        /// Reverses `RemoveUnrequiredEntries` after a failed insert, so the user can correct the
        /// form and try again. A detached row with `Id` below 1 is reattached as Added. Any other
        /// detached row, and any Deleted row, is reattached as Modified.
        /// `ElementInsertButton_Click` calls this from its catch block.
        /// </summary>
        public void AddTheRemovedEntries()
        {
            var dctionaryList = _vm.DocumentAttributeDictionary.ToList();
            foreach (var dictionaryEntry in dctionaryList)
            {
                var attribute = (dictionaryEntry.Value as ComDocumentAttribute);
                if (attribute.EntityAspect.EntityState == Breeze.Sharp.EntityState.Detached)
                {
                    if (attribute.Id < 1)
                    {
                        attribute.EntityAspect.Attach(Breeze.Sharp.EntityState.Added);
                    }
                    else
                    {
                        attribute.EntityAspect.Attach(Breeze.Sharp.EntityState.Modified);
                    }
                }
                else if (attribute.EntityAspect.EntityState == Breeze.Sharp.EntityState.Deleted)
                {
                    attribute.EntityAspect.Attach(Breeze.Sharp.EntityState.Modified);
                }
            }
        }

        /// <summary>
        /// The `IsEnabled` check drops clicks from a disabled button. The owner-edit check ignores
        /// buttons that are not hosted inside an editor.
        /// </summary>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (!((Button)sender).IsEnabled) return;
            try
            {


                var ownerEdit = BaseEdit.GetOwnerEdit((FrameworkElement)sender);
                if (ownerEdit == null)
                {
                    return;
                }

                string strPropertyPath = pGrid.SelectedPropertyPath;
                // The selected property path is used as the dictionary key. If nothing matches,
                // `FirstOrDefault` yields a pair with a null value.
                // `ValidateAndRemoveDictionaryEntry` then throws inside its own try, shows the
                // error, and removes nothing.
                KeyValuePair<string, object> dictionaryEntry = _vm.DocumentAttributeDictionary.FirstOrDefault(p => p.Key == strPropertyPath);

                // The result is not checked because the remove method already reports a refusal to
                // the user. The grid is refreshed either way.
                ValidateAndRemoveDictionaryEntry(dictionaryEntry);
                pGrid.InvalidateData();
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Adds another empty value row for the selected attribute. This happens only when the
        /// attribute is not defined on the document's class or the class marks it multi-valued. In
        /// every other case the click just refreshes the grid.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (!((Button)sender).IsEnabled) return;
            try
            {
                var ownerEdit = BaseEdit.GetOwnerEdit((FrameworkElement)sender);
                if (ownerEdit == null)
                {
                    return;
                }

                string strPropertyPath = pGrid.SelectedPropertyPath;
                KeyValuePair<string, object> dictionaryEntry = _vm.DocumentAttributeDictionary.FirstOrDefault(p => p.Key == strPropertyPath);


                var selectedcomDocumentAttribute =
                    (dictionaryEntry.Value as ComDocumentAttribute);
                var comDocument = selectedcomDocumentAttribute.ComDocument;
                var comDocumentClass = comDocument.ComDocumentClass;
                var lstDocumentClassAttributes = comDocumentClass.ComDocumentClassAttributes.Where(q =>
                    q.ComDocumentClassId == comDocumentClass.Id &&
                    q.ComAttributeId == selectedcomDocumentAttribute.ComAttributeId).ToList();
                var match = lstDocumentClassAttributes.FirstOrDefault(p => p.ComAttributeId == selectedcomDocumentAttribute.ComAttributeId);
                if (match == null || match.IsMultiValued)
                {
                    var newValue = RepositoryCreator.NewComDocumentAttribute(_vm.CompanyId, comDocument.Id, selectedcomDocumentAttribute.ComAttributeId);
                    // The new row reuses the selected row's list of values, so it offers the same
                    // choices.
                    newValue.ListOfValues = selectedcomDocumentAttribute.ListOfValues;
                    // The new entity's id becomes its dictionary key, matching the keys that the
                    // remove path and `ValidateAndRemoveDictionaryEntry` use.
                    _vm.DocumentAttributeDictionary.Add(newValue.Id.ToString(), newValue);
                }
                pGrid.InvalidateData();
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Validates and saves the task, then closes the dialog with a true result. Each failed
        /// check shows a message and returns early. The finally block re-enables the window and
        /// hides the wait indicator on every exit path, including those early returns.
        /// </summary>
        private async void ElementInsertButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_vm.Description.Trim() == "")
                {
                    MessageBox.Show(this, "Description is required.", null, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Rejects a start date later than the due date; equal dates are allowed.
                if (_vm.FromDate > _vm.ToDate)
                {
                    MessageBox.Show(this, "Task due-date can not be less than start-date.", null, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                _vm.WaitIndicatorText = "Adding Folder...";
                _vm.IsWaitIndicatorVisible = true;
                this.IsEnabled = false;

                // With two participants both flagged as owner, `ownerCount` is 2, so a message is
                // shown and nothing is saved.
                int ownerCount = _vm.TaskParticipants.Count(p => p.IsOwner);
                if (ownerCount > 1)
                {
                    MessageBox.Show("Only one user can be owner of the task.", null, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                int superVisorCount = _vm.TaskParticipants.Count(p => p.IsSupervisor);
                if (superVisorCount > 1)
                {
                    MessageBox.Show("Only one user can be supervisor of the task.", null, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                var supervisorSid = _vm.TaskParticipants.FirstOrDefault(p => p.IsSupervisor)?.ComUserSid;
                var ownerSid = _vm.TaskParticipants.FirstOrDefault(p => p.IsOwner)?.ComUserSid;

                // Blocks one user being both owner and supervisor. The check only applies when
                // both roles are filled with a non-empty sid.
                if (!string.IsNullOrEmpty(supervisorSid) && !string.IsNullOrEmpty(ownerSid) && supervisorSid == ownerSid)
                {
                    MessageBox.Show("Both Supervisor & Owner of task can not be same.", null, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // When `TaskKind` is false, the task must have exactly one owner. When it is true,
                // a task with no owner is accepted.
                if (!_vm.TaskKind)
                {
                    if (ownerCount == 0)
                    {
                        MessageBox.Show("Task should have a owner.", null, MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }
                int supervisorCount = _vm.TaskParticipants.Count(p => p.IsSupervisor);
                if (supervisorCount > 1)
                {
                    MessageBox.Show("Only one user can be supervisor of the task.", null, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // These reminder fields are set before entity validation so that the validators
                // see them.
                _vm.ComDocument.TaskReminOn = "OnStartDate";
                _vm.ComDocument.RemindeMeBeforeDays = _vm.RemindMeBeforeDays;

                // Collects every entity validation error into a single message, one error per
                // line, instead of stopping at the first.
                var errors = _vm.ComDocument.EntityAspect.Validate().ToList();
                if (errors.Count > 0)
                {
                    string errorDescription = "";
                    for (int i = 0; i < errors.Count; i++)
                    {
                        errorDescription += errors[i].Message + "\n";
                    }
                    MessageBox.Show(this, errorDescription, "Validation Error");
                    return;
                }

                // Mandatory attributes are checked before empty rows are removed. A mandatory row
                // left empty therefore stops the save here and is not silently dropped.
                var exists = ValidateDocumentAttributeDictionary();
                if (!exists) return;

                RemoveUnrequiredEntries();

                // The id is read after the save, so the caller receives the id as it stands once
                // the document is stored.
                await RepositoryContext.SaveChanges(_vm.CompanyId);
                this.ComTaskId = _vm.ComDocument.Id;
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // After a failed save, the attribute rows removed or detached for saving are
                // restored so the form matches what the user sees.
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
                AddTheRemovedEntries();
                pGrid.InvalidateData();
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        /// <summary>
        /// Saves an existing task. It runs the same checks in the same order as
        /// `ElementInsertButton_Click`, and the finally block restores the window on every exit.
        /// </summary>
        private async void ElementSaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window is disabled before validation here. Early returns still reach the
                // finally block, which re-enables it.
                IsEnabled = false;
                _vm.WaitIndicatorText = "Saving...";
                _vm.IsWaitIndicatorVisible = true;

                if (_vm.Description.Trim() == "")
                {
                    MessageBox.Show(this, "Task description is required.", null, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (_vm.FromDate > _vm.ToDate)
                {
                    MessageBox.Show(this, "Task due-date can not less than task start-date.", null, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                int ownerCount = _vm.TaskParticipants.Count(p => p.IsOwner);
                if (ownerCount > 1)
                {
                    MessageBox.Show("Only one user can be owner of the task.", null, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                int superVisorCount = _vm.TaskParticipants.Count(p => p.IsSupervisor);
                if (superVisorCount > 1)
                {
                    MessageBox.Show("Only one user can be supervisor of the task.", null, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                var supervisorSid = _vm.TaskParticipants.FirstOrDefault(p => p.IsSupervisor)?.ComUserSid;
                var ownerSid = _vm.TaskParticipants.FirstOrDefault(p => p.IsOwner)?.ComUserSid;

                if (!string.IsNullOrEmpty(supervisorSid) && !string.IsNullOrEmpty(ownerSid) && supervisorSid == ownerSid)
                {
                    MessageBox.Show("Both Supervisor & Owner of task can not be same.", null, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (!_vm.TaskKind)
                {
                    if (ownerCount == 0)
                    {
                        MessageBox.Show("Task should have a owner.", null, MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }

                var errors = _vm.ComDocument.EntityAspect.Validate().ToList();
                if (errors.Count > 0)
                {
                    string errorDescription = "";
                    for (int i = 0; i < errors.Count; i++)
                    {
                        errorDescription += errors[i].Message + "\n";
                    }
                    MessageBox.Show(this, errorDescription, "Validation Errors");
                    return;
                }

                var exists = ValidateDocumentAttributeDictionary();
                if (!exists) return;

                RemoveUnrequiredEntries();

                // Sets `Status` to 1 for an owner whose participant row was edited and does not
                // already have that status. Owners that are unchanged or already at 1 are left
                // alone.
                foreach (var comTaskParticipant in _vm.TaskParticipants)
                {
                    if (comTaskParticipant.IsOwner)
                    {
                        if (comTaskParticipant.EntityAspect.EntityState != Breeze.Sharp.EntityState.Modified) continue;
                        if (comTaskParticipant.Status == 1) continue;
                        comTaskParticipant.Status = 1;
                    }
                }
                // Unlike insert, a failure here only refreshes the grid. The removed attribute
                // rows stay removed until the next attempt.
                await RepositoryContext.SaveChanges(_vm.CompanyId);
                this.ComTaskId = _vm.ComDocument.Id;
                DialogResult = true;
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
                pGrid.InvalidateData();
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        /// <summary>
        /// Asks the view model to cancel its changes, refreshes the grid, and closes with a false
        /// result. The Closing handler still checks for pending changes first.
        /// </summary>
        private void ElementCancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _vm.CancelChanges();
                pGrid.InvalidateData();
                DialogResult = false;
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Only sets a false result. If changes are still pending, the Closing handler cancels the
        /// close.
        /// </summary>
        private void ElementCloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = false;
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// The view model performs the edit; the grid is then refreshed to show the updated
        /// dictionary.
        /// </summary>
        private void ElementEditButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _vm.EditRecord();
                pGrid.InvalidateData();
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// The document name is recomputed after each property grid edit, because the view model
        /// builds it from attribute values.
        /// </summary>
        private void pGrid_CellValueChanged(object sender, DevExpress.Xpf.PropertyGrid.CellValueChangedEventArgs args)
        {
            try
            {
                _vm.SetDocumentName();
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// When the user picks a different document class, the new class id is stored and the
        /// attribute rows are rebuilt for it. The "DOCUMENT CLASS" attribute is then set to the
        /// class name before the document name is recomputed. Re-selecting the current class only
        /// rebuilds the rows.
        /// </summary>
        private void LookUpEditBase_OnSelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                var info = sender as ComboBoxEdit;
                var objDocumetClass = info.SelectedItem as ComDocumentClass;

                if (_vm.ComDocument.ComDocumentClassId != objDocumetClass.Id)
                {
                    _vm.ComDocument.ComDocumentClassId = objDocumetClass.Id;
                    _vm.FillDocumentAttributeDictionary(objDocumetClass);
                    pGrid.InvalidateData();
                    // `First` throws when the document has no attribute for "DOCUMENT CLASS". The
                    // catch below reports this, after the class id and rows have already changed.
                    var docNameAttribute = RepositoryLocal.GetComAttribute_ByName(_vm.CompanyId, "DOCUMENT CLASS");
                    ComDocumentAttribute docClassAttribute =
                        _vm.ComDocument.ComDocumentAttributes.First(p => p.ComAttributeId == docNameAttribute.Id);
                    docClassAttribute.StringValue = objDocumetClass.Name;
                    _vm.SetDocumentName();
                }
                else
                {
                    _vm.FillDocumentAttributeDictionary(objDocumetClass);
                    pGrid.InvalidateData();
                }
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Vetoes every close while `RepositoryContext.HasChanges` reports pending changes for the
        /// company. The window therefore closes only after a save, or after changes are cleared
        /// some other way.
        /// </summary>
        private void MaintainTaskDocumentView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (RepositoryContext.HasChanges(_vm.CompanyId))
                {
                    MessageBox.Show("Kindly complete the operation before closing this window", null, MessageBoxButton.OK, MessageBoxImage.Information);
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Adds the user picked in the combo box as a new participant of this document. Nothing
        /// happens when no user is selected.
        /// </summary>
        private void ElementAddUserButton_OnClick(object sender, RoutedEventArgs e)
        {
            ComUser objComUser = this.ComboBoxEditUsers.SelectedItem as ComUser;
            if (objComUser == null) return;
            var objTaskParticipant = RepositoryCreator.NewComTaskParticipant(_vm.CompanyId, _vm.ComDocument.Id, objComUser.Sid);
            // Copies the dialog's reminder days to the new participant, using 0 when the dialog's
            // value is null.
            objTaskParticipant.RemindeMeBeforeDays = _vm.RemindMeBeforeDays == null ? 0 : _vm.RemindMeBeforeDays;
            _vm.TaskParticipants.Add(objTaskParticipant);
            _vm.RaisePropertyChanged("Users");
        }

        /// <summary>
        /// Handles the Delete key on the participant grid only when no cell is being edited, so
        /// Delete still works inside an editor. When the logged-in user is the task's supervisor,
        /// the supervisor row is skipped silently. An owner row is refused with a message.
        /// </summary>
        private void TableView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    if (!this.tblUserList.IsEditing)
                    {
                        ComTaskParticipant objScopeParticipant = this.ElementUsers.CurrentItem as ComTaskParticipant;

                        if (_vm.SupervisorOfTask == _vm.LoggedInUser.UserName && objScopeParticipant.IsSupervisor) return;
                        if (objScopeParticipant.IsOwner)
                        {
                            MessageBox.Show("Owner of the task can not be deleted!", null, MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                        // The participant entity is marked for deletion and its grid row removed.
                        // Its user is returned to `Users`, so it can be picked again.
                        objScopeParticipant.EntityAspect.Delete();
                        tblUserList.DeleteRow(tblUserList.FocusedRowHandle);
                        _vm.Users.Add(objScopeParticipant.ComUser);
                        _vm.RaisePropertyChanged("Users");
                    }
                }
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Adds a "Delete Participant" item to the context menu of participant cells. Menus opened
        /// elsewhere are left unchanged. When the logged-in user is the supervisor, the item is not
        /// offered on supervisor or owner rows.
        /// </summary>
        private void tblUserList_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            try
            {

                if (!(e.TargetElement is LightweightCellEditor editor))
                    return;
                if (!(editor.RowData.Row is ComTaskParticipant obj)) return;

                if (_vm.SupervisorOfTask == _vm.LoggedInUser.UserName)
                {
                    if (obj.IsSupervisor || obj.IsOwner) return;
                }

                BarButtonItem item = new BarButtonItem();
                item.Content = "Delete Participant";
                // The row's participant is stored in `Tag` so the click handler acts on the row
                // that was right-clicked, not on whichever row has focus.
                item.Tag = obj;
                e.Customizations.Add(item);
                item.Glyph = new DXImageExtension() { Image = new DXImageConverter().ConvertFrom("Trash_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                item.ItemClick += new ItemClickEventHandler(DeleteTaskParticipantUser_ItemClick);
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Deletes the participant carried in the menu item's `Tag`, falling back to the grid's
        /// current item. An owner is refused. Otherwise the entity is marked deleted, removed from
        /// `TaskParticipants`, and its user returned to `Users`. The finally block re-enables the
        /// window on every path.
        /// </summary>
        private void DeleteTaskParticipantUser_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                this.IsEnabled = false;
                _vm.IsWaitIndicatorVisible = true;
                var objComTaskParticipant = (e.Item.Tag as ComTaskParticipant) ?? (ComTaskParticipant)ElementUsers.CurrentItem;
                if (objComTaskParticipant == null) return;

                if (objComTaskParticipant.IsOwner)
                {
                    MessageBox.Show("Owner of the task can not be deleted!", null, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                objComTaskParticipant.EntityAspect.Delete();
                _vm.TaskParticipants.Remove(objComTaskParticipant);
                _vm.Users.Add(objComTaskParticipant.ComUser);
                _vm.RaisePropertyChanged("Users");
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
            finally
            {
                this.IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }
    }
}
