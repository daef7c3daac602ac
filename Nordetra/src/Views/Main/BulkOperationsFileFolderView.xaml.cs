/*
 * Dialog code-behind that lets the user pick one bulk operation, shows only the input panel that
 * operation needs, and copies the chosen ids and values into its view model. The constructor
 * builds the view model, sets the result set, then starts the asynchronous load of the logged-in
 * user and lookup lists. Editor change handlers write the selected category, class, icon, user and
 * task values into _vm. The Apply handler checks the choice, may show a notice, stores the
 * operation name and closes with a true dialog result. Closing is refused while the repository
 * context reports pending changes for the company.
 */
namespace Nordetra.Views.Main
{
    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.Core.Native;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Editors.Flyout;
    using DevExpress.Xpf.Grid;
    using DevExpress.Xpf.LayoutControl;
    using Helpers;
    using Models.Company;
    using Models.Master;
    using Repository;
    using Services;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using Extensions;
    using Models;

    /// <summary>
    ///     Interaction logic for BulkOperationsFileFolderView.xaml
    /// </summary>
    public partial class BulkOperationsFileFolderView : DXWindow
    {
        /// <summary>
        /// Public, so code holding the window can read PerformOperation and the selected ids once
        /// it closes; it is also the DataContext the XAML binds to.
        /// </summary>
        public readonly BulkOperationsFileFolderViewModel _vm;
        public event EventHandler<MessageEventArgs> NewMessage;
        public BulkOperationsFileFolderView(long companyId, int selectedResultSet)
        {
            try
            {
                this.InitializeComponent();
                _vm = new BulkOperationsFileFolderViewModel();
                DataContext = _vm;
                // SelectedResultSet must be set before Init, because the view model's Init reads
                // it to choose the operation list and which lookups to load.
                _vm.SelectedResultSet = selectedResultSet;
                this.Init(companyId);
                Loaded += Form_Loaded;
            }
            catch (Exception ex)
            {
                // A failure anywhere in construction is reported here and the constructor still
                // completes, possibly before _vm was assigned.
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Finds the window's restore button template part by name and makes it invisible and
            // unclickable, leaving the other caption buttons as they are.
            var element = (Button)LayoutHelper.FindElementByName(this, DXWindow.ButtonParts.PART_Restore.ToString());
            element.IsHitTestVisible = false;
            element.Opacity = 0.0;
        }
        /// <summary>
        /// Runs as async void: the constructor goes on as soon as the user lookup is awaited, so
        /// _vm.Init and the panel reset happen later, when that lookup returns.
        /// </summary>
        public async void Init(long companyId)
        {
            try
            {
                MstUser loggedInUser = await RepositoryServer.GetMstUser_ByUserName(AuthenticationToken.Username);
                _vm.LoggedInUser = loggedInUser;
                // After the view model load starts, every operation-specific panel is collapsed so
                // none shows until cmbOperations_EditValueChanged picks one.
                _vm.Init(companyId);

                //Set Default Values
                layoutFolderCategory.Visibility = System.Windows.Visibility.Collapsed;
                layoutDocumentClass.Visibility = System.Windows.Visibility.Collapsed;
                layoutFolderColor.Visibility = System.Windows.Visibility.Collapsed;
                layoutChangeOwner.Visibility = System.Windows.Visibility.Collapsed;
                layoutChangeTaskKind.Visibility = System.Windows.Visibility.Collapsed;
                layoutChangeTaskPriority.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
        /// <summary>
        /// Runs for every close, including the Cancel button's Close and the Apply button's
        /// DialogResult assignment, so either is refused while RepositoryContext reports changes
        /// for this company. If the check itself throws, the error is shown and the close goes
        /// ahead because Cancel stays false.
        /// </summary>
        private void BulkOperationsFileFolderView_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                //Check Whether Any Changes Made or not?
                if ((RepositoryContext.HasChanges(_vm.CompanyId)))
                {
                    MessageBox.Show("Kindly complete the operation before closing this window");
                    e.Cancel = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Convert.ToInt64 turns a null edit value into 0, so clearing the combo returns early and
        /// the earlier id stays; choosing 7 then clearing leaves ComFolderCategoryId at 7. A
        /// non-numeric value throws and is reported by the catch.
        /// </summary>
        private void cmbFolderCategory_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (Convert.ToInt64(e.NewValue) == 0) return;
                _vm.ComFolderCategoryId = Convert.ToInt64(e.NewValue);
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Same rule as the folder category handler: a zero or null value keeps the earlier
        /// ComDocumentClassId.
        /// </summary>
        private void Documentclass_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (Convert.ToInt64(e.NewValue) == 0) return;
                _vm.ComDocumentClassId = Convert.ToInt64(e.NewValue);
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Collapses all six operation panels, then shows the one whose operation string matches.
        /// An empty or unmatched operation, such as Archive Folders or Delete Documents, leaves all
        /// of them collapsed. The strings must equal the view model's operation lists exactly,
        /// since == compares ordinally and case-sensitively.
        /// </summary>
        private void cmbOperations_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                string op = Convert.ToString(e.NewValue);
                if (op == null) return;

                //Set Default Values
                layoutFolderCategory.Visibility = System.Windows.Visibility.Collapsed;
                layoutDocumentClass.Visibility = System.Windows.Visibility.Collapsed;
                layoutFolderColor.Visibility = System.Windows.Visibility.Collapsed;
                layoutChangeOwner.Visibility = System.Windows.Visibility.Collapsed;
                layoutChangeTaskKind.Visibility = System.Windows.Visibility.Collapsed;
                layoutChangeTaskPriority.Visibility = System.Windows.Visibility.Collapsed;

                if (op == "Change Folder Category")
                {
                    layoutFolderCategory.Visibility = System.Windows.Visibility.Visible;
                }
                else if (op == "Change Document Class")
                {
                    layoutDocumentClass.Visibility = System.Windows.Visibility.Visible;
                }
                else if (op == "Change Folder Color")
                {
                    layoutFolderColor.Visibility = System.Windows.Visibility.Visible;
                }
                else if (op == "Change Task Owner" || op == "Change Task Supervisor" || op == "Add Participant")
                {
                    // Owner, supervisor and participant share one user picker; only its label
                    // changes, and CmbOwner_EditValueChanged writes the pick to UserSid for all
                    // three.
                    layoutChangeOwner.Visibility = System.Windows.Visibility.Visible;
                    if (op == "Change Task Supervisor")
                    {
                        layoutChangeOwner.Label = "Change Task Supervisor";
                    }
                    else if (op == "Change Task Owner")
                    {
                        layoutChangeOwner.Label = "Change Task Owner";
                    }
                    else
                    {
                        layoutChangeOwner.Label = "Add Participant";
                    }
                }
                else if (op == "Change Task Kind")
                {
                    layoutChangeTaskKind.Visibility = System.Windows.Visibility.Visible;
                }
                else if (op == "Change Task Priority")
                {
                    layoutChangeTaskPriority.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Validates and records the chosen operation, then closes with a true dialog result.
        /// Category and class operations are refused while their id is still 0. Several other
        /// operations show an OK-only notice, and dismissing it continues; operations with no
        /// branch, such as Delete Documents or Change Task Kind, go straight through.
        /// </summary>
        private void ElementApplyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(Convert.ToString(cmbOperations.SelectedItem)))
                {
                    MessageBox.Show("Select operation type before apply");
                    return;
                }
                string op = Convert.ToString(cmbOperations.SelectedItem);
                if (op == "Change Folder Category")
                {
                    if (_vm.ComFolderCategoryId == 0)
                    {
                        MessageBox.Show("Please select folder category!");
                        return;
                    }
                }
                else if (op == "Change Document Class")
                {
                    if (_vm.ComDocumentClassId == 0)
                    {
                        MessageBox.Show("Please select document class!");
                        return;
                    }
                }
                else if (op == "Archive Folders")
                {
                    MessageBox.Show("Any Linked/Template folder will not be archived!", "Archive Folder Confirmation", MessageBoxButton.OK
                        , MessageBoxImage.Information);
                }
                else if (op == "Delete Folders")
                {
                    MessageBox.Show("Any Linked/Template folder will not be deleted!", "Delete Folder Confirmation", MessageBoxButton.OK
                        , MessageBoxImage.Information);
                }
                else if (op == "Change Folder Color")
                {
                    MessageBox.Show("Any Linked folder(s) color will not be changed!", "Change Folder Color Confirmation", MessageBoxButton.OK
                        , MessageBoxImage.Information);
                }
                else if (op == "Archive Documents")
                {
                    MessageBox.Show("Any Locked document will not be archived!", "Archived Document Confirmation", MessageBoxButton.OK
                        , MessageBoxImage.Information);
                }
                else if (op == "Delink Folders")
                {
                    MessageBox.Show("Only Linked folder(s) will be delinked!", "Delink Folders Confirmation", MessageBoxButton.OK
                       , MessageBoxImage.Information);
                }
                else if (op == "Change Task Owner")
                {
                    MessageBox.Show("Task owner will be changed only for Open Task!", "Task Owner Change Confirmation", MessageBoxButton.OK
                        , MessageBoxImage.Information);
                }
                else if (op == "Change Task Supervisor")
                {
                    MessageBox.Show("Task supervisor will be changed only for Open Task!", "Task Supervisor Change Confirmation", MessageBoxButton.OK
                        , MessageBoxImage.Information);
                }
                else if (op == "Add Participant")
                {
                    MessageBox.Show("Participant will only be added for Open Task!", "Task Supervisor Change Confirmation", MessageBoxButton.OK
                       , MessageBoxImage.Information);
                }
                // Stored on the view model before DialogResult is set, because setting
                // DialogResult closes the window; that close still passes through the OnClosing
                // check, which can refuse it.
                _vm.PerformOperation = op;
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private void ElementCancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Same zero-or-null rule as the other id handlers: clearing the icon keeps the earlier
        /// ComIconId.
        /// </summary>
        private void cmbIcons_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (Convert.ToInt64(e.NewValue) == 0) return;
                _vm.ComIconId = Convert.ToInt64(e.NewValue);
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Takes the Sid of the selected ComUser; a null selection returns early and keeps the
        /// previous UserSid.
        /// </summary>
        void CmbOwner_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (cmbOwner.SelectedItem == null) return;
            _vm.UserSid = ((ComUser)cmbOwner.SelectedItem).Sid;
        }

        /// <summary>
        /// Starts at 1 and switches to 0 only when the selected text equals the Private enum name,
        /// compared ignoring case in the current culture; so Public, or any other text, gives 1.
        /// </summary>
        void CmbTaskKind_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            _vm.TaskKindVal = 1;
            if (string.Equals(Convert.ToString(cmbTaskKind.SelectedItem), TaskKindsEnum.Private.ToString(),
                StringComparison.CurrentCultureIgnoreCase))
            {
                _vm.TaskKindVal = 0;
            }
        }

        /// <summary>
        /// Mirror of the task kind mapping: High gives 1, Normal or any other text gives 0.
        /// </summary>
        void CmbTaskPriority_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            _vm.TaskPriorityVal = 0;
            if (string.Equals(Convert.ToString(cmbTaskPriority.SelectedItem), TaskPrioritiesEnum.High.ToString(),
                StringComparison.CurrentCultureIgnoreCase))
            {
                _vm.TaskPriorityVal = 1;
            }
        }
    }
}
