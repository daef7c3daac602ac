using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Nordetra.Services;
using Nordetra.ViewModels;
using DevExpress;
using DevExpress.Xpf;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using Nordetra.Repository;
using Nordetra.Models.Master;
using DevExpress.Xpf.Grid.TreeList;
using Nordetra.Views.Main;
using IOPath = System.IO.Path;
using MessageBox = System.Windows.MessageBox;
using Nordetra.Helpers;
using Nordetra.Views.Main.TreeViewHelpers;
using Nordetra.Models;

using DevExpress.Xpf.Editors; 


namespace Nordetra.Views.Admin
{
    /// <summary>
    /// Interaction logic for FolderHierarchyView.xaml
    /// </summary>
    public partial class FolderHierarchyView : UserControl
    {
        #region Folder tree related methods



        #endregion
    }
}
