// Stand-in for the grid views of DevExpress.Xpf.Grid (DevExpress.Xpf.Grid): TableView and TreeListView with the
// events, row focus, context menu customisations and exports the client uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Utils;
using DevExpress.XtraPrinting;

namespace DevExpress.Xpf.Grid
{
    public class RowDoubleClickEventArgs : RoutedEventArgs
    {
        public RowDoubleClickEventArgs(RoutedEvent e, int rowHandle, MouseButton button) : base(e) { HitInfo = new TableViewHitInfo(rowHandle); ChangedButton = button; }
        public TableViewHitInfo HitInfo { get; }
        public MouseButton ChangedButton { get; }
    }

    public delegate void RowDoubleClickEventHandler(object sender, RowDoubleClickEventArgs e);

    public class GridMenuEventArgs : RoutedEventArgs
    {
        public GridMenuEventArgs(RoutedEvent e, object targetElement) : base(e) { TargetElement = targetElement; }
        /// <summary>Bar items and separators added here are shown as the context menu.</summary>
        public IList<object> Customizations { get; } = new List<object>();
        public object TargetElement { get; }
        /// <summary>
        /// MenuType is always RowCell in this stub, whatever was right-clicked. DevExpress reports
        /// the area the menu was opened on, such as a column header or the group panel.
        /// </summary>
        public GridMenuType MenuType => GridMenuType.RowCell;
    }

    public enum GridMenuType { Column, RowCell, GroupPanel, TotalSummary, GroupFooter, FixedTotalSummary }

    public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);

    public class CellValueChangedEventArgs : RoutedEventArgs
    {
        public CellValueChangedEventArgs(RoutedEvent e, object row, int rowHandle, GridColumn column, object value, object oldValue) : base(e)
        {
            Row = row; RowHandle = rowHandle; Column = column; Value = value; OldValue = oldValue;
        }
        public object Row { get; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object Value { get; }
        public object OldValue { get; }
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public class FocusedRowChangedEventArgs : RoutedEventArgs
    {
        public FocusedRowChangedEventArgs(RoutedEvent e, object oldRow, object newRow) : base(e) { OldRow = oldRow; NewRow = newRow; }
        public object OldRow { get; }
        public object NewRow { get; }
    }

    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    public enum TableViewHitTest { None, Row, RowCell, ColumnHeader, ColumnHeaderPanel, GroupPanel, DataArea }

    public class TableViewHitInfo
    {
        public TableViewHitInfo(int rowHandle) { RowHandle = rowHandle; }
        public int RowHandle { get; }
        public bool InRow => RowHandle >= 0;
        /// <summary>
        /// Only RowCell or None can come out here, and a hit off a row gives None. DevExpress also
        /// tells column headers, the group panel and other areas apart.
        /// </summary>
        public TableViewHitTest HitTest => InRow ? TableViewHitTest.RowCell : TableViewHitTest.None;
        public GridColumn Column { get; internal set; }
    }

    /// <summary>The editor element of a grid cell (the target of a cell's context menu).</summary>
    public class RowData : DependencyObject
    {
        public object Row { get; set; }
        public int RowHandle { get; set; }
    }

    /// <summary>The data context of a cell template: the cell value, its row and column.</summary>
    public class EditGridCellData : DependencyObject
    {
        public object Value { get; set; }
        public DataViewBase View { get; set; }
        public RowData RowData { get; set; }
        public GridColumn Column { get; set; }
        public object Data => RowData?.Row;
    }

    public class LightweightCellEditor : ContentControl
    {
        public RowData RowData { get; set; }
        public GridColumn Column { get; set; }
    }

    public abstract class DataViewBase : Control
    {
        public static readonly DependencyProperty FocusedRowHandleProperty = DependencyProperty.Register(
            "FocusedRowHandle", typeof(int), typeof(DataViewBase), new PropertyMetadata(-1, (d, e) => ((DataViewBase)d).OnFocusedRowHandleChanged((int)e.NewValue)));

        public static readonly RoutedEvent RowDoubleClickEvent = EventManager.RegisterRoutedEvent("RowDoubleClick", RoutingStrategy.Direct, typeof(RowDoubleClickEventHandler), typeof(DataViewBase));
        public static readonly RoutedEvent ShowGridMenuEvent = EventManager.RegisterRoutedEvent("ShowGridMenu", RoutingStrategy.Direct, typeof(GridMenuEventHandler), typeof(DataViewBase));
        public static readonly RoutedEvent CellValueChangingEvent = EventManager.RegisterRoutedEvent("CellValueChanging", RoutingStrategy.Direct, typeof(CellValueChangedEventHandler), typeof(DataViewBase));
        public static readonly RoutedEvent CellValueChangedEvent = EventManager.RegisterRoutedEvent("CellValueChanged", RoutingStrategy.Direct, typeof(CellValueChangedEventHandler), typeof(DataViewBase));
        public static readonly RoutedEvent FocusedRowChangedEvent = EventManager.RegisterRoutedEvent("FocusedRowChanged", RoutingStrategy.Direct, typeof(FocusedRowChangedEventHandler), typeof(DataViewBase));

        GridControl _grid;

        public GridControl Grid
        {
            get => _grid;
            internal set
            {
                _grid = value;
                value.DataGrid.IsReadOnly = !AllowEditing;
                value.DataGrid.BeginningEdit += (s, e) => IsEditing = true;
                value.DataGrid.CellEditEnding += (s, e) => IsEditing = false;
                // CellValueChanging and CellValueChanged both fire together once the edit ends,
                // and the value is the editor's text or check state. DevExpress raises
                // CellValueChanging while the user is still editing the cell.
                value.DataGrid.CellEditEnding += (s, e) =>
                {
                    var column = value.Columns.FirstOrDefault(c => Equals(c.Header ?? c.FieldName, e.Column.Header));
                    var row = e.Row.Item;
                    object newValue = e.EditingElement is CheckBox cb ? (object)cb.IsChecked : (e.EditingElement as TextBox)?.Text;
                    var args = new CellValueChangedEventArgs(CellValueChangingEvent, row, value.Rows.IndexOf(row), column, newValue, GridControl.GetField(row, column?.FieldName));
                    RaiseEvent(args);
                    RaiseEvent(new CellValueChangedEventArgs(CellValueChangedEvent, row, args.RowHandle, column, newValue, args.OldValue));
                };
            }
        }

        public GridControl DataControl => Grid;

        public int FocusedRowHandle { get => (int)GetValue(FocusedRowHandleProperty); set => SetValue(FocusedRowHandleProperty, value); }

        public object FocusedRow => Grid?.GetRow(FocusedRowHandle);

        public bool AllowEditing { get; set; } = true;
        public bool ShowGroupPanel { get; set; } = true;
        public bool AutoWidth { get; set; }
        public bool ShowCheckBoxSelectorColumn { get; set; }
        public GridViewNavigationStyle NavigationStyle { get; set; }
        public DataTemplate RowDetailsTemplate { get; set; }

        public event RowDoubleClickEventHandler RowDoubleClick { add { AddHandler(RowDoubleClickEvent, value); } remove { RemoveHandler(RowDoubleClickEvent, value); } }
        public event GridMenuEventHandler ShowGridMenu { add { AddHandler(ShowGridMenuEvent, value); } remove { RemoveHandler(ShowGridMenuEvent, value); } }
        public event CellValueChangedEventHandler CellValueChanging { add { AddHandler(CellValueChangingEvent, value); } remove { RemoveHandler(CellValueChangingEvent, value); } }
        public event CellValueChangedEventHandler CellValueChanged { add { AddHandler(CellValueChangedEvent, value); } remove { RemoveHandler(CellValueChangedEvent, value); } }
        public event FocusedRowChangedEventHandler FocusedRowChanged { add { AddHandler(FocusedRowChangedEvent, value); } remove { RemoveHandler(FocusedRowChangedEvent, value); } }

        public TableViewHitInfo CalcHitInfo(DependencyObject d)
        {
            var row = d == null ? null : ItemsControl.ContainerFromElement(Grid?.DataGrid, d) as DataGridRow;
            return new TableViewHitInfo(row == null ? -1 : Grid.Rows.IndexOf(row.Item));
        }

        public void ScrollIntoView(int rowHandle)
        {
            var row = Grid?.GetRow(rowHandle);
            if (row != null) Grid.DataGrid.ScrollIntoView(row);
        }

        public void ScrollIntoView(object row)
        {
            if (row != null) Grid?.DataGrid.ScrollIntoView(row);
        }

        public void BestFitColumns()
        {
            if (Grid == null || !AllowBestFit) return;
            foreach (var c in Grid.DataGrid.Columns) c.Width = DataGridLength.Auto;
        }

        public void BestFitColumn(GridColumn column)
        {
            if (Grid == null || column == null || !AllowBestFit) return;
            var c = Grid.DataGrid.Columns.FirstOrDefault(d => Equals(d.Header, column.Header ?? column.FieldName));
            if (c != null) c.Width = DataGridLength.Auto;
        }

        public bool AllowBestFit { get; set; } = true;

        /// <summary>True while a cell editor is open.</summary>
        public bool IsEditing { get; internal set; }

        /// <summary>Removes the row from the grid's source list (when the source is a list that allows it).</summary>
        public void DeleteRow(int rowHandle)
        {
            var row = Grid?.GetRow(rowHandle);
            if (row != null && Grid.ItemsSource is IList list && !list.IsReadOnly && !list.IsFixedSize) list.Remove(row);
            Grid?.RefreshData();
        }

        public void CommitEditing() => Grid?.DataGrid.CommitEdit();

        /// <summary>
        /// This commits and closes the edit, the same as CommitEditing. DevExpress PostEditor saves
        /// the editor's value but leaves the editor open.
        /// </summary>
        public void PostEditor() => Grid?.DataGrid.CommitEdit();

        public void ExportToCsv(string path) => ExportToCsv(path, new CsvExportOptions());

        public void ExportToCsv(string path, CsvExportOptions options)
        {
            using (var f = File.Create(path)) Grid.WriteCsv(f, options?.Separator ?? ",");
        }

        public void ExportToXlsx(string path, XlsxExportOptions options = null) => Grid.WriteXlsx(path, options?.SheetName);

        /// <summary>The old binary XLS and PDF output need the vendor's document engine, which the stand-in does not have.</summary>
        public void ExportToXls(string path, XlsExportOptions options = null) => throw new NotSupportedException("Export to XLS is not available; export to XLSX or CSV instead.");

        public void ExportToPdf(string path, PdfExportOptions options = null) => throw new NotSupportedException("Export to PDF is not available; export to CSV instead.");

        internal void OnRowDoubleClick(MouseButtonEventArgs e)
        {
            var info = CalcHitInfo(e.OriginalSource as DependencyObject);
            if (info.InRow) RaiseEvent(new RowDoubleClickEventArgs(RowDoubleClickEvent, info.RowHandle, e.ChangedButton));
        }

        internal void OnShowGridMenu(ContextMenuEventArgs e)
        {
            var args = new GridMenuEventArgs(ShowGridMenuEvent, e.OriginalSource);
            RaiseEvent(args);
            if (args.Customizations.Count == 0) return;
            var menu = new ContextMenu();
            foreach (var item in args.Customizations)
            {
                // Only separators and BarButtonItem entries become menu items. Other bar items,
                // such as check items or sub-menus, are dropped here, though DevExpress shows
                // them.
                if (item is Separator) menu.Items.Add(new Separator());
                else if (item is Bars.BarButtonItem b)
                {
                    var mi = new MenuItem { Header = b.Content, Icon = b.Glyph == null ? null : new Image { Source = b.Glyph } };
                    mi.Click += (s, a) => b.PerformClick();
                    menu.Items.Add(mi);
                }
            }
            menu.IsOpen = true;
            e.Handled = true;
        }

        void OnFocusedRowHandleChanged(int handle)
        {
            var row = Grid?.GetRow(handle);
            if (Grid != null) Grid.CurrentItem = row;
            // OldRow is always null in this stub, whereas DevExpress passes the row that had the
            // focus before.
            RaiseEvent(new FocusedRowChangedEventArgs(FocusedRowChangedEvent, null, row));
        }
    }

    public class GridViewBase : DataViewBase { }

    public class TableView : GridViewBase { }

    /// <summary>A node of a tree list: its content, image, children and expand state.</summary>
    public class TreeListNode
    {
        public TreeListNode() { Nodes = new TreeListNodeCollection(this); }
        public TreeListNode(object content) : this() { Content = content; }

        public object Content { get; set; }
        public ImageSource Image { get; set; }
        public object Tag { get; set; }
        public bool IsExpanded { get; set; }
        public bool? IsChecked { get; set; }
        public bool IsCheckBoxEnabled { get; set; } = true;
        public DefaultBoolean IsExpandButtonVisible { get; set; } = DefaultBoolean.Default;
        public TreeListNode ParentNode { get; internal set; }
        public TreeListNodeCollection Nodes { get; }
        public bool HasChildren => Nodes.Count > 0;
        public int Level => ParentNode == null ? 0 : ParentNode.Level + 1;
        public int RowHandle { get; internal set; } = -1;

        public void ExpandAll()
        {
            IsExpanded = true;
            foreach (var n in Nodes) n.ExpandAll();
        }
    }

    public class TreeListNodeCollection : ObservableCollection<TreeListNode>
    {
        readonly TreeListNode _owner;
        public TreeListNodeCollection(TreeListNode owner) { _owner = owner; }
        protected override void InsertItem(int index, TreeListNode item) { item.ParentNode = _owner; base.InsertItem(index, item); }
        protected override void RemoveItem(int index) { this[index].ParentNode = null; base.RemoveItem(index); }
    }

    public class TreeListView : DataViewBase
    {
        public static readonly DependencyProperty FocusedNodeProperty = DependencyProperty.Register(
            "FocusedNode", typeof(TreeListNode), typeof(TreeListView), new PropertyMetadata(null, (d, e) =>
            {
                var v = (TreeListView)d;
                if (v.Grid != null) v.Grid.CurrentItem = ((TreeListNode)e.NewValue)?.Content;
            }));

        public TreeListNode FocusedNode { get => (TreeListNode)GetValue(FocusedNodeProperty); set => SetValue(FocusedNodeProperty, value); }

        /// <summary>The root nodes.</summary>
        public TreeListNodeCollection Nodes { get; } = new TreeListNodeCollection(null);

        public string KeyFieldName { get; set; }
        public string ParentFieldName { get; set; }
        /// <summary>
        /// This is stored but never read, so nodes are not expanded on load as DevExpress does when
        /// it is true.
        /// </summary>
        public bool AutoExpandAllNodes { get; set; }
        /// <summary>
        /// This is stored but never read, so no node check boxes are drawn.
        /// </summary>
        public bool ShowCheckboxes { get; set; }

        public IEnumerable<TreeListNode> AllNodes()
        {
            var stack = new Stack<TreeListNode>(Nodes.Reverse());
            while (stack.Count > 0)
            {
                var n = stack.Pop();
                yield return n;
                foreach (var c in n.Nodes.Reverse()) stack.Push(c);
            }
        }

        /// <summary>The node whose content is the grid row with this handle; null for a handle of no row (-1).</summary>
        public TreeListNode GetNodeByRowHandle(int rowHandle)
        {
            var row = Grid?.GetRow(rowHandle);
            return AllNodes().FirstOrDefault(n => (rowHandle >= 0 && n.RowHandle == rowHandle) || (row != null && ReferenceEquals(n.Content, row)));
        }

        public TreeListNode GetNodeByContent(object content) => AllNodes().FirstOrDefault(n => Equals(n.Content, content));

        public void ExpandAllNodes()
        {
            foreach (var n in Nodes) n.ExpandAll();
        }

        public void CollapseAllNodes()
        {
            foreach (var n in AllNodes()) n.IsExpanded = false;
        }

        public void ExpandNode(int rowHandle)
        {
            var n = GetNodeByRowHandle(rowHandle);
            if (n != null) n.IsExpanded = true;
        }
    }

    /// <summary>A grid whose rows are the nodes of its TreeListView.</summary>
    public class TreeListControl : GridControl
    {
        public TreeListNode[] GetSelectedNodes()
        {
            var view = View as TreeListView;
            if (view == null) return new TreeListNode[0];
            return SelectedItems.Cast<object>().Select(view.GetNodeByContent).Where(n => n != null).DefaultIfEmpty(view.FocusedNode).Where(n => n != null).ToArray();
        }
    }

    /// <summary>Lets rows of the associated grid be dragged; StartDrag may refuse (CanDrag = false).</summary>
    public class GridDragDropManager : DevExpress.Mvvm.UI.Interactivity.Behavior<GridControl>
    {
        protected override void OnAttached() => AssociatedObject.DataGrid.PreviewMouseMove += OnMouseMove;

        protected override void OnDetaching() => AssociatedObject.DataGrid.PreviewMouseMove -= OnMouseMove;

        void OnMouseMove(object sender, MouseEventArgs e)
        {
            var grid = AssociatedObject;
            if (e.LeftButton != MouseButtonState.Pressed || grid.SelectedItems.Count == 0) return;
            var rows = grid.SelectedItems.Cast<object>().ToList();
            if (RaiseStartDrag(rows)) System.Windows.DragDrop.DoDragDrop(grid, new DataObject(typeof(List<object>), rows), DragDropEffects.Move | DragDropEffects.Copy);
        }

        public event DragDrop.GridStartDragEventHandler StartDrag;

        internal bool RaiseStartDrag(IList rows)
        {
            var e = new DragDrop.GridStartDragEventArgs(rows);
            StartDrag?.Invoke(this, e);
            return e.CanDrag;
        }
    }
}

namespace DevExpress.Xpf.Grid.DragDrop
{
    public class GridStartDragEventArgs : EventArgs
    {
        public GridStartDragEventArgs(IList rows) { DraggedRows = rows; }
        /// <summary>The first dragged row.</summary>
        public object Row => DraggedRows.Count > 0 ? DraggedRows[0] : null;
        public IList DraggedRows { get; }
        public bool CanDrag { get; set; } = true;
        public bool Handled { get; set; }
    }

    public delegate void GridStartDragEventHandler(object sender, GridStartDragEventArgs e);
}

namespace DevExpress.Xpf.Grid.TreeList
{
    /// <summary>Holds the namespace the client imports; the client uses none of its types.</summary>
    internal static class NamespaceHolder { }
}

namespace DevExpress.Xpf.Grid.Native { internal static class NamespaceHolder { } }
namespace DevExpress.Xpf.Grid.LookUp { internal static class NamespaceHolder { } }
namespace DevExpress.Xpf.Grid.HitInfo { internal static class NamespaceHolder { } }
namespace DevExpress.Xpf.Grid.Printing { internal static class NamespaceHolder { } }
