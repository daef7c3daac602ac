// Stand-in for DevExpress.Xpf.Grid (DevExpress.Xpf.Grid): GridControl and its TableView, shown through a plain WPF
// DataGrid. Row handles are positions in the shown (filtered) rows. FilterString takes "Field = value" terms joined by
// and/or; unbound columns get their values from CustomUnboundColumnData; CSV export writes the shown rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.XtraPrinting;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]

namespace DevExpress.Xpf.Grid
{
    public enum AutoGenerateColumnsMode { None, AddNew, KeepOld, RemoveOld }

    public enum MultiSelectMode { None, Row, Cell, MultipleRow }

    public enum GridViewNavigationStyle { Row, Cell, None }

    public class GridColumn : DependencyObject
    {
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(GridColumn), new PropertyMetadata(true));

        public string FieldName { get; set; }
        public object Header { get; set; }
        public bool AllowEditing { get; set; } = true;
        public bool AllowResizing { get; set; } = true;
        public bool ReadOnly { get; set; }
        public bool Visible { get => (bool)GetValue(VisibleProperty); set => SetValue(VisibleProperty, value); }
        public double Width { get; set; } = double.NaN;
        public UnboundColumnType UnboundType { get; set; }
        public DataTemplate CellTemplate { get; set; }
        public BaseEditSettings EditSettings { get; set; }
        public string Name { get; set; }
    }

    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
        public GridColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName);
    }

    public class GridColumnDataEventArgs : EventArgs
    {
        readonly object _row;

        internal GridColumnDataEventArgs(GridColumn column, object row, int index, bool isGetData, object value)
        {
            Column = column; _row = row; ListSourceRowIndex = index; IsGetData = isGetData; Value = value;
        }

        public GridColumn Column { get; }
        public bool IsGetData { get; }
        public bool IsSetData => !IsGetData;
        public int ListSourceRowIndex { get; }
        public object Value { get; set; }

        /// <summary>The value of the named property of the row (not of an unbound column).</summary>
        public object GetListSourceFieldValue(string fieldName) => GridControl.GetField(_row, fieldName);
    }

    public delegate void GridColumnDataEventHandler(object sender, GridColumnDataEventArgs e);

    public class CurrentItemChangedEventArgs : RoutedEventArgs
    {
        public CurrentItemChangedEventArgs(RoutedEvent e, object oldItem, object newItem) : base(e) { OldItem = oldItem; NewItem = newItem; }
        public object OldItem { get; }
        public object NewItem { get; }
    }

    public delegate void CurrentItemChangedEventHandler(object sender, CurrentItemChangedEventArgs e);

    public class SelectedItemChangedEventArgs : RoutedEventArgs
    {
        public SelectedItemChangedEventArgs(RoutedEvent e, object oldItem, object newItem) : base(e) { OldItem = oldItem; NewItem = newItem; }
        public object OldItem { get; }
        public object NewItem { get; }
    }

    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);

    public class GridSelectionChangedEventArgs : RoutedEventArgs
    {
        public GridSelectionChangedEventArgs(RoutedEvent e) : base(e) { }
    }

    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);

    public class AsyncOperationCompletedEventArgs : RoutedEventArgs { }

    /// <summary>A grid of rows with typed columns and a view; shows them through a WPF DataGrid.</summary>
    public class GridControl : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(object), typeof(GridControl), new PropertyMetadata(null, (d, e) => ((GridControl)d).Rebind()));

        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register(
            "CurrentItem", typeof(object), typeof(GridControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((GridControl)d).OnCurrentItemChanged(e.OldValue, e.NewValue)));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(GridControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((GridControl)d).RaiseEvent(new SelectedItemChangedEventArgs(SelectedItemChangedEvent, e.OldValue, e.NewValue))));

        public static readonly DependencyProperty FilterStringProperty = DependencyProperty.Register(
            "FilterString", typeof(string), typeof(GridControl), new PropertyMetadata(null, (d, e) => ((GridControl)d).ApplyFilter()));

        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            "View", typeof(DataViewBase), typeof(GridControl), new PropertyMetadata(null, (d, e) => ((GridControl)d).OnViewChanged((DataViewBase)e.NewValue)));

        public static readonly RoutedEvent CurrentItemChangedEvent = EventManager.RegisterRoutedEvent("CurrentItemChanged", RoutingStrategy.Direct, typeof(CurrentItemChangedEventHandler), typeof(GridControl));
        public static readonly RoutedEvent SelectedItemChangedEvent = EventManager.RegisterRoutedEvent("SelectedItemChanged", RoutingStrategy.Direct, typeof(SelectedItemChangedEventHandler), typeof(GridControl));
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Direct, typeof(GridSelectionChangedEventHandler), typeof(GridControl));
        public static readonly RoutedEvent AsyncOperationCompletedEvent = EventManager.RegisterRoutedEvent("AsyncOperationCompleted", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(GridControl));

        /// <summary>
        /// The DataGrid is built read-only, so no cell can be edited here whatever a column's
        /// AllowEditing or ReadOnly says; DevExpress grids allow editing by default.
        /// </summary>
        internal readonly DataGrid DataGrid = new DataGrid { IsReadOnly = true, AutoGenerateColumns = false, CanUserAddRows = false };
        readonly ObservableCollection<object> _selectedItems = new ObservableCollection<object>();
        ICollectionView _rows;
        bool _syncing;

        public GridControl()
        {
            Columns.CollectionChanged += (s, e) => BuildColumns();
            DataGrid.SelectionChanged += (s, e) =>
            {
                if (_syncing) return;
                _selectedItems.Clear();
                foreach (var item in DataGrid.SelectedItems) _selectedItems.Add(item);
                SelectedItem = DataGrid.SelectedItem;
                CurrentItem = DataGrid.SelectedItem;
                RaiseEvent(new GridSelectionChangedEventArgs(SelectionChangedEvent));
            };
            DataGrid.MouseDoubleClick += (s, e) => View?.OnRowDoubleClick(e);
            DataGrid.ContextMenuOpening += (s, e) => View?.OnShowGridMenu(e);
            Content = DataGrid;
        }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IList SelectedItems => _selectedItems;
        public string FilterString { get => (string)GetValue(FilterStringProperty); set => SetValue(FilterStringProperty, value); }
        public CriteriaOperator FilterCriteria { get => CriteriaOperator.Parse(FilterString); set => FilterString = value?.ToString(); }
        public DataViewBase View { get => (DataViewBase)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
        public GridColumnCollection Columns { get; } = new GridColumnCollection();
        /// <summary>
        /// This stub never reads the property, so no columns are generated from the source and only
        /// those in Columns are shown; DevExpress with AddNew creates columns for the source's
        /// fields.
        /// </summary>
        public AutoGenerateColumnsMode AutoGenerateColumns { get; set; } = AutoGenerateColumnsMode.AddNew;
        /// <summary>
        /// Cell and MultipleRow both become Extended and read back as Row in this stub; DevExpress
        /// keeps the mode that was set and selects single cells in Cell mode.
        /// </summary>
        public MultiSelectMode SelectionMode
        {
            get => DataGrid.SelectionMode == DataGridSelectionMode.Extended ? MultiSelectMode.Row : MultiSelectMode.None;
            set => DataGrid.SelectionMode = value == MultiSelectMode.None ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended;
        }
        public int VisibleRowCount => _rows?.Cast<object>().Count() ?? 0;

        public event GridColumnDataEventHandler CustomUnboundColumnData;
        public event CurrentItemChangedEventHandler CurrentItemChanged { add { AddHandler(CurrentItemChangedEvent, value); } remove { RemoveHandler(CurrentItemChangedEvent, value); } }
        public event SelectedItemChangedEventHandler SelectedItemChanged { add { AddHandler(SelectedItemChangedEvent, value); } remove { RemoveHandler(SelectedItemChangedEvent, value); } }
        public event GridSelectionChangedEventHandler SelectionChanged { add { AddHandler(SelectionChangedEvent, value); } remove { RemoveHandler(SelectionChangedEvent, value); } }
        public event RoutedEventHandler AsyncOperationCompleted { add { AddHandler(AsyncOperationCompletedEvent, value); } remove { RemoveHandler(AsyncOperationCompletedEvent, value); } }

        internal List<object> Rows => _rows?.Cast<object>().ToList() ?? new List<object>();

        public object GetRow(int rowHandle) => IsValidRowHandle(rowHandle) ? Rows[rowHandle] : null;

        public System.Threading.Tasks.Task<object> GetRowAsync(int rowHandle) => System.Threading.Tasks.Task.FromResult(GetRow(rowHandle));

        public object GetFocusedRow() => CurrentItem;

        public object GetFocusedRowCellValue(string fieldName) => GetField(CurrentItem, fieldName);

        public object GetFocusedRowCellValue(GridColumn column) => GetFocusedRowCellValue(column?.FieldName);

        /// <summary>The column of the current cell.</summary>
        public GridColumn CurrentColumn => DataGrid.CurrentColumn == null ? null : Columns.FirstOrDefault(c => Equals(c.Header ?? c.FieldName, DataGrid.CurrentColumn.Header));

        public void UnselectItem(int rowHandle)
        {
            var row = GetRow(rowHandle);
            if (row != null) DataGrid.SelectedItems.Remove(row);
        }

        /// <summary>
        /// The list index comes back unchanged in this stub, while handles here are positions in
        /// the filtered rows, so the two differ once a filter hides rows; DevExpress maps the index
        /// to the row's handle after sorting and filtering.
        /// </summary>
        public int GetRowHandleByListIndex(int listIndex) => listIndex;

        public bool IsValidRowHandle(int rowHandle) => rowHandle >= 0 && rowHandle < Rows.Count;

        /// <summary>The handle of the first shown row whose property fieldName equals value, or -1.</summary>
        public int FindRowByValue(string fieldName, object value) =>
            Rows.FindIndex(r => Equals(Normalize(GetField(r, fieldName)), Normalize(value)));

        public object GetCellValue(int rowHandle, string fieldName) => GetField(GetRow(rowHandle), fieldName);

        public int[] GetSelectedRowHandles() => _selectedItems.Select(i => Rows.IndexOf(i)).Where(i => i >= 0).ToArray();

        public void SelectItem(int rowHandle)
        {
            var row = GetRow(rowHandle);
            if (row != null && !DataGrid.SelectedItems.Contains(row)) DataGrid.SelectedItems.Add(row);
        }

        public void UnselectAll() => DataGrid.UnselectAll();

        /// <summary>
        /// The handle is ignored and the whole view is refreshed; DevExpress refreshes only the
        /// given row.
        /// </summary>
        public void RefreshRow(int rowHandle) => _rows?.Refresh();

        /// <summary>Shows the source again; a sequence that is not a list (a server-mode source) is read anew.</summary>
        public void RefreshData()
        {
            if (ItemsSource is IList || ItemsSource is IListSource) _rows?.Refresh();
            else Rebind();
        }

        /// <summary>
        /// Both methods are empty in this stub, so each selection change made between them raises
        /// SelectionChanged at once; DevExpress holds selection updates until EndSelection.
        /// </summary>
        public void BeginSelection() { }

        public void EndSelection() { }

        internal static object GetField(object row, string fieldName)
        {
            if (row is DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread p) row = p.OriginalRow;
            foreach (var part in (fieldName ?? "").Split('.'))
            {
                if (row == null) return null;
                row = TypeDescriptor.GetProperties(row)[part]?.GetValue(row);
            }
            return row;
        }

        static object Normalize(object value) => value is IConvertible && !(value is string) && !(value is bool) && !(value is DateTime) && !(value is Enum)
            ? (object)Convert.ToDecimal(value, CultureInfo.InvariantCulture) : value is Enum ? Convert.ToDecimal(value) : value;

        internal object GetUnboundValue(GridColumn column, object row)
        {
            // ListSourceRowIndex here is the row's position in the shown rows, not in the data
            // source as in DevExpress. This stub only ever raises the event to get a value;
            // DevExpress also raises it with IsSetData when an unbound cell is edited.
            var e = new GridColumnDataEventArgs(column, row, Rows.IndexOf(row), true, null);
            CustomUnboundColumnData?.Invoke(this, e);
            return e.Value;
        }

        void OnCurrentItemChanged(object oldItem, object newItem)
        {
            if (!_syncing && !Equals(DataGrid.SelectedItem, newItem))
            {
                _syncing = true;
                DataGrid.SelectedItem = newItem;
                _syncing = false;
            }
            RaiseEvent(new CurrentItemChangedEventArgs(CurrentItemChangedEvent, oldItem, newItem));
        }

        void OnViewChanged(DataViewBase view)
        {
            if (view != null) view.Grid = this;
        }

        void Rebind()
        {
            var source = ItemsSource as IEnumerable;
            if (source is IListSource ls) source = ls.GetList();
            // A list is shown live; any other sequence (e.g. a server-mode source) is read once.
            _rows = source == null ? null : source is IList ? CollectionViewSource.GetDefaultView(source) : new ListCollectionView(source.Cast<object>().ToList());
            ApplyFilter();
            DataGrid.ItemsSource = _rows;
            RaiseEvent(new RoutedEventArgs(AsyncOperationCompletedEvent, this));
        }

        void ApplyFilter()
        {
            if (_rows == null) return;
            var filter = CriteriaOperator.Parse(FilterString?.Trim());
            _rows.Filter = filter == null ? (Predicate<object>)null : row => Matches(filter, row);
        }

        /// <summary>
        /// Only = and &lt;&gt; are evaluated here, comparing numbers as decimals or else as text;
        /// any other operator, function or criteria type lets every row through in this stub, where
        /// DevExpress evaluates the whole criteria.
        /// </summary>
        static bool Matches(CriteriaOperator filter, object row)
        {
            switch (filter)
            {
                case GroupOperator g:
                    return g.OperatorType == GroupOperatorType.And ? g.Operands.All(o => Matches(o, row)) : g.Operands.Any(o => Matches(o, row));
                case BinaryOperator b when b.LeftOperand is OperandProperty p && b.RightOperand is OperandValue v:
                    var equal = Equals(Normalize(GetField(row, p.PropertyName)), Normalize(v.Value)) || string.Equals(Convert.ToString(GetField(row, p.PropertyName)), Convert.ToString(v.Value));
                    return b.OperatorType == BinaryOperatorType.NotEqual ? !equal : equal;
                default: return true;
            }
        }

        void BuildColumns()
        {
            DataGrid.Columns.Clear();
            foreach (var c in Columns.Where(c => c.Visible))
            {
                var binding = c.UnboundType == UnboundColumnType.Bound
                    ? new Binding(c.FieldName)
                    : new Binding { Converter = new UnboundConverter(this, c) };
                DataGridColumn column;
                if (c.CellTemplate != null)
                {
                    // A cell template sees the cell as EditGridCellData (Value, RowData.Row, Column, View).
                    var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
                    presenter.SetBinding(ContentPresenter.ContentProperty, new Binding { Converter = new CellDataConverter(this, c) });
                    presenter.SetValue(ContentPresenter.ContentTemplateProperty, c.CellTemplate);
                    column = new DataGridTemplateColumn { CellTemplate = new DataTemplate { VisualTree = presenter } };
                }
                else if (c.EditSettings is ImageEditSettings)
                {
                    var image = new FrameworkElementFactory(typeof(Image));
                    image.SetBinding(Image.SourceProperty, binding);
                    image.SetValue(FrameworkElement.MaxWidthProperty, ((ImageEditSettings)c.EditSettings).MaxWidth);
                    column = new DataGridTemplateColumn { CellTemplate = new DataTemplate { VisualTree = image } };
                }
                else if (c.EditSettings is CheckEditSettings)
                    column = new DataGridCheckBoxColumn { Binding = binding };
                else if (c.EditSettings is LookUpEditSettingsBase lookup)
                    column = new DataGridComboBoxColumn
                    {
                        ItemsSource = lookup.ItemsSource as IEnumerable,
                        DisplayMemberPath = lookup.DisplayMember,
                        SelectedValuePath = lookup.ValueMember,
                        SelectedValueBinding = binding,
                    };
                else
                    column = new DataGridTextColumn { Binding = binding };
                column.Header = c.Header ?? c.FieldName;
                column.Width = double.IsNaN(c.Width) ? DataGridLength.Auto : new DataGridLength(c.Width);
                column.IsReadOnly = c.ReadOnly || !c.AllowEditing || c.UnboundType != UnboundColumnType.Bound && c.CellTemplate == null;
                column.CanUserResize = c.AllowResizing;
                DataGrid.Columns.Add(column);
            }
        }

        sealed class UnboundConverter : IValueConverter
        {
            readonly GridControl _grid; readonly GridColumn _column;
            public UnboundConverter(GridControl grid, GridColumn column) { _grid = grid; _column = column; }
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => _grid.GetUnboundValue(_column, value);
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
        }

        sealed class CellDataConverter : IValueConverter
        {
            readonly GridControl _grid; readonly GridColumn _column;
            public CellDataConverter(GridControl grid, GridColumn column) { _grid = grid; _column = column; }

            public object Convert(object row, Type targetType, object parameter, CultureInfo culture) => new EditGridCellData
            {
                Value = _column.UnboundType == UnboundColumnType.Bound ? GetField(row, _column.FieldName) : _grid.GetUnboundValue(_column, row),
                RowData = new RowData { Row = row, RowHandle = _grid.Rows.IndexOf(row) },
                Column = _column,
                View = _grid.View,
            };

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
        }

        /// <summary>Writes the shown rows and columns to a worksheet (header row first, values with their types).</summary>
        internal void WriteXlsx(string path, string sheetName)
        {
            var columns = Columns.Where(c => c.Visible).ToList();
            using (var book = new ClosedXML.Excel.XLWorkbook())
            {
                var sheet = book.AddWorksheet(string.IsNullOrEmpty(sheetName) ? "Sheet" : sheetName);
                for (int c = 0; c < columns.Count; c++)
                {
                    sheet.Cell(1, c + 1).Value = Convert.ToString(columns[c].Header ?? columns[c].FieldName);
                    sheet.Cell(1, c + 1).Style.Font.Bold = true;
                }
                var rows = Rows;
                for (int r = 0; r < rows.Count; r++)
                    for (int c = 0; c < columns.Count; c++)
                    {
                        var value = columns[c].UnboundType == UnboundColumnType.Bound ? GetField(rows[r], columns[c].FieldName) : GetUnboundValue(columns[c], rows[r]);
                        if (value is DateTimeOffset o) value = o.LocalDateTime;
                        if (value is System.Windows.Media.ImageSource) value = null;
                        sheet.Cell(r + 2, c + 1).Value = value is Enum ? value.ToString() : value;
                    }
                sheet.Columns().AdjustToContents();
                book.SaveAs(path);
            }
        }

        /// <summary>Writes the shown rows and columns as CSV (header row first).</summary>
        internal void WriteCsv(Stream stream, string separator)
        {
            var columns = Columns.Where(c => c.Visible).ToList();
            using (var w = new StreamWriter(stream, new UTF8Encoding(true), 4096, true))
            {
                w.WriteLine(string.Join(separator, columns.Select(c => Csv(Convert.ToString(c.Header ?? c.FieldName), separator))));
                foreach (var row in Rows)
                {
                    w.WriteLine(string.Join(separator, columns.Select(c =>
                        Csv(Convert.ToString(c.UnboundType == UnboundColumnType.Bound ? GetField(row, c.FieldName) : GetUnboundValue(c, row), CultureInfo.CurrentCulture), separator))));
                }
            }
        }

        static string Csv(string s, string separator) =>
            s.Contains(separator) || s.Contains("\"") || s.Contains("\n") ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
    }
}
