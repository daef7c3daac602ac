// Stand-in for DevExpress.Xpf.PropertyGrid (DevExpress.Xpf.PropertyGrid): shows the properties of SelectedObject
// (through TypeDescriptor, so custom type descriptors count) one row each, a label and an editor bound to the
// property; with ShowProperties = WithPropertyDefinitions only the defined paths are shown.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/propertygrid", "DevExpress.Xpf.PropertyGrid")]

namespace DevExpress.Xpf.PropertyGrid
{
    public enum ShowPropertiesMode { All, WithPropertyDefinitions }

    [ContentProperty("PropertyDefinitions")]
    public class PropertyDefinition : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(PropertyDefinition), new PropertyMetadata(Visibility.Visible));

        public string Path { get; set; }
        public Type Type { get; set; }
        public bool IsReadOnly { get; set; }
        public Visibility Visibility { get => (Visibility)GetValue(VisibilityProperty); set => SetValue(VisibilityProperty, value); }
        public DataTemplate CellTemplate { get; set; }
        public ObservableCollection<PropertyDefinition> PropertyDefinitions { get; } = new ObservableCollection<PropertyDefinition>();
    }

    public class CellValueChangedEventArgs : RoutedEventArgs
    {
        public CellValueChangedEventArgs(RoutedEvent e, string fullPath, object newValue) : base(e) { FullPath = fullPath; NewValue = newValue; }
        public string FullPath { get; }
        public object NewValue { get; }
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    [ContentProperty("PropertyDefinitions")]
    public class PropertyGridControl : ContentControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
            "SelectedObject", typeof(object), typeof(PropertyGridControl), new PropertyMetadata(null, (d, e) => ((PropertyGridControl)d).InvalidateData()));

        public static readonly RoutedEvent CellValueChangedEvent = EventManager.RegisterRoutedEvent(
            "CellValueChanged", RoutingStrategy.Bubble, typeof(CellValueChangedEventHandler), typeof(PropertyGridControl));

        public PropertyGridControl() { PropertyDefinitions.CollectionChanged += (s, e) => InvalidateData(); }

        public object SelectedObject { get => GetValue(SelectedObjectProperty); set => SetValue(SelectedObjectProperty, value); }
        public ObservableCollection<PropertyDefinition> PropertyDefinitions { get; } = new ObservableCollection<PropertyDefinition>();
        /// <summary>
        /// ShowCategories and ShowMenuButtonInRows are stored but never read. Rows are not grouped
        /// by category and have no menu button, unlike in DevExpress.
        /// </summary>
        public bool ShowCategories { get; set; } = true;
        public bool ShowMenuButtonInRows { get; set; } = true;
        public ShowPropertiesMode ShowProperties { get; set; } = ShowPropertiesMode.All;
        public bool ReadOnly { get; set; }

        /// <summary>The path of the property whose row has the keyboard focus.</summary>
        public string SelectedPropertyPath { get; private set; }

        public event CellValueChangedEventHandler CellValueChanged
        {
            add { AddHandler(CellValueChangedEvent, value); }
            remove { RemoveHandler(CellValueChangedEvent, value); }
        }

        /// <summary>Rebuilds the rows from SelectedObject.</summary>
        public void InvalidateData()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            Content = grid;
            var obj = SelectedObject;
            if (obj == null) return;
            var props = TypeDescriptor.GetProperties(obj).Cast<PropertyDescriptor>().ToList();
            // Only the object's top-level properties get rows. Nested PropertyDefinitions and
            // sub-properties of complex values are not expanded as DevExpress expands them.
            foreach (var p in props)
            {
                var def = PropertyDefinitions.FirstOrDefault(d => d.Path == p.Name)
                          ?? PropertyDefinitions.FirstOrDefault(d => d.Path == null && d.Type != null && d.Type.IsAssignableFrom(p.PropertyType));
                if (ShowProperties == ShowPropertiesMode.WithPropertyDefinitions && def == null) continue;
                if (def != null && def.Visibility != Visibility.Visible) continue;
                int row = grid.RowDefinitions.Count;
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var label = new TextBlock { Text = p.DisplayName, Margin = new Thickness(2, 2, 8, 2) };
                FrameworkElement editor;
                if (def?.CellTemplate != null)
                    editor = new ContentControl { Content = new PropertyRowData(this, obj, p), ContentTemplate = def.CellTemplate };
                else
                {
                    // Every property without a cell template is edited as text. DevExpress picks
                    // an editor by the property type, such as a check box for a bool.
                    var box = new TextBox { IsReadOnly = ReadOnly || p.IsReadOnly || (def?.IsReadOnly ?? false), Margin = new Thickness(2) };
                    box.SetBinding(TextBox.TextProperty, new Binding(p.Name) { Source = obj, Mode = box.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay });
                    var name = p.Name;
                    // This is raised on every loss of focus with the raw text, even when nothing
                    // changed. DevExpress raises it when the value actually changes.
                    box.LostFocus += (s, e) => RaiseEvent(new CellValueChangedEventArgs(CellValueChangedEvent, name, box.Text));
                    editor = box;
                }
                var path = p.Name;
                editor.GotKeyboardFocus += (s, e) => SelectedPropertyPath = path;
                Grid.SetRow(label, row);
                Grid.SetRow(editor, row);
                Grid.SetColumn(editor, 1);
                grid.Children.Add(label);
                grid.Children.Add(editor);
            }
        }
    }
}

namespace DevExpress.Xpf.PropertyGrid
{
    /// <summary>The data context of a property's cell template: its Value (read and written through the property).</summary>
    public class PropertyRowData : INotifyPropertyChanged
    {
        readonly PropertyGridControl _grid;
        readonly object _owner;
        readonly PropertyDescriptor _property;

        internal PropertyRowData(PropertyGridControl grid, object owner, PropertyDescriptor property)
        {
            _grid = grid; _owner = owner; _property = property;
        }

        public string Path => _property.Name;
        public string Header => _property.DisplayName;

        public object Value
        {
            get => _property.GetValue(_owner);
            set
            {
                if (Equals(Value, value) || _property.IsReadOnly) return;
                _property.SetValue(_owner, value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
                _grid.RaiseEvent(new CellValueChangedEventArgs(PropertyGridControl.CellValueChangedEvent, _property.Name, value));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

namespace DevExpress.Xpf.PropertyGrid.Internal
{
    /// <summary>Holds the namespace the client imports; the client uses none of its types.</summary>
    internal static class NamespaceHolder { }
}
