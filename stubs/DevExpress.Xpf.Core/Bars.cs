// Stand-in for DevExpress.Xpf.Bars (DevExpress.Xpf.Core): tool bars, menus and bar items built on ToolBar, Menu,
// Button, MenuItem and Separator.
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Bars
{
    public class ItemClickEventArgs : RoutedEventArgs
    {
        public ItemClickEventArgs(BarButtonItem item) { Item = item; }
        public BarButtonItem Item { get; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarButtonItem : Button
    {
        /// <summary>Shows or hides the item.</summary>
        public new bool IsVisible { get => Visibility == Visibility.Visible; set => Visibility = value ? Visibility.Visible : Visibility.Collapsed; }

        /// <summary>
        /// The glyph is only stored and never drawn, because the button's content is left as the
        /// caller sets it. The vendor bar item shows its glyph.
        /// </summary>
        public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(
            "Glyph", typeof(ImageSource), typeof(BarButtonItem));

        public ImageSource Glyph
        {
            get => (ImageSource)GetValue(GlyphProperty);
            set => SetValue(GlyphProperty, value);
        }

        public event ItemClickEventHandler ItemClick;

        protected override void OnClick()
        {
            base.OnClick();
            ItemClick?.Invoke(this, new ItemClickEventArgs(this));
        }

        /// <summary>Runs the item as if it were clicked.</summary>
        public void PerformClick() => OnClick();
    }

    public class BarItemSeparator : Separator { }

    public class BarSubItem : MenuItem
    {
        public object Content { get => Header; set => Header = value; }
    }

    public class BarEditItem : ContentControl
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue", typeof(object), typeof(BarEditItem),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((BarEditItem)d).RaiseEvent(new EditValueChangedEventArgs(EditValueChangedEvent, e.OldValue, e.NewValue))));

        public static readonly RoutedEvent EditValueChangedEvent = EventManager.RegisterRoutedEvent(
            "EditValueChanged", RoutingStrategy.Direct, typeof(EditValueChangedEventHandler), typeof(BarEditItem));

        /// <summary>Shows or hides the item.</summary>
        public new bool IsVisible { get => Visibility == Visibility.Visible; set => Visibility = value ? Visibility.Visible : Visibility.Collapsed; }

        public object EditValue
        {
            get => GetValue(EditValueProperty);
            set => SetValue(EditValueProperty, value);
        }

        public static readonly DependencyProperty EditorProperty = DependencyProperty.Register("Editor", typeof(FrameworkElement), typeof(BarEditItem));

        BaseEditSettings _editSettings;

        public BarEditItem()
        {
            // The caption (Content), then the editor that EditSettings describes, bound to EditValue.
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var caption = new FrameworkElementFactory(typeof(ContentPresenter));
            caption.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 0, 4, 0));
            caption.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(caption);
            var editor = new FrameworkElementFactory(typeof(ContentPresenter));
            editor.SetBinding(ContentPresenter.ContentProperty, new Binding("Editor") { RelativeSource = RelativeSource.TemplatedParent });
            panel.AppendChild(editor);
            Template = new ControlTemplate(typeof(BarEditItem)) { VisualTree = panel };
        }

        public BaseEditSettings EditSettings
        {
            get => _editSettings;
            set
            {
                _editSettings = value;
                SetValue(EditorProperty, CreateEditor(value));
            }
        }

        FrameworkElement CreateEditor(BaseEditSettings settings)
        {
            var value = new Binding("EditValue") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            FrameworkElement editor;
            switch (settings)
            {
                case CheckEditSettings check:
                    var box = new CheckBox { Content = check.Content, VerticalAlignment = VerticalAlignment.Center };
                    box.SetBinding(ToggleButton.IsCheckedProperty, value);
                    editor = box;
                    break;
                case ListBoxEditSettings list:
                    // Radio style: the items side by side, the selected item's text is the value.
                    var radios = new ListBox { ItemsSource = list.Items.Select(i => i is ContentControl c ? c.Content : i).ToList(), BorderThickness = new Thickness(list.ShowBorder ? 1 : 0) };
                    var row = new FrameworkElementFactory(typeof(StackPanel));
                    row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
                    radios.ItemsPanel = new ItemsPanelTemplate(row);
                    radios.SetBinding(Selector.SelectedItemProperty, value);
                    editor = radios;
                    break;
                case LookUpEditSettingsBase lookup:
                    var combo = new ComboBox { DisplayMemberPath = lookup.DisplayMember, SelectedValuePath = lookup.ValueMember, IsEditable = lookup.IsTextEditable };
                    // The settings are not in the visual tree, so their ItemsSource binding is applied to the combo box.
                    var source = BindingOperations.GetBindingBase(lookup, LookUpEditSettingsBase.ItemsSourceProperty);
                    if (source != null) combo.SetBinding(ItemsControl.ItemsSourceProperty, source);
                    else combo.ItemsSource = lookup.ItemsSource as System.Collections.IEnumerable;
                    combo.SetBinding(Selector.SelectedValueProperty, value);
                    editor = combo;
                    break;
                case null:
                    return null;
                // Any other settings type, such as spin or date settings, gets a plain text box
                // bound to EditValue here. The vendor item shows the editor that type describes.
                default:
                    var text = new TextBox();
                    text.SetBinding(TextBox.TextProperty, value);
                    editor = text;
                    break;
            }
            if (EditWidth > 0) editor.Width = EditWidth;
            return editor;
        }

        public double EditWidth { get; set; }

        public event EditValueChangedEventHandler EditValueChanged
        {
            add { AddHandler(EditValueChangedEvent, value); }
            remove { RemoveHandler(EditValueChangedEvent, value); }
        }
    }

    public class ToolBarControl : ToolBar
    {
        /// <summary>
        /// These flags are only stored. No customization menu or quick customization button is ever
        /// shown, though the vendor tool bar offers them when the flags are true.
        /// </summary>
        public bool AllowCustomizationMenu { get; set; } = true;
        public bool AllowQuickCustomization { get; set; } = true;
    }

    public class MainMenuControl : Menu { }
}
