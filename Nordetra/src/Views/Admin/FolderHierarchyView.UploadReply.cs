/*
 * Applies one upload reply, given as a dynamic object with id, parentFolderId, objectKind and
 * fullNamePath, to the view. A file with a nonzero id is passed to the main window's
 * AddComDocument. Any other kind with a nonzero id adds a tree node for the folder fetched from
 * the repository, under its parent's row. A file with a zero id has its unescaped path appended to
 * duplicateFileList, and flagShowDuplicateMessage is raised.
 */
using DevExpress.Xpf.Grid;
using Nordetra.Repository;
using Nordetra.Models.Company;
using Nordetra.ViewModels;
using Nordetra.Views.Main;
using System;
using System.Windows;
using System.Windows.Media;

namespace Nordetra.Views.Admin
{
    public partial class FolderHierarchyView
    {
        private async void InitialLoad(dynamic json)
        {
            // A zero id goes to the duplicate handling below. A zero id whose kind is not "File"
            // matches neither branch and does nothing.
            if (json.id != 0)
            {
                if (json.objectKind == "File")
                {
                    var id = json.parentFolderId;
                    var folderDesc = (FileDescription)json;
                    var fullPath = Uri.UnescapeDataString(folderDesc.fullNamePath);
                    var kind = json.objectKind;
                    var id2 = json.id;
                    var document = new
                    {
                        ParentFolderId = id,
                        NamePath = fullPath,
                        ObjectKind = kind,
                        Id = id2
                    };
                    // The main window handles the document, using the view model's company id with
                    // the reply's parent folder id and its own id.
                    var vm = Application.Current.MainWindow as MainWindow;
                    await vm.AddComDocument(_vm.CompanyId,
                        json.parentFolderId,
                        json.id);
                    document = null;
                    vm = null;
                }
                else
                {
                    var id = json.parentFolderId;
                    var folderDesc = (FileDescription)json;
                    var fullPath = Uri.UnescapeDataString(folderDesc.fullNamePath);
                    var kind = json.objectKind;
                    var id2 = json.id;
                    var folderInfo = new
                    {
                        ParentId = id,
                        FullPath = fullPath,
                        Kind = kind,
                        Id = id2
                    };
                    // Finds the parent folder's row by matching the Id column to parentFolderId.
                    // If no valid row is found, nothing is added to the tree.
                    var root = treeList.FindRowByValue("Id", json.parentFolderId);
                    if (treeList.IsValidRowHandle(root))
                    {
                        var parentNode = TreeListView.GetNodeByRowHandle(root);
                        // The parent is about to have a child, so its expand button is turned on
                        // if it isn't already.
                        if (parentNode.IsExpandButtonVisible != DevExpress.Utils.DefaultBoolean.True)
                            parentNode.IsExpandButtonVisible = DevExpress.Utils.DefaultBoolean.True;
                        // The child node is inserted only under a parent whose Tag is set.
                        // Otherwise only the expand button changes.
                        if (parentNode.Tag != null)
                        {
                            // Icon, name, kind, state and subfolder flag come from the repository
                            // record fetched by CompanyId and the reply id, not from the reply.
                            var folder = await RepositoryComFolder.FetchFolder(CompanyId, json.id);
                            ImageSource image = null;
                            // The node image is the closed bitmap of the folder's icon.
                            image = folder.ComIcon.BitmapClose;
                            var item = new Nordetra.Views.Main.TreeViewHelpers.MyFileSystemItem(
                                folder.Id,
                                null,
                                folder.ComIconId,
                                folder.AllowedOperations,
                                folder.Name,
                                folder.FolderKind,
                                folder.ObjectState,
                                false,
                                folder);
                            TreeListNode fixNode = new TreeListNode
                            {
                                Content = item,
                                Image = image,
                                IsCheckBoxEnabled = false
                            };
                            parentNode.Nodes.Add(fixNode);
                            // The expand button follows the fetched folder's HasFolders flag, so a
                            // folder with no subfolders shows none.
                            fixNode.IsExpandButtonVisible = folder.HasFolders ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False;
                            // A null Tag means a later reply naming this node as its parent will
                            // skip the insert step above.
                            fixNode.Tag = null;
                        }
                        parentNode = null;
                    }
                    folderInfo = null;
                    root = null;
                }
            }
            else if (json.objectKind == "File")
            {
                flagShowDuplicateMessage = true;
                var id = json.parentFolderId;
                var folderDesc = (FileDescription)json;
                var fullPath = Uri.UnescapeDataString(folderDesc.fullNamePath);
                var kind = json.objectKind;
                var id2 = json.id;
                var duplicate = new
                {
                    ParentFolderId = id,
                    NamePath = fullPath,
                    ObjectKind = kind,
                    Id = id2
                };
                // Each path is prefixed with a newline, so duplicates "a" then "b" on an empty
                // list give "\na\nb".
                duplicateFileList = duplicateFileList + "\n" + duplicate.NamePath;
                duplicate = null;
            }
        }
    }
}
