/*
 * Shows the operations a folder role permits, sorted by operation id, under a title naming the
 * role and, when a user Sid is given, the user. The data loads asynchronously after construction.
 * Any failure ends in a message box rather than an exception.
 */
using System;
using System.Linq;
using System.Windows;
using Nordetra.Helpers;
using Nordetra.Repository;

namespace Nordetra.Views.Admin
{
    /// <summary>
    /// Shows what a folder role allows: each folder operation with its permission. The user, when
    /// given, is named in the title.
    /// </summary>
    public partial class RolebasedPermissionView
    {
        public RolebasedPermissionView(long companyId, long comFolderRoleId, string comUserSid)
        {
            InitializeComponent();
            // Not awaited, so the window can appear before the list fills.
            Init(companyId, comFolderRoleId, comUserSid);
        }

        private async void Init(long companyId, long comFolderRoleId, string comUserSid)
        {
            try
            {
                var operations = await RepositoryServer.GetComFolderRoleOperations_ByComFolderRoleId(companyId, comFolderRoleId);
                ElementOperations.ItemsSource = operations.OrderBy(p => p.ComFolderOperationId).ToList();
                // The role name comes from the first operation that carries its role; with no
                // operations, the title starts empty.
                var roleName = operations.Select(p => p.ComFolderRole?.Name).FirstOrDefault(p => p != null);
                var userName = comUserSid == null ? null : RepositoryLocal.GetComUser_All(companyId).FirstOrDefault(p => p.Sid == comUserSid)?.UserName;
                // Role R with user U gives "R - U"; a missing Sid, or one not found in the cached
                // users, gives just "R".
                ElementRoleName.Text = roleName + (userName == null ? "" : " - " + userName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ExceptionHelper.GetCustomMessage(ex), "Error");
            }
        }

        public void ReleaseResources()
        {
            // Clears the binding so the list no longer holds the operations.
            ElementOperations.ItemsSource = null;
        }

        private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
