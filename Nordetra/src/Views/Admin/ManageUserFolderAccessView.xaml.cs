/*
 * Code-behind for a modal window that adds or removes one company folder's role assignments for
 * each company user. The constructor sets a view model for the given company and folder as the
 * data context and starts the asynchronous Init, which fetches the logged-in user and installs the
 * command that opens the role permission dialog. Selecting a user in the grid asks the view model
 * to load that user's folder roles, and toggling a role's IsAdded checkbox inserts or deletes that
 * assignment through the view model. The title-bar close button is hidden, and closing is refused
 * while the repository reports pending changes for the company.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using Nordetra.Repository;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Helpers;
using Nordetra.Services;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;
#pragma warning disable 114

namespace Nordetra.Views.Admin
{
    public partial class ManageUserFolderAccessView
    {
        #region [ Private Members ]

        /// <summary>
        /// Created once in the constructor; every handler reads and updates the window's state
        /// through this view model.
        /// </summary>
        private readonly ManageUserFolderAccessViewModel _vm;
        
        #endregion [ Private Members ]

        #region [ Constructor ]
      
        public ManageUserFolderAccessView(long companyId, long folderId)
        {
            try
            {
                InitializeComponent();
                _vm = new ManageUserFolderAccessViewModel(companyId, folderId);
                DataContext = _vm;
                // Init is async void and is not awaited, so the constructor returns before the
                // logged-in user is loaded; failures after Init's first await are reported by
                // Init's own catch, not by this one.
                Init();
                Loaded += Form_Loaded;
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);

                MessageBox.Show(msg, @"Error");
            }
        }
        #endregion [ Constructor ]

        #region [ Event ]

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded, once the template part exists, and makes the title-bar close button
            // invisible and unclickable so the window is closed through eleClose_Click instead.
            var btn = (System.Windows.Controls.Button)LayoutHelper.FindElementByName(this, DXWindow.ButtonParts.PART_CloseButton.ToString());
            btn.IsHitTestVisible = false;
            btn.Opacity = 0;
        }

        #endregion

        #region [ Methods ]

        public async void Init()
        {
            try
            {
                // The indicator starts hidden, and the permission command is assigned only after
                // the user lookup completes, so it stays unset until then.
                _vm.IsWaitIndicatorVisible = false;

                MstUser loggedInUser = await RepositoryServer.GetMstUser_ByUserName(AuthenticationToken.Username);
                _vm.LoggedInUser = loggedInUser;

                _vm.ShowRolebasedPermissionView = new DelegateCommand<PseudoComFolderRole>(ShowRolebasedPermissionView);
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);

                MessageBox.Show(msg, @"Error");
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
                string msg = ExceptionHelper.GetCustomMessage(ex);

                MessageBox.Show(msg, @"Error");
            }
        }

        public void ShowRolebasedPermissionView(PseudoComFolderRole item)
        {
            try
            {
                // Opens the role permission dialog modally for the clicked row's folder role and
                // user sid, within the current company.
                var frm = new RolebasedPermissionView(_vm.Company.Id, item.ComFolderRoleId, item.ComUserSid);
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);

                MessageBox.Show(msg, @"Error");
            }
        }

        private async void ElementNewUser_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Blocks until the user maintenance window closes; null is passed as its second
                // argument, and the user list is reloaded afterwards whether or not a user was
                // created.
                var newWin = new MaintainUserView(_vm.Company.Id, null) { Owner = Window.GetWindow(this) };
                newWin.ShowDialog();

                List<MstUser> lst = await RepositoryServer.GetMstUser_All();

                List<ComUser> users = await RepositoryServer.GetComUser_All(_vm.Company.Id);
                // Built-in users are excluded, so the grid lists only users whose IsBuiltIn is
                // false.
                users = users.Where(q => q.IsBuiltIn==false).ToList();

                _vm.Users = new ObservableCollection<ComUser>(users);
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);

                MessageBox.Show(msg, @"Error");
            }
        }

        private async void ElementUsers_OnCurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                _vm.IsWaitIndicatorVisible = true;

                // NewItem is null when the grid has no current row; then nothing is loaded, but
                // the finally block still hides the indicator.
                var user = e.NewItem as ComUser;

                if (user != null) await _vm.SetCurrentUser(user);
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);

                MessageBox.Show(msg, @"Error");
            }
            finally
            {
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        private async void IsAdded_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _vm.WaitIndicatorText = "Saving data...";
                _vm.IsWaitIndicatorVisible = true;
                IsEnabled = false;

            
                // Returning here when no role row is current still runs the finally block, which
                // re-enables the window and hides the indicator.
                if (!(ElementFolderRoles.CurrentItem is PseudoComFolderRole fi)) return;

                // IsAdded is read after the click, so a checked box inserts the assignment and an
                // unchecked one deletes it.
                if (fi.IsAdded)
                {
                    await _vm.InsertUserFolderRole(ElementFolderRoles.CurrentItem as PseudoComFolderRole);
                }
                else
                {
                    await _vm.DeleteUserFolderRole(ElementFolderRoles.CurrentItem as PseudoComFolderRole);
                }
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

        private void ManageUserFolderAccessView_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Closing is cancelled while the repository holds unsaved changes for this
                // company; if the check itself throws, the message is shown and the window still
                // closes.
                bool hasChanged = RepositoryContext.HasChanges(_vm.Company.Id);
                if (hasChanged)
                {
                    MessageBox.Show("Kindly complete the operation before closing this window");
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);

                MessageBox.Show(msg, @"Error");
            }
        }
        #endregion [ Methods ]
    }
}
