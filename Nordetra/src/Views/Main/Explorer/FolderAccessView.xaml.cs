/*
 * Code-behind for an explorer panel that lists the user and group role assignments of the active
 * company folder. A host passes the company and folder through SetCompany and SetActiveFolder2,
 * which hand them to the view model and let it load the folder's assignments, and can toggle the
 * wait indicator with StartBusy and StopBusy. Init, started from the constructor, loads the
 * logged-in user and installs the commands that open the role permission dialog for a user or
 * group row. Clicking a folder path in either grid raises NewMessage with "GotoNode" and that
 * row's folder id, and the two manage buttons open the user or group access windows modally and
 * reload the folder when they close.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using Nordetra.Models.Company;
using Nordetra.Repository;
using Nordetra.Services;
using Nordetra.Views.Admin;
using Nordetra.Helpers;
#pragma warning disable 114

namespace Nordetra.Views.Main.Explorer
{
    public partial class FolderAccessView 
    {
        #region [ Public Event ]

        /// <summary>
        /// Carries requests to the host; only the "GotoNode" message with a folder id is raised
        /// here, and nothing is sent when no handler is attached.
        /// </summary>
        public event EventHandler<MessageEventArgs> NewMessage;

        #endregion

        #region [ Private ]

        private readonly FolderAccessViewModel _vm;

        #endregion

        #region [ Constructor ]

        public FolderAccessView()
        {
            try
            {
                InitializeComponent();

                _vm = new FolderAccessViewModel();
                DataContext = _vm;
                // Init is async void and not awaited, so the commands are installed only once the
                // logged-in user lookup has finished.
                Init();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);

                MessageBox.Show(msg, @"Error");
            }
        }
        #endregion [ Constructor ]

        #region [ Public Method]

        /// <summary>
        /// Only stores the company id; unlike SetActiveFolder2, it loads nothing.
        /// </summary>
        public void SetCompany(long companyId)
        {
            try
            {
                _vm.CompanyId = companyId;
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);

                MessageBox.Show(msg, @"Error");
            }
        }
        
        public  async void Init()
        {
            try
            {
                var loggedInUser = await RepositoryServer.GetMstUser_ByUserName(AuthenticationToken.Username);
                _vm.LoggedInUser = loggedInUser;

                _vm.ShowRolebasedPermissionView = new DelegateCommand<ComUserFolderRole>(ShowRolebasedPermissionView);
                _vm.ShowRolebasedGroupPermissionView = new DelegateCommand<ComGroupFolderRole>(ShowRolebasedGroupPermissionView);
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);

                MessageBox.Show(msg, @"Error");
            }
        }

        /// <summary>
        /// Let the host show or hide the same wait indicator that this panel's own handlers use.
        /// </summary>
        public void StartBusy()
        {
            _vm.IsWaitIndicatorVisible = true;
        }

        public void StopBusy()
        {
            _vm.IsWaitIndicatorVisible = false;
        }

        public void ShowRolebasedPermissionView(ComUserFolderRole item)
        {
            try
            {
                var frm = new RolebasedPermissionView(_vm.CompanyId, item.ComFolderRoleId, item.ComUser.Sid);
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);

                MessageBox.Show(msg, @"Error");
            }
        }
     
        public void ShowRolebasedGroupPermissionView(ComGroupFolderRole item)
        {
            try
            {
                // Group rows have no user, so null is passed as the user sid.
                var frm = new RolebasedPermissionView(_vm.CompanyId, item.ComFolderRoleId, null);
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);

                MessageBox.Show(msg, @"Error");
            }
        }

        /// <summary>
        /// Always returns true or throws; with no catch, exceptions reach the caller, while the
        /// finally still hides the indicator.
        /// </summary>
        public async Task<bool> SetActiveFolder2(long? companyId, long? comFolderId)
        {
            try
            {
                _vm.IsWaitIndicatorVisible = true;

                // With no company, only the folder id is stored and nothing is loaded.
                if (companyId == null)
                {
                    _vm.ComFolderId = comFolderId;
                    return true;
                }

                _vm.CompanyId = companyId.Value;
                    
                // With a company but no folder, only the company is stored, e.g. (5, null) sets
                // CompanyId to 5 and leaves ComFolderId as it was; only when both are given does
                // the view model load the folder.
                if (comFolderId == null)
                    return true;
                
                _vm.ComFolderId = comFolderId;

                await _vm.SetActiveFolder(companyId.Value, comFolderId.Value);

                return true;
            }
            finally
            {
                _vm.IsWaitIndicatorVisible = false;
            }
        }
        #endregion

        #region [ Event ]

        /// <summary>
        /// Uses PreviewMouseDown so the jump happens before the hyperlink editor handles the click.
        /// The jump uses the row of the clicked cell, falling back to CurrentItem when that row is
        /// not available. The host is expected to handle "GotoNode" by navigating to the folder
        /// id.
        /// </summary>
        private void PART_Editor_User_NamePath_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The panel is disabled and the indicator shown only while the event is raised
                // synchronously; the finally restores both as soon as the host's handler returns.
                IsEnabled = false;
                _vm.IsWaitIndicatorVisible = true;

                var item = (((sender as FrameworkElement)?.DataContext as EditGridCellData)?.RowData?.Row ?? ElementUsers.CurrentItem) as ComUserFolderRole;
                
                if (item != null)
                    NewMessage?.Invoke(this, new MessageEventArgs("GotoNode", item.ComFolderId));
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);

                MessageBox.Show(msg, @"Error");
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        /// <summary>
        /// Same as the user handler, but reads the clicked row of the groups grid.
        /// </summary>
        private void PART_Editor_Group_NamePath_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                IsEnabled = false;
                _vm.IsWaitIndicatorVisible = true;

                var item = (((sender as FrameworkElement)?.DataContext as EditGridCellData)?.RowData?.Row ?? ElementGroups.CurrentItem) as ComGroupFolderRole;

                if (item != null)
                    NewMessage?.Invoke(this, new MessageEventArgs("GotoNode", item.ComFolderId));
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);

                MessageBox.Show(msg, @"Error");
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }
        private async void ElementManageUserPermissions_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Blocks until the access window closes, then reloads the current folder through
                // SetActiveFolder2 so the grids show any changes; its exceptions are caught here.
                var frm = new ManageUserFolderAccessView(_vm.CompanyId, _vm.Folder.Id);
                frm.ShowDialog();

                await SetActiveFolder2(_vm.CompanyId, _vm.Folder.Id);
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);

                MessageBox.Show(msg, @"Error");
            }
        }

        private async void ElementManageGroupPermissions_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same flow for groups: a modal group access window, then a reload of the current
                // folder.
                var frm = new ManageGroupFolderAccessView(_vm.CompanyId, _vm.Folder.Id);
                frm.ShowDialog();

                await SetActiveFolder2(_vm.CompanyId, _vm.Folder.Id);
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);

                MessageBox.Show(msg, @"Error");
            }
        }
        #endregion
    }
}
