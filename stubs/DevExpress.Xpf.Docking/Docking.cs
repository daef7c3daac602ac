// Stand-in for DevExpress.Xpf.Docking (DevExpress.Xpf.Docking): a dock layout manager holding groups of panels and
// captioned items, laid out side by side (Horizontal) or stacked (Vertical); closing a panel raises DockItemClosed.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DevExpress.Xpf.Docking.Base;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/docking", "DevExpress.Xpf.Docking")]

namespace DevExpress.Xpf.Docking
{
    public abstract class BaseLayoutItem : HeaderedContentControl
    {
        public object Caption { get => Header; set => Header = value; }
        public bool AllowClose { get; set; } = true;
        public GridLength ItemWidth { get; set; } = new GridLength(1, GridUnitType.Star);
        public GridLength ItemHeight { get; set; } = GridLength.Auto;
    }

    public class LayoutPanel : BaseLayoutItem { }

    public class LayoutControlItem : BaseLayoutItem { }

    /// <summary>Lays its items out in a Grid, one row or column each, sized by ItemHeight/ItemWidth.</summary>
    [ContentProperty("Items")]
    public class LayoutGroup : BaseLayoutItem
    {
        readonly Grid _grid = new Grid();

        public LayoutGroup()
        {
            Content = _grid;
            // The grid is laid out again only when Items changes, so setting Orientation after
            // items are added leaves the old arrangement in this stub; DevExpress lays the group
            // out again when Orientation changes.
            Items.CollectionChanged += (s, e) => Arrange();
        }

        public Orientation Orientation { get; set; } = Orientation.Horizontal;

        public System.Collections.ObjectModel.ObservableCollection<BaseLayoutItem> Items { get; } = new System.Collections.ObjectModel.ObservableCollection<BaseLayoutItem>();

        void Arrange()
        {
            _grid.Children.Clear();
            _grid.RowDefinitions.Clear();
            _grid.ColumnDefinitions.Clear();
            for (int i = 0; i < Items.Count; i++)
            {
                var item = Items[i];
                if (Orientation == Orientation.Horizontal)
                {
                    _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = item.ItemWidth });
                    Grid.SetColumn(item, i);
                }
                else
                {
                    _grid.RowDefinitions.Add(new RowDefinition { Height = item.ItemHeight });
                    Grid.SetRow(item, i);
                }
                _grid.Children.Add(item);
            }
        }

        internal bool Remove(BaseLayoutItem item)
        {
            if (Items.Remove(item)) return true;
            foreach (var g in Items) if (g is LayoutGroup lg && lg.Remove(item)) return true;
            return false;
        }
    }

    [ContentProperty("LayoutRoot")]
    public class DockLayoutManager : ContentControl
    {
        public LayoutGroup LayoutRoot { get => Content as LayoutGroup; set => Content = value; }

        public event DockItemClosedEventHandler DockItemClosed;

        /// <summary>Closes a panel that allows it and raises DockItemClosed.</summary>
        public void DockController_Close(BaseLayoutItem item)
        {
            // This stub removes the item from the layout outright and raises only DockItemClosed.
            // DevExpress raises DockItemClosing first, which can cancel the close, and keeps
            // closed panels in ClosedPanels.
            if (item == null || !item.AllowClose || LayoutRoot == null || !LayoutRoot.Remove(item)) return;
            DockItemClosed?.Invoke(this, new DockItemClosedEventArgs(item));
        }
    }
}

namespace DevExpress.Xpf.Docking.Base
{
    public class DockItemClosedEventArgs : EventArgs
    {
        public DockItemClosedEventArgs(BaseLayoutItem item) { Item = item; }
        public BaseLayoutItem Item { get; }
    }

    public delegate void DockItemClosedEventHandler(object sender, DockItemClosedEventArgs e);
}
