/*
 * Shows a window for choosing which folder roles a company group has, backed by a view model built
 * from the company and folder ids. The constructor sets the view model as DataContext and starts
 * Init, which loads the logged-in user and wires the command that opens the role-based permission
 * dialog. Selecting a group loads it through SetActiveGroup. Ticking or clearing a folder role's
 * IsAdded inserts or deletes that group-folder role. During each of these awaits the window is
 * disabled and a wait indicator shown, then restored in finally. Closing is refused while the
 * repository reports pending changes for the company.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid;
using Nordetra.Helpers;
using Nordetra.Models.Company;
using Nordetra.Services;
using Nordetra.Repository;
using Nordetra.Models.Master;

namespace Nordetra.Views.Admin
{
    /// <summary>
    /// Interaction logic for ManageGroupFolderAccessView.xaml
    /// </summary>
    public partial class ManageGroupFolderAccessView : DXWindow
    {
        /// <summary>
        /// View model shared by every handler and used as the DataContext; the handlers read
        /// Company.Id from it and drive its wait indicator.
        /// </summary>
        private readonly ManageGroupFolderAccessViewModel _vm;

        public ManageGroupFolderAccessView(long companyId, long folderId)
        {
            try
            {
                InitializeComponent();
                // Init is async void and not awaited here, so the constructor returns before the
                // user lookup ends and the permission command stays unset until then.
                _vm = new ManageGroupFolderAccessViewModel(companyId, folderId);
                DataContext = _vm;
                Init();
                Loaded += Form_Loaded;
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Makes the title-bar close button invisible and unclickable, leaving eleClose_Click
            // as the close path; this runs on Loaded so the window's template parts can be found.
            var button = (Button)LayoutHelper.FindElementByName(this, DXWindow.ButtonParts.PART_CloseButton.ToString());
            button.IsHitTestVisible = false;
            button.Opacity = 0;
        }
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public async void Init()
        {
            try
            {
                var loggedInUser = await RepositoryServer.GetMstUser_ByUserName(AuthenticationToken.Username);
                _vm.LoggedInUser = loggedInUser;
                _vm.ShowRolebasedPermissionView = new DevExpress.Mvvm.DelegateCommand<PseudoComFolderRole>(ShowRolebasedPermissionView);
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private void eleClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private void ElementNewGroup_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the group dialog modally with a null second argument, then, whatever the
                // dialog's result, reloads the groups. Assigning a new collection lets the grid
                // pick up added groups.
                var dlg = new MaintainGroupView(_vm.Company.Id, null) { Owner = Window.GetWindow(this) };
                dlg.ShowDialog();
                var gp = RepositoryLocal.GetComGroup_All(_vm.Company.Id, false);
                _vm.Groups = new ObservableCollection<ComGroup>(gp);
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        public void ShowRolebasedPermissionView(PseudoComFolderRole item)
        {
            try
            {
                // Opens the permission dialog for the clicked row's folder role and user sid; no
                // Owner is set, unlike the group dialog.
                var dlg = new RolebasedPermissionView(_vm.Company.Id, item.ComFolderRoleId, item.ComUserSid);
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private async void ElementGroups_OnCurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                // Disabling the window blocks another selection from starting an overlapping
                // SetActiveGroup; finally re-enables it even if loading fails.
                IsEnabled = false;
                _vm.IsWaitIndicatorVisible = true;
                var comGroup = e.NewItem as ComGroup;
                // NewItem is null when the selection is cleared, so nothing loads but the
                // indicator still flashes.
                if (comGroup != null)
                {
                    await _vm.SetActiveGroup(comGroup.Id);
                }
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

        private async void IsAdded_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                IsEnabled = false;
                _vm.IsWaitIndicatorVisible = true;
                // This text is not reset in finally, so later waits keep showing it unless it is
                // changed elsewhere.
                _vm.WaitIndicatorText = "Saving data...";
                var gpFolder = ElementFolderRoles.CurrentItem as PseudoComFolderRole;
                if (gpFolder != null)
                {
                    // The row's IsAdded is read as it stands when the click is handled: true
                    // inserts the group-folder role, false deletes it.
                    if (gpFolder.IsAdded)
                    {
                        await _vm.InsertGroupFolderRole(ElementFolderRoles.CurrentItem as PseudoComFolderRole);
                    }
                    else
                    {
                        await _vm.DeleteGroupFolderRole(ElementFolderRoles.CurrentItem as PseudoComFolderRole);
                    }
                }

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

        private void ManageGroupFolderAccessView_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // If this check throws, the error is shown and e.Cancel stays false, so the window
                // still closes.
                bool hasChanges = RepositoryContext.HasChanges(_vm.Company.Id);
                if (hasChanges)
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
    }
}
