/*
 * Runs a modal folder picker over a FolderHierarchyView: the caller reads the public selection
 * fields after the dialog closes. In "Move" mode, OK also moves the passed tree nodes into the
 * chosen folder. It first rejects a destination inside any moved folder and destinations in
 * disallowed states, then asks for confirmation. It then sends one Cut command per node and
 * removes each moved node from the tree. The user lookup and root-folder load run asynchronously
 * after construction, so the hierarchy shows up once they finish.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Views.Admin;
using Nordetra.Repository;
using Nordetra.Services;
using System.Windows.Forms;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Nordetra.Models;
using Nordetra.Helpers;
using System.Windows.Media.Animation;
using Nordetra.Views.Main.TreeViewHelpers;
using System.Linq;
using MessageBox = System.Windows.Forms.MessageBox;

namespace Nordetra.Views.Admin
{
    /// <summary>
    /// Interaction logic for FolderSelectorView.xaml
    /// </summary>
    public partial class FolderSelectorView : DXWindow
    {
        private long CompanyId;
        private FolderHierarchyView folderHierarchyView;
        private MstUser _loggedInUser;

        /// <summary>
        /// Public results read by the caller after the dialog closes; Cancel resets
        /// SelectedFolderId to null.
        /// </summary>
        public long? SelectedFolderId;
        public string SelectedFolderIdPath;
        public string Purpose;

        /// <summary>
        /// Checked tree nodes whose Content is a MyFileSystemItem; in Move mode, nodes that moved
        /// are removed from this list.
        /// </summary>
        List<TreeListNode> SelectedNodes = null;

        private FileSystemDataProviderBase Helper { get; set; }

        /// <summary>
        /// The constructor returns before Init finishes, because Init is async void and is not
        /// awaited.
        /// </summary>
        public FolderSelectorView(long companyId, ObjectStatesEnum consolidatedObjectState, string purpose = null, List<TreeListNode> selectedNodes = null)
        {
            InitializeComponent();
            CompanyId = companyId;
            Purpose = purpose;
            SelectedNodes = selectedNodes;

            folderHierarchyView = new FolderHierarchyView(companyId, "FolderSelectorView", consolidatedObjectState);

            Init(companyId);
        }

        public async void Init(long companyId)
        {
            try
            {
                // The user is awaited before Helper is built; any failure here or in loading roots
                // is shown as a message, and the grid stays empty.
                _loggedInUser = await RepositoryServer.GetMstUser_ByUserName(AuthenticationToken.Username);

                Helper = new Main.TreeViewHelpers.FileSystemHelper(companyId, _loggedInUser);
                folderHierarchyView.InitRootFolders();
                GridFolderSelector.Children.Add(folderHierarchyView);
            }
            catch (Exception exc)
            {
                var msg = ExceptionHelper.GetCustomMessage(exc);
                MessageBox.Show(msg, "Error");
            }
        }

        private async void ElementOkButton_OnClick(object sender, RoutedEventArgs e)
        {
            SelectedFolderId = folderHierarchyView.CurrentFolderId;
            SelectedFolderIdPath = folderHierarchyView.CurrentFolderIdPath;

            if (!SelectedFolderId.HasValue)
            {
                MessageBox.Show("Select the folder to proceed!");
                return;
            }

            if (Purpose == "Move")
            {
                if (SelectedNodes != null)
                {
                    // Blocks the move when a moved folder's IdPath is a prefix of the
                    // destination's path, meaning the destination is that folder or lies under it.
                    if (SelectedNodes.Any(p => SelectedFolderIdPath.StartsWith(((MyFileSystemItem)p.Content).ComFolder.IdPath)))
                    {
                        MessageBox.Show("Moving the folders under the selected folder causes the loop. Select different destination in order to proceed with Move!");
                        return;
                    }

                    var comFolder = await RepositoryComFolder.FetchFolder(CompanyId, SelectedFolderId.Value);
                    // Moves into Deleted, CheckIn or None folders are refused, and the dialog
                    // stays open.
                    if (comFolder.ObjectState == (short)ObjectStatesEnum.Deleted || comFolder.ObjectState == (short)ObjectStatesEnum.CheckIn || comFolder.ObjectState == (short)ObjectStatesEnum.None)
                    {
                        MessageBox.Show("Operation " + FileSystemOperationsEnum.Cut + " not allowed on " + ((ObjectStatesEnum)comFolder.ObjectState) + " folder.", "Folder Operation", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }

                    if (MessageBox.Show(
                        "Are you sure, you want to move selected folder(s) to \"" + comFolder.NamePath + "\"?",
                        "Folder Location Change Confirmation?", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
                    {
                        // The parent is captured before the loop, because the loop detaches the
                        // nodes from the tree.
                        TreeListNode parentNode = SelectedNodes[0].ParentNode;
                        foreach (var tmp in SelectedNodes)
                        {
                            var dataString = "";
                            // The command text is the operation name and three tabs, then the
                            // object kind, a tab and the folder Id.
                            dataString = FileSystemOperationsEnum.Cut + "\t\t\t";
                            dataString +=
                                ObjectKindsEnum.Folder + "\t" +
                                ((MyFileSystemItem)tmp.Content).ComFolder.Id;

                            dataString = CommandHelper.GetDataString(SelectedFolderId.Value, dataString);
                            // An empty result ends the whole handler, so later nodes are not moved
                            // and the dialog stays open.
                            if (dataString == null || dataString == "")
                                return;

                            try
                            {
                                await CommandHelper.PasteContentsFromClipboard(dataString, CompanyId);

                                // Unchecking marks the node as moved; if the paste throws, the
                                // node stays checked and in the tree.
                                tmp.IsChecked = false;
                                tmp.ParentNode.Nodes.Remove(tmp);
                            }
                            catch (Exception)
                            {

                            }
                        }

                        // Drops moved nodes from SelectedNodes, leaving only those that failed,
                        // which drives the message below.
                        var tmpList = SelectedNodes.Where(p => p.IsChecked == false).ToList();
                        foreach (var tmp in tmpList)
                        {
                            SelectedNodes.Remove(tmp);
                        }


                        if (SelectedNodes.Count == 0)
                        {
                            // When every node moved, the first node's former parent and all its
                            // ancestors are unchecked.
                            while (parentNode != null)
                            {
                                parentNode.IsChecked = false;
                                parentNode = parentNode.ParentNode;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Some of the folder(s) cannot be moved because of restrictions!",
                                "Folder Move Operation", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                    }
                }
            }

            // Reached after a Move as well, whichever answer the user gave; for search, ids below
            // 1 are rejected.
            if (SelectedFolderId.HasValue && Purpose == "SearchLocationSelection" && SelectedFolderId < 1)
            {
                MessageBox.Show("Search allowed only on folders!");
                return;
            }

            DialogResult = true;
        }

        private void ElementCancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            SelectedFolderId = null;
            DialogResult = false;
        }

        /// <summary>
        /// Frees the hierarchy view's resources when the window closes.
        /// </summary>
        private void FolderSelectorView_OnClosed(object sender, EventArgs e)
        {
            folderHierarchyView.ReleaseResources();
            folderHierarchyView = null;
        }
    }
}
