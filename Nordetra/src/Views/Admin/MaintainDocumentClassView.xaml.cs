/*
 * Code-behind for a DevExpress dialog window that creates, edits and views one company document
 * class, along with its attribute list and optional file naming pattern. The constructor builds
 * the view model and binds it, then starts the async Init load without awaiting it. Button
 * handlers validate input, lock the window while the view model saves or adds, and write the
 * resulting class id into CurrentComDocumentClassId for the caller. Window-level close is routed
 * through the Close and Cancel buttons, and the Closing handler refuses to close while the
 * company's repository context still holds pending changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Nordetra.Helpers;
using Nordetra.Repository;
using Nordetra.Models.Company;
using System.ComponentModel;

namespace Nordetra.Views.Admin
{
    public partial class MaintainDocumentClassView : DXWindow
    {
        /// <summary>
        /// View model shared by every handler; it owns the edited ComDocumentClass entity, the mode
        /// string and the wait indicator state.
        /// </summary>
        private readonly MaintainDocumentClassViewModel _vm;

        /// <summary>
        /// When Insert operation is performed, return the new configuration id back to the calling function.
        /// </summary>
        public long? CurrentComDocumentClassId = null;

        /// <summary>
        /// Loads the window for a company; a null comDocumentClassId means a new class. Failures
        /// are shown in a message box rather than thrown, so the window can still open partially
        /// initialised.
        /// </summary>
        public MaintainDocumentClassView(long companyId, long? comDocumentClassId)
        {
            try
            {
                InitializeComponent();

                _vm = new MaintainDocumentClassViewModel();
                // The view model closes the dialog through this event, always reporting a false
                // DialogResult.
                _vm.OnRequestClose +=
                    delegate
                    {
                        DialogResult = false;
                    };

                DataContext = _vm;

                // Init is async void and not awaited, so the constructor returns before the data
                // has loaded.
                Init(companyId, comDocumentClassId);

                Loaded += Form_Loaded;

            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Form Loaded Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Hides the title bar close button and stops it taking clicks, so the window can only
            // be left through the Close and Cancel buttons, which the Closing handler still
            // checks.
            Button btn = (Button)LayoutHelper.FindElementByName(this, DXWindow.ButtonParts.PART_CloseButton.ToString());
            btn.IsHitTestVisible = false;
            btn.Opacity = 0;
        }
        /// <summary>
        /// Loads the entity through the view model, then syncs the naming pattern checkbox and text
        /// box; also called again by Cancel to reload after an edit is dropped.
        /// </summary>
        public async void Init(long companyId, long? comDocumentClassId)
        {
            try
            {
                await _vm.Init(companyId, comDocumentClassId);

                // For an existing class the checkbox starts cleared and is only ticked when a
                // stored pattern exists; for a new class both controls are left as they are.
                if (comDocumentClassId != null)
                {
                    chkuseNamingpattern.IsChecked = false;
                    if (!string.IsNullOrEmpty(_vm.ComDocumentClass.FileNamingPattern))
                    {
                        FileNamingPattern.Text = _vm.ComDocumentClass.FileNamingPattern;
                        chkuseNamingpattern.IsChecked = true;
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
        /// Insert Button and Its implementing logic.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ElementInsertButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs the entity's own validation rules; any failure blocks the insert.
                var errors = _vm.ComDocumentClass.EntityAspect.Validate().ToList();

                if (errors.Count > 0)
                {
                    string errorDescription = "";
                    // Joins the messages one per line, for example two errors A and B become
                    // "A\nB\n".
                    for (int i = 0; i < errors.Count; i++)
                    {
                        errorDescription += errors[i].Message + "\n";
                    }
                    MessageBox.Show(this, errorDescription, "Validation Errors");
                }
                else
                {
                    // Disables the whole window while the add runs; the finally block re-enables
                    // it even when the add throws.
                    this.IsEnabled = false;
                    _vm.WaitIndicatorText = "Adding Configuration...";
                    _vm.IsWaitIndicatorVisible = true;

                    var result = await _vm.AddComDocumentClass();

                    // After the add, the entity's Id is stored so the caller can read the new id
                    // once the dialog closes.
                    CurrentComDocumentClassId = _vm.ComDocumentClass.Id;
                }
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

        private void ElementCloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult closes the dialog, which raises the Closing handler and its
                // pending-changes check.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private void ElementEditButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _vm.EditRecord();
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private async void ElementSaveButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this.IsEnabled = false;
                _vm.WaitIndicatorText = "Saving...";
                _vm.IsWaitIndicatorVisible = true;

                string errorDescription = "";

                // Save checks only that Name is non-blank, unlike Insert, which runs the entity's
                // full validation.
                if (string.IsNullOrWhiteSpace(_vm.ComDocumentClass.Name))
                {
                    errorDescription = "Documenclass name is required.";
                }

                if (!string.IsNullOrWhiteSpace(errorDescription))
                {
                    MessageBox.Show(this, errorDescription, "Validation Errors");
                    this.IsEnabled = true;
                }
                else
                {
                    // Only reached when validation passed; the stored id is refreshed afterwards
                    // as with Insert.
                    var result = await _vm.SaveChanges();

                    CurrentComDocumentClassId = _vm.ComDocumentClass.Id;
                }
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

        private void ElementCancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Pending edits are dropped first; what happens next depends on the mode string.
                _vm.CancelChanges();

                // New closes the dialog with a false result; Edit returns to View and reloads from
                // the stored id; any other mode only cancels.
                if (_vm.PrimaryModeOfOperation == "New")
                {
                    DialogResult = false;
                }
                else if (_vm.PrimaryModeOfOperation == "Edit")
                {
                    _vm.PrimaryModeOfOperation = "View";

                    Init(_vm.CompanyId, _vm.ComDocumentClass.Id);
                }

            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private void ElementAddTodoItemButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every early return below still runs the finally block, so the window is
                // re-enabled and the indicator hidden.
                IsEnabled = false;
                _vm.IsWaitIndicatorVisible = true;

                // Convert.ToString turns a null Text into an empty string, so a null name is
                // rejected as well as a blank one.
                if (Convert.ToString(TextEditDocumentClassName.Text).Trim() == "")
                {
                    MessageBox.Show("Class name  is required!");
                    TextEditDocumentClassName.Focus();
                    return;
                }

                if (ComboBoxEditAttributeName.Text == "")
                {
                    MessageBox.Show("Attribute is required!");
                    ComboBoxEditAttributeName.Focus();
                    return;
                }

                if (ComboboxDatatype.SelectedIndex == -1)
                {
                    MessageBox.Show("Datetype is required!");
                    ComboboxDatatype.Focus();
                    return;
                }

                // Attributes are read fresh for the company on each click.
                var comAttributes = RepositoryLocal.GetAllComAttributes(_vm.CompanyId);
             
                // Only an exact name match whose IsAvailableForManualAddition is false is
                // rejected; names not found in the list pass through to AddAttribute.
                var attObj = comAttributes.FirstOrDefault(p => p.Name.Equals(_vm.AttributeName) && p.IsAvailableForManualAddition == false);
                if (attObj != null)
                {
                    MessageBox.Show("This attribute cannot be added manually!");
                    // Clears the chosen attribute name so the rejected value is not offered again.
                    _vm.AttributeName = "";
                 
                    return;
                }               
     
                _vm.AddAttribute();

                // Focus returns to the attribute box so several attributes can be entered in a
                // row.
                ComboBoxEditAttributeName.Focus();
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        private void ElementClearTodoItemButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _vm.ClearTodoItem();
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private void ComboBoxEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                // Passes the newly chosen attribute name, with the company id, to the view model.
                _vm.SetComAttribute(_vm.CompanyId, (e.NewValue).ToString());
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

       

        private void TableView_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            try
            {
                // The custom menu is only added when the right-click lands on a grid cell editor.
                var gridCellEditor = e.TargetElement as LightweightCellEditor;
                if (gridCellEditor == null) return;

                var _comDocClassAtt = gridCellEditor.RowData.Row as ComDocumentClassAttribute;
                if (_comDocClassAtt == null) return;

                // Built-in attribute rows get no delete entry.
                if (_comDocClassAtt.IsBuiltIn) return;
         

                // add custom items
                var item = new BarButtonItem();

                item.Content = "Delete class attribute";
                // The row is stored in Tag so the delete handler acts on the row that was
                // right-clicked.
                item.Tag = _comDocClassAtt;
                e.Customizations.Add(item);
                // The menu icon is resolved from the DevExpress image name through its image
                // converter.
                item.Glyph = new DXImageExtension
                {
                    Image = new DXImageConverter().ConvertFrom("Trash_16x16.png") as DXImageInfo
                }.ProvideValue(null) as System.Windows.Media.ImageSource;
                item.ItemClick += DeleteDocumentClassAttribute_ItemClick;
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }

        }
        private void DeleteDocumentClassAttribute_ItemClick(object sender, ItemClickEventArgs e)
        {
           try
           {
               // As in the add handler, the early returns below still run the finally block.
               IsEnabled = false;
               _vm.IsWaitIndicatorVisible = true;

               // The delete acts on the row whose context menu was used, falling back to the
               // grid's selected row, so the built-in check is repeated here.
               var currentSelectedAttribute = (e.Item.Tag as ComDocumentClassAttribute) ?? (ComDocumentClassAttribute)gvDocumnetClassAttribute.SelectedItem;
               if (currentSelectedAttribute == null)
               {
                   return;
               }

               if (currentSelectedAttribute.IsBuiltIn)
               {
                   MessageBox.Show("BuiltIn attribute association cannot be deleted!");
                   return;
               }

               // The view model removes the association; this handler does not persist the change.
               _vm.RemoveDocumentClassAttribute(currentSelectedAttribute);
              
           }
           catch (Exception ex)
           {
               var msg = ExceptionHelper.GetCustomMessage(ex);
               MessageBox.Show(msg, "Error");
           }
           finally
           {
               IsEnabled = true;
               _vm.IsWaitIndicatorVisible = false;
           }
        }

        private void MaintainDocumentClassView_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // Any unsaved change for the company cancels the close, whichever button or path
                // started it.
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

        private void chkuseNamingpattern_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // When a stored pattern exists, ticking shows it and unticking clears the text;
                // with no stored pattern the text is always cleared.
                if (!string.IsNullOrEmpty(_vm.ComDocumentClass.FileNamingPattern))
                {
                    FileNamingPattern.Text = chkuseNamingpattern.IsChecked == true ? _vm.ComDocumentClass.FileNamingPattern : null;
                }
                else
                {
                    FileNamingPattern.Text = null;
                }
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private void chkuseNamingpattern_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs on a user click: the text is emptied first, then set to the editor's
                // NullText when ticked or to null when unticked, discarding any pattern typed
                // before.
                FileNamingPattern.Text = string.Empty;
                if (chkuseNamingpattern.IsChecked == true)
                {
                    FileNamingPattern.Text = FileNamingPattern.NullText;
                }
                else
                {
                    FileNamingPattern.Text = null;
                }
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
    }
}
