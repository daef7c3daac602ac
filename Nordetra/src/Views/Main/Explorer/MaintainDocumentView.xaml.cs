/*
 * Code-behind for a dialog that creates or edits a company document and its attribute values,
 * which a DevExpress property grid (pGrid) shows from the view model's
 * DocumentAttributeDictionary. The constructor builds the view model and starts the asynchronous
 * Init. The grid's Add and Remove buttons, the class combo box and cell edits then change the
 * Breeze entities behind that dictionary, and each change ends with pGrid.InvalidateData so the
 * grid redraws. Saving runs entity validation, then the mandatory-attribute check, then drops
 * empty attributes before saving through the view model. If the save throws, the dropped entries
 * are re-attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.PropertyGrid;
using DevExpress.Xpf.PropertyGrid.Internal;
using Nordetra.Helpers;
using Nordetra.Models.Company;
using Nordetra.Repository;

namespace Nordetra.Views.Main.Explorer
{
    public partial class MaintainDocumentView
    {
        /// <summary>
        /// Created in the constructor and used as the DataContext; every handler reads and changes
        /// document state through it.
        /// </summary>
        private readonly MaintainDocumentViewModel _vm;
        /// <summary>
        /// Set only after a successful save, so the caller can read the saved document's Id once
        /// the dialog returns true.
        /// </summary>
        public long comDocumentId;
        /// <summary>
        /// Filled by Init and passed to RepositoryCreator when Add_Click creates a new attribute
        /// row.
        /// </summary>
        public long CompanyId;
        public MaintainDocumentView(long companyId, string location,long? comFolderParentId, long? comFolderId, long? comDocumentId)
        {
            try
            {
                InitializeComponent();
                _vm = new MaintainDocumentViewModel();
                // Lets the view model close the window without a reference to it.
                _vm.OnRequestClose += (s, e) => Close();
                DataContext = _vm;

                // Init is async void and is not awaited, so the constructor returns before the
                // view model has loaded. Failures after its first await are caught inside Init,
                // not by the catch below.
                Init(companyId, location, comFolderParentId, comFolderId, comDocumentId);

                //Hide the close button on the window header
                Loaded += Form_Loaded;
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
        /// <summary>
        /// The button is made transparent and ignores clicks, but it stays in the template's
        /// layout.
        /// </summary>
        void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Button b = (Button)(LayoutHelper.FindElementByName(this, ButtonParts.PART_CloseButton.ToString()));
            b.IsHitTestVisible = false; b.Opacity = 0;
        }
        /// <summary>
        /// Awaits the view model load, then redraws the grid so it shows the dictionary the load
        /// filled.
        /// </summary>
        public async void Init(long companyId,string location, long? comFolderParentId, long? comFolderId, long? comDocumentId)
        {
            try
            {
                CompanyId = companyId;

                await _vm.Init(companyId, location, comFolderParentId, comFolderId, comDocumentId);
                pGrid.InvalidateData();
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
        /// <summary>
        /// Discards the dialog. Each attribute of the document is detached from the entity manager
        /// before DialogResult = false closes the window.
        /// </summary>
        private void ElementCloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                //Detach tempory entries
                var comDocumentAttributes = _vm?.ComDocument?.ComDocumentAttributes.ToList();
                // Works on a snapshot list and removes its head each pass, so detaching never
                // touches the collection being walked.
                while (comDocumentAttributes?.Count>0)
                {
                    var item = comDocumentAttributes?[0];
                    comDocumentAttributes?.Remove(item);
                    item.EntityAspect.Detach();
                }
                
                DialogResult = false;
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
          
        }
        /// <summary>
        /// Lets the view model switch the record into edit mode, then redraws the grid for the new
        /// state.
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
        /// Called by Remove_Click for the selected grid row, whose value must be a
        /// ComDocumentAttribute. It returns true when the row was marked Deleted and dropped from
        /// the dictionary. It returns false when the row is refused or an exception is shown.
        /// </summary>
        public bool ValidateAndRemoveDictionaryEntry(KeyValuePair<string, object> dictionaryEntry)
        {
            try
            {
                var a = pGrid.SelectedPropertyPath;
                var selectedComDocumentAttribute = dictionaryEntry.Value as ComDocumentAttribute;

                var comDocument = selectedComDocumentAttribute.ComDocument;
                // A match means the attribute is defined by the document's class. Attributes not
                // defined there are free extras and can always be removed.
                var comDocumentAttributeClass = comDocument.ComDocumentClass.ComDocumentClassAttributes.FirstOrDefault(q => q.ComDocumentClassId == comDocument.ComDocumentClass.Id && q.ComAttributeId == selectedComDocumentAttribute.ComAttributeId);
                if (comDocumentAttributeClass != null) //class atribut
                {
                    // Lists every row on the document that shares this attribute's ComAttributeId.
                    // For example, two rows for attribute 7 give a count of 2, so one may go. A
                    // single row gives 1 and is refused, so a class attribute always keeps at
                    // least one row.
                    var test = comDocument.ComDocumentAttributes.Where(q=>q.ComAttributeId == selectedComDocumentAttribute.ComAttributeId).Select(p=>p.ComAttributeId).ToList();
                    if (test.Count > 1)
                    {
                        selectedComDocumentAttribute.EntityAspect.EntityState = Breeze.Sharp.EntityState.Deleted;
                        // The dictionary is keyed by the attribute Id as a string, matching the
                        // keys Add_Click uses.
                        bool b = _vm.DocumentAttributeDictionary.Remove(Convert.ToString(selectedComDocumentAttribute.Id));
                    }
                    else
                    {
                        MessageBox.Show("This entry cannot be deleted!");
                        return false;
                    }
                }
                else
                {
                    selectedComDocumentAttribute.EntityAspect.EntityState = Breeze.Sharp.EntityState.Deleted;
                    bool b = _vm.DocumentAttributeDictionary.Remove(Convert.ToString(selectedComDocumentAttribute.Id));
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
        /// Rejects an entry only when its attribute is mandatory in the document's class and
        /// carries no value at all. A value counts as present if StringValue is non-empty or any of
        /// the Integer, DateTime or Boolean values is non-null, so IntegerValue 0 or BooleanValue
        /// false passes.
        /// </summary>
        public bool ValidateDictionaryEntry(KeyValuePair<string, object> dictionaryEntry)
        {
            try
            {

                var selectedcomDocumentAttribute = dictionaryEntry.Value as ComDocumentAttribute;

                var comDocument = selectedcomDocumentAttribute.ComDocument;
                var comDocumentAttributeClass = comDocument.ComDocumentClass.ComDocumentClassAttributes.FirstOrDefault(q => q.ComDocumentClassId == comDocument.ComDocumentClassId && q.ComAttributeId == selectedcomDocumentAttribute.ComAttributeId);
                if (comDocumentAttributeClass != null) //class atribut
                {
                    if (comDocumentAttributeClass.IsMandatory)
                    {
                        if (string.IsNullOrEmpty(selectedcomDocumentAttribute.StringValue) && selectedcomDocumentAttribute.IntegerValue == null && selectedcomDocumentAttribute.DateTimeValue == null && selectedcomDocumentAttribute.BooleanValue == null)
                        {
                            MessageBox.Show($"The value for attribute {comDocumentAttributeClass.ComAttribute.Name} is required");
                            return false;
                        }
                    }
                     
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
        /// Checks entries in dictionary order and stops at the first failure, so only one message
        /// is shown. The grid is redrawn on both the failing and the passing path.
        /// </summary>
        public bool ValidateDocumentAttributeDictionary()
        {
            try
            {
                var dictionaryCopy = _vm.DocumentAttributeDictionary.ToList();
                foreach (var dictionaryEntry in dictionaryCopy)
                {
                    var result = ValidateDictionaryEntry(dictionaryEntry);
                    if (!result)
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
        /// Drops every attribute with no value before saving. A row with Id below 1, not yet
        /// stored, is detached so it is never sent. A stored row is marked Deleted so the save
        /// removes it. For example, an empty row with Id -3 is detached and an empty row with Id 12
        /// is deleted.
        /// </summary>
        public bool RemoveUnrequiredEntries()
        {
            try
            {
                var dictionaryCopy = _vm.DocumentAttributeDictionary.ToList();
                foreach (var dictionaryEntry in dictionaryCopy)
                {
                    var selectedcomDocumentAttribute = dictionaryEntry.Value as ComDocumentAttribute;
                    if ((selectedcomDocumentAttribute.StringValue=="" || selectedcomDocumentAttribute.StringValue== null) && selectedcomDocumentAttribute.BooleanValue == null && selectedcomDocumentAttribute.IntegerValue == null && selectedcomDocumentAttribute.DateTimeValue == null)
                    {
                        if (selectedcomDocumentAttribute.Id < 1)
                        {
                            selectedcomDocumentAttribute.EntityAspect.EntityState = Breeze.Sharp.EntityState.Detached;
                        }
                        else
                        {
                            selectedcomDocumentAttribute.EntityAspect.EntityState = Breeze.Sharp.EntityState.Deleted;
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
        /// Undoes RemoveUnrequiredEntries after a failed save. Detached rows with Id below 1 are
        /// attached again as Added and other detached rows as Modified. Rows marked Deleted are set
        /// back to Modified, so the next save attempt sends them again.
        /// </summary>
        public void AddTheRemovedEntries()
        {
            var dictionaryCopy = _vm.DocumentAttributeDictionary.ToList();
            foreach (var dictionaryEntry in dictionaryCopy)
            {
                var selectedcomDocumentAttribute = dictionaryEntry.Value as ComDocumentAttribute;
                if (selectedcomDocumentAttribute.EntityAspect.EntityState == Breeze.Sharp.EntityState.Detached)
                {
                    if (selectedcomDocumentAttribute.Id < 1)
                    {
                        selectedcomDocumentAttribute.EntityAspect.Attach(Breeze.Sharp.EntityState.Added);
                    }
                    else
                    {
                        selectedcomDocumentAttribute.EntityAspect.Attach(Breeze.Sharp.EntityState.Modified);
                    }
                }
                else if (selectedcomDocumentAttribute.EntityAspect.EntityState == Breeze.Sharp.EntityState.Deleted)
                {
                    selectedcomDocumentAttribute.EntityAspect.Attach(Breeze.Sharp.EntityState.Modified);
                }

            }
        }

        /// <summary>
        /// Runs the full save sequence. The order matters: RemoveUnrequiredEntries must run after
        /// the mandatory check, or an empty mandatory row would be dropped instead of reported.
        /// </summary>
        private async void ElementSaveButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                
                // Blocks further input while saving. The finally block re-enables the window on
                // every exit, including the early validation returns.
                IsEnabled = false; 
                _vm.WaitIndicatorText = $"Saving...";
                _vm.IsWaitIndicatorVisible = true;
                //Validation
                var validationResult = _vm.ComDocument.EntityAspect.Validate().ToList();
                if (validationResult.Count > 0)
                {
                    var message = "";
                    for (int i = 0; i < validationResult.Count; i++)
                    {
                        message = message + validationResult[i].Message+ "\n";
                    }
                    MessageBox.Show(this, message, "Validation Errors");
                    return;
                }
                var documentValidationResult = ValidateDocumentAttributeDictionary();
                if (!documentValidationResult) return;

                 RemoveUnrequiredEntries();
                var result = await _vm.SaveChanges();
                // Read after the save, so the caller gets the stored Id rather than a temporary
                // one.
                comDocumentId = _vm.ComDocument.Id;
                // Detaches the saved attributes from the entity manager before the dialog closes
                // with true.
                var copy = _vm.ComDocument?.ComDocumentAttributes.ToList();
                while (copy?.Count > 0)
                {
                    var item = copy?[0];
                    copy?.Remove(item);
                    item.EntityAspect.Detach();
                }

                DialogResult = true;

                validationResult = null;
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
                // The save failed after empty rows were removed, so they are restored and the grid
                // redrawn. The user can then correct the data and save again.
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
        /// Reverts unsaved changes through the view model and keeps the window open.
        /// </summary>
        private void ElementCancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _vm.CancelChanges();
                
                //Update the control
                pGrid.InvalidateData();
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Fires when the document class combo changes. The dictionary is rebuilt for the chosen
        /// class in both branches. Only a real class change also updates the class id, the
        /// attribute looked up as "DOCUMENT CLASS", and the document name.
        /// </summary>
        private void LookUpEditBase_OnSelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                var cmb = sender as ComboBoxEdit;

                var classItem = (cmb.SelectedItem as ComDocumentClass);
                //Update the Dictionary
                if (_vm.ComDocument.ComDocumentClassId != classItem.Id)
                {

                    _vm.ComDocument.ComDocumentClassId = classItem.Id;
                    _vm.FillDocumentAttributeDictionary(classItem);
                    //Update the control
                    pGrid.InvalidateData();


                    //Update Document Name
                    var docNameAttribute = RepositoryLocal.GetComAttribute_ByName(_vm.CompanyId, "DOCUMENT CLASS");
                    // First throws if the document has no row for that attribute. The catch below
                    // then shows the message, after the class id and dictionary have already
                    // changed.
                    var docNameAttributeComDocument = _vm.ComDocument.ComDocumentAttributes.First(p => p.ComAttributeId == docNameAttribute.Id);
                    docNameAttributeComDocument.StringValue = classItem.Name;
                    // Rebuilds the document name with the new class name. False means the document
                    // date has not changed.
                    _vm.SetDocumentName(false);
                }
                else
                {
                    _vm.FillDocumentAttributeDictionary(classItem);
                    //Update the control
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
        /// Any edited cell may feed the document name, so the name is rebuilt after each change.
        /// </summary>
        private void pGrid_CellValueChanged(object sender, CellValueChangedEventArgs args)
        {
            try
            {
                _vm.SetDocumentName(false);
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
        
        public event EventHandler<MessageEventArgs> NewMessage;

        /// <summary>
        /// Blocks closing while the company's repository context has unsaved changes, so the user
        /// must save or cancel first.
        /// </summary>
        private void MaintainDocumentView_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                if (RepositoryContext.HasChanges(_vm.CompanyId))
                {
                    MessageBox.Show("Kindly complete the operation before closing this window");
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
        /// Adds another value row for the attribute selected in the grid. The click is ignored when
        /// the button is disabled or no owning editor is found.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // Add button is disabled the state of this Button can not be changed
            if (!((System.Windows.Controls.Button)sender).IsEnabled)
                return;
            try
            {
                // Button.DataContext: DevExpress.Xpf.PropertyGrid.Internal.PropertyEditorProperty
                BaseEdit editor = DevExpress.Xpf.Editors.BaseEdit.GetOwnerEdit((DependencyObject)sender);
                if (editor == null)
                    return;
                // if the sender has access to the Attached properties that your property has access to you can avoid hard coding this
                {
                    var strPropertyPath = pGrid.SelectedPropertyPath;
                    // The grid's selected property path is used as the dictionary key. If the key
                    // is absent, FirstOrDefault returns a default pair with a null value, and the
                    // following lines fail into the catch.
                    var selected = _vm.DocumentAttributeDictionary.FirstOrDefault(p => p.Key == strPropertyPath);
                    var selectedcomDocumentAttribute = selected.Value as ComDocumentAttribute;
                    var comDocument = selectedcomDocumentAttribute.ComDocument;
                    var comDocumentClass = comDocument.ComDocumentClass;
                    var comDocumentAttributeClass = comDocumentClass.ComDocumentClassAttributes.Where(q => q.ComDocumentClassId == comDocumentClass.Id && q.ComAttributeId == selectedcomDocumentAttribute.ComAttributeId).ToList();
                    var comDocumentAttributeClassItem = comDocumentAttributeClass.FirstOrDefault(p => p.ComAttributeId == selectedcomDocumentAttribute.ComAttributeId);
                    // A new row is allowed for attributes outside the class, or for class
                    // attributes flagged IsMultiValued. For single-valued class attributes nothing
                    // is added.
                    if (comDocumentAttributeClassItem == null || comDocumentAttributeClassItem.IsMultiValued)
                    {
                        // The new row shares the selected row's ComAttributeId and value list, and
                        // is keyed by its own Id so Remove can find it later.
                        var newComDocumentAttributeClass = RepositoryCreator.NewComDocumentAttribute(CompanyId, comDocument.Id, selectedcomDocumentAttribute.ComAttributeId);
                        newComDocumentAttributeClass.ListOfValues = selectedcomDocumentAttribute.ListOfValues;
                        _vm.DocumentAttributeDictionary.Add(newComDocumentAttributeClass.Id.ToString(), newComDocumentAttributeClass);
                        
                    }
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
        /// Removes the selected grid row through ValidateAndRemoveDictionaryEntry, which shows its
        /// own message when removal is refused. The grid is redrawn either way.
        /// </summary>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // Remove button is disabled the state of this Button can not be changed
            if (!((System.Windows.Controls.Button)sender).IsEnabled)
                return;
            try
            {
                // Button.DataContext: DevExpress.Xpf.PropertyGrid.Internal.PropertyEditorProperty
                BaseEdit editor = DevExpress.Xpf.Editors.BaseEdit.GetOwnerEdit((DependencyObject)sender);
                if (editor == null)
                    return;
                // if the sender has access to the Attached properties that your property has access to you can avoid hard coding this
                {
                    var strPropertyPath = pGrid.SelectedPropertyPath;
                    var selected = _vm.DocumentAttributeDictionary.FirstOrDefault(p => p.Key == strPropertyPath);

                    ValidateAndRemoveDictionaryEntry(selected);
                }
                pGrid.InvalidateData();
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private void PART_DateEditDocumentDate_OnEditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // A cleared editor gives null.
            _vm.DocumentDate = (DateTime?)e.NewValue;
            // Passing true, unlike the other callers, tells SetDocumentName that the date has
            // changed; a cleared date takes the stored one, as on opening.
            _vm.SetDocumentName(_vm.DocumentDate != null);
            // Redraws the grid so it shows the name rebuilt from the new date.
            pGrid.InvalidateData();
        }


    }
}
