/*
 * Code-behind for a DevExpress dialog where a user maintains one folder category: its name, its
 * attribute list and a tree of template folders beneath it. The constructor creates a single view
 * model, binds it and starts loading without waiting for it. The button and menu handlers run the
 * checks that need the controls, then hand the work to that view model. Add and save write the
 * category's Id into CurrentComFolderCategoryId. Tree deletions only change entity states and
 * remove tree nodes, and closing is refused while the repository context for the company still
 * holds pending changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using Nordetra.Repository;
using Nordetra.Models;
using Nordetra.ViewModels;
using Nordetra.Models.Company;
using Nordetra.Helpers;

using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;

namespace Nordetra.Views.Admin
{
    public partial class MaintainFolderCategoryAttributesView : DXWindow
    {
        /// <summary>
        /// Created once in the constructor and used by every handler, so all of them read and
        /// change the same category, attribute list and tree state.
        /// </summary>
        private readonly MaintainFolderCategoryAttributesViewModel _vm;
        /// <summary>
        /// Stays null until an add or save finishes; a failed or rejected attempt leaves the
        /// previous value.
        /// </summary>
        public long? CurrentComFolderCategoryId = null;

        public MaintainFolderCategoryAttributesView(long companyId, long? comFolderCategoryId)
        {
            try
            {
                InitializeComponent();

                _vm = new MaintainFolderCategoryAttributesViewModel();
                // Setting DialogResult closes the window only when it was opened with ShowDialog,
                // and the closing handler below can still cancel that close.
                _vm.OnRequestClose += (s,e) => DialogResult = false;

                // Bound before Init runs, so the bindings see the view model's properties change
                // as the load fills them in.
                DataContext = _vm;
                // Init is async void and is not awaited, so the constructor returns before loading
                // finishes; errors raised after its first await are shown by Init's own catch, not
                // by the catch below.
                Init(companyId, comFolderCategoryId);

                Loaded += Form_Loaded; 
            }
            catch (Exception exception)
            {
                string customErrorMessage = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(customErrorMessage, "Error");
            }  
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The restore button part is hidden by making it transparent and ignoring clicks,
            // which keeps its slot in the title bar instead of collapsing it.
            var doubleArrows = DevExpress.Xpf.Core.Native.LayoutHelper.FindElementByName(this, ButtonParts.PART_Restore.ToString()) as System.Windows.Controls.Button;
            doubleArrows.IsHitTestVisible = false;
            doubleArrows.Opacity = 0;
        } 

        /// <summary>
        /// Also called by the Cancel handler in Edit mode to reload the category, again without
        /// being awaited.
        /// </summary>
        public async void Init(long companyId, long? comFolderCategoryId)
        {
            try
            {
                await _vm.Init(companyId, comFolderCategoryId);
                // Runs only after the view model finishes loading, so the nodes it expands exist
                // by then.
                TreeListView.ExpandAllNodes();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Order: lock the window and show the wait indicator, validate the entity, check the name
        /// rules, add, record the new Id, then expand the tree.
        /// </summary>
        private async void ElementInsertButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.IsEnabled = false;
                _vm.IsWaitIndicatorVisible = true;
                _vm.WaitIndicatorText = "Adding Folder Category...";

                // we need to specifically validate the comFolderCategory here is because in the case of Root Folder Categories the over all folder category is not being seen
                var errors = _vm.ComFolderCategory.EntityAspect.Validate().ToList();
                // Holds the joined entity-validation messages first and is reused for the name
                // rule message; two errors "A" and "B" give "A\nB\n".
                string errorDescription = "";
                if (errors.Count > 0)
                {
                    for (int i = 0; i < errors.Count; i++)
                    {
                        errorDescription += errors[i].Message + "\n";
                    }
                    MessageBox.Show(this, errorDescription, "Validation Errors");
                    // Returning inside the try still runs the finally block, which re-enables the
                    // window and hides the indicator.
                    return;
                }

                // Exact, case-sensitive match on the reserved name, so "empty folder" passes. A
                // null name fails this test and is then caught by the whitespace check.
                if (_vm.ComFolderCategory.Name == "EMPTY FOLDER")
                {
                    errorDescription = "Folder category name can not be '" + _vm.ComFolderCategory.Name + "'.";
                }
                else if (String.IsNullOrWhiteSpace(_vm.ComFolderCategory.Name))
                {
                    errorDescription = "FolderCategory name is required.";
                }
                if (!String.IsNullOrWhiteSpace(errorDescription))
                {
                    MessageBox.Show(this, errorDescription, "Validation Errors");
                    this.IsEnabled = true;

                    return;
                }

                // Awaited so the entity has its Id before it is copied into
                // CurrentComFolderCategoryId.
                var result = await _vm.AddComFolderCategory();
                CurrentComFolderCategoryId = _vm.ComFolderCategory.Id;
                TreeListView.ExpandAllNodes();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
            finally
            {
                this.IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        /// <summary>
        /// Requests a true result, but the Closing handler cancels the close while unsaved changes
        /// remain.
        /// </summary>
        private void ElementCloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = true;
            }
            catch (Exception exception)
            {
                string customErrorMessage = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(customErrorMessage, "Error");
            }   
        }

        private void ElementEditButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _vm.EditRecord();
            }
            catch (Exception exception)
            {
                string customErrorMessage = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(customErrorMessage, "Error");
            }  
        }

        /// <summary>
        /// Applies the same reserved-name and required-name rules as the insert handler, but runs
        /// no entity-validation pass before saving.
        /// </summary>
        private async void ElementSaveButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this.IsEnabled = false;
                _vm.WaitIndicatorText = "Saving...";
                _vm.IsWaitIndicatorVisible = true;

                string errorDescription = "";
                if (_vm.ComFolderCategory.Name == "EMPTY FOLDER")
                {
                    errorDescription = "Folder category name can not be '" + _vm.ComFolderCategory.Name + "'.";
                }
                else if (String.IsNullOrWhiteSpace(_vm.ComFolderCategory.Name))
                {
                    errorDescription = "FolderCategory name is required.";
                }
                if (!String.IsNullOrWhiteSpace(errorDescription))
                {
                    MessageBox.Show(this, errorDescription, "Validation Errors");
                    this.IsEnabled = true;

                    return;
                }

                var result = await _vm.SaveChanges();
                // Read after the save completes, so it holds the Id of the category that was just
                // saved.
                CurrentComFolderCategoryId = _vm.ComFolderCategory.Id;
                TreeListView.ExpandAllNodes();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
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
                // Changes are rolled back before the mode is checked, so both branches act on the
                // reverted state; any other mode only rolls back.
                _vm.CancelChanges();

                if (_vm.PrimaryModeOfOperation == "New")
                {
                    // In New mode there is nothing to return to, so the dialog closes with a false
                    // result.
                    DialogResult = false;
                }
                else if (_vm.PrimaryModeOfOperation == "Edit")
                {
                    _vm.PrimaryModeOfOperation = "View";
                    // Switching to View and then reloading redraws the tree from the category's
                    // stored data.
                    this.Init(_vm.CompanyId, _vm.ComFolderCategory.Id);
                }
                
            }
            catch (Exception exception)
            {
                string customErrorMessage = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(customErrorMessage, "Error");
            } 
        }

        /// <summary>
        /// The inner catch shows errors, while the outer finally re-enables the window and hides
        /// the indicator on every path, including the early returns.
        /// </summary>
        private void ElementAddTodoItemButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    IsEnabled = false;
                    _vm.IsWaitIndicatorVisible = true;

                    if (Convert.ToString(TextEditFolderCategoryName.Text).Trim() == "")
                    {
                        MessageBox.Show("Class name  is required!");
                        TextEditFolderCategoryName.Focus();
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

                    // Attributes are matched by exact, case-sensitive name against
                    // _vm.AttributeName. A name with no match is allowed through, and only an
                    // attribute whose IsAvailableForManualAddition is false blocks the add.
                    var lstComAttribute = RepositoryLocal.GetAllComAttributes(_vm.CompanyId);
                    var item = lstComAttribute.FirstOrDefault(p => p.Name.Equals(_vm.AttributeName) && p.IsAvailableForManualAddition==false);
                    if (item != null)
                    {
                        MessageBox.Show("This attribute cannot be added manually!");
                        // Clearing the name forces the user to pick a different attribute before
                        // trying again.
                        _vm.AttributeName = "";
                        return;
                    }

                    _vm.AddAttribute();

                    // Focus returns to the attribute box so the next attribute can be typed
                    // straight away.
                    ComboBoxEditAttributeName.Focus();
                }
                catch (Exception exception)
                {
                    string customErrorMessage = ExceptionHelper.GetCustomMessage(exception);
                    MessageBox.Show(customErrorMessage, "Error");
                }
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
            catch (Exception exception)
            {
                string customErrorMessage = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(customErrorMessage, "Error");
            }            
        }

        private void ComboBoxEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                // Each change of the attribute box passes the new value as text so the view model
                // can load the attribute with that name for the company.
                _vm.SetComAttribute(_vm.CompanyId, e.NewValue.ToString());
            }
            catch (Exception exception)
            {
                string customErrorMessage = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(customErrorMessage, "Error");
            } 
        }

        /// <summary>
        /// The delete entry is added only when the menu opens on a grid cell whose row is a
        /// ComFolderCategoryAttribute that is not built in; every other case leaves the menu
        /// unchanged.
        /// </summary>
        private void TableView_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            try
            {
                var cellEditor = e.TargetElement as LightweightCellEditor;
                if (cellEditor == null) return;

                // Retrieve the row object.
                var documnetClassAttribute = cellEditor.RowData.Row as ComFolderCategoryAttribute;
                if (documnetClassAttribute == null) return;

                // we do not want the ability to delete built in attributes
                if (documnetClassAttribute.IsBuiltIn) return;

                // Create a new BarButtonItem object and set its Content and Glyph properties. 
                var item = new BarButtonItem { Content = "Delete class attribute" };
                // Storing the row in Tag lets the click handler delete the row that was
                // right-clicked, even when another row is selected.
                item.Tag = documnetClassAttribute;
                e.Customizations.Add(item);
                // The glyph is built from the named DevExpress image through its converter and
                // image extension.
                item.Glyph = new DXImageExtension()
                {
                    Image =
                        new DevExpress.Xpf.Core.Native.DXImageConverter().ConvertFrom("Trash_16x16.png") as
                        DXImageInfo
                }.ProvideValue(null) as System.Windows.Media.ImageSource;
                item.ItemClick += DeleteFolderCategoryAttribute_ItemClick;
            }
            catch (Exception exception)
            {
                string customErrorMessage = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(customErrorMessage, "Error");
            }                  
        }

        private void DeleteFolderCategoryAttribute_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                // This acts on the row the context menu was opened on, and falls back to the
                // grid's SelectedItem when the menu item carries no row.
                var fca = (e.Item.Tag as ComFolderCategoryAttribute) ?? (ComFolderCategoryAttribute)gvDocumnetClassAttribute.SelectedItem;

                // With no row in Tag and no selection there is nothing to delete, so the handler
                // returns without a message.
                if (fca == null)
                {
                    return;
                }

                // Checked again because the SelectedItem fallback can be a built-in row that the
                // menu filter never saw.
                if (fca.IsBuiltIn)
                {
                    MessageBox.Show("BuiltIn attribute association cannot be deleted!");
                    return;
                }


                _vm.RemoveFolderCategoryAttribute(fca);
            }
            catch (Exception exception)
            {
                string customErrorMessage = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(customErrorMessage, "Error");
            }  
        }

        /// <summary>
        /// Any pending change for the company cancels the close, including closes started by the
        /// Close button or by OnRequestClose, until the user saves or cancels.
        /// </summary>
        private void MaintainFolderCategoryAttributesView_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                var hasChanges = RepositoryContext.HasChanges(_vm.CompanyId);
                if (hasChanges)
                {
                    MessageBox.Show("Kindly complete the operation before closing this window");
                    e.Cancel = true;
                }
            }
            catch (Exception exception)
            {
                string customErrorMessage = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(customErrorMessage, "Error");
            }
        }

        private void BarButtonItemAddFolderCategory_OnItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                // The current item can be the category root or a template folder; nothing happens
                // when no item is current.
                var selectedTreeList = treeList.CurrentItem as ComFolderCategoryFileSystemItem;
                if (selectedTreeList == null) return;

                long? parentComTemplateFolderId = null;

                // Only a template folder becomes the parent; for any other item type the parent Id
                // stays null.
                if (selectedTreeList.ItemType == "ComTemplateFolder")
                {
                    parentComTemplateFolderId = selectedTreeList.ComTemplateFolder.Id;
                }

                var addFolderCategory = new MaintainTemplateFolderView(_vm.CompanyId, _vm.ComFolderCategory.Id, parentComTemplateFolderId, null);
                if (addFolderCategory.ShowDialog() == true)
                {
                    // The saved folder is read back from RepositoryLocal by the Id the child
                    // dialog assigned, and that copy is added to the tree.
                    var cF = RepositoryLocal.GetComTemplateFolder_ById(_vm.CompanyId,
                        addFolderCategory._vm.ComTemplateFolder.Id);

                    _vm.AddNode(cF);

                    var selectedNode = treeList.GetSelectedNodes();
                    // The first selected node is expanded so the new child shows under it.
                    var currentNode = selectedNode[0];
                    currentNode.IsExpanded = true;
                }
            }
            catch (Exception exception)
            {
                string customErrorMessage = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(customErrorMessage, "Error");
            }
        }

        /// <summary>
        /// Post-order recursion marks and removes every descendant before the node itself, so no
        /// child node is left attached to the node being removed.
        /// </summary>
        private void DeleteNode(TreeListNode treeListNode)
        {
            // Copied to a list because each recursive call removes its node from this collection
            // while the loop runs.
            var nodes = treeListNode.Nodes.ToList();

            foreach (var node in nodes)
            {
                DeleteNode(node);
            }

            var fileSystemItem = treeListNode.Content as ComFolderCategoryFileSystemItem;
            // A folder in the Added state was never saved, so it is detached and simply dropped;
            // any other state is marked Deleted and removed by the next save.
            if (fileSystemItem.ComTemplateFolder.EntityAspect.EntityState == Breeze.Sharp.EntityState.Added)
            {
                fileSystemItem.ComTemplateFolder.EntityAspect.EntityState = Breeze.Sharp.EntityState.Detached;
            }
            else
            {
                fileSystemItem.ComTemplateFolder.EntityAspect.EntityState = Breeze.Sharp.EntityState.Deleted;
            }

            var parentNode = treeListNode.ParentNode;
            // Callers must not pass a root node: the delete handler turns the root away, and child
            // nodes always have a parent.
            parentNode.Nodes.Remove(treeListNode);
        }

        private void BarButtonItemDeleteFolderCategory_OnItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {

            try
            {
                // Works on the focused node, which can differ from the selected nodes used by the
                // add handler.
                var treeListNode = TreeListView.FocusedNode;
                if (treeListNode == null) return;

                // A node with no parent is the top of the tree, which stands for the folder
                // category itself.
                if (treeListNode.ParentNode == null)
                {
                    MessageBox.Show(
                        "The topmost node represents the folder category and hence cannot be deleted!",
                        "Information", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                    return;
                }

                DeleteNode(treeListNode);
            }
            catch (Exception exception)
            {
                string customErrorMessage = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(customErrorMessage, "Error");
            }
            }
            catch (Exception exception)
            {
                string customErrorMessage = ExceptionHelper.GetCustomMessage(exception);
                MessageBox.Show(customErrorMessage, "Error");
            }
        }
    }
}
