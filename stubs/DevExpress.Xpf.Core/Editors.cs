// Stand-in for DevExpress.Xpf.Editors (DevExpress.Xpf.Core): data editors with an EditValue, each showing the
// nearest plain WPF control (TextBox, ComboBox, DatePicker, PasswordBox, CheckBox, ListBox, TextBlock) bound to it.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Editors
{
    public class EditValueChangedEventArgs : RoutedEventArgs
    {
        public EditValueChangedEventArgs(RoutedEvent e, object oldValue, object newValue) : base(e)
        {
            OldValue = oldValue; NewValue = newValue;
        }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);

    public abstract class BaseEdit : ContentControl
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue", typeof(object), typeof(BaseEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((BaseEdit)d).OnEditValueChanged(e.OldValue, e.NewValue)));

        public static readonly RoutedEvent EditValueChangedEvent = EventManager.RegisterRoutedEvent(
            "EditValueChanged", RoutingStrategy.Bubble, typeof(EditValueChangedEventHandler), typeof(BaseEdit));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly", typeof(bool), typeof(BaseEdit), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowBorderProperty = DependencyProperty.Register(
            "ShowBorder", typeof(bool), typeof(BaseEdit), new PropertyMetadata(true));

        public object EditValue
        {
            get => GetValue(EditValueProperty);
            set => SetValue(EditValueProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public bool ShowBorder
        {
            get => (bool)GetValue(ShowBorderProperty);
            set => SetValue(ShowBorderProperty, value);
        }

        public bool AllowNullInput { get; set; }

        /// <summary>
        /// Stored only: neither DisplayText nor the shown control uses it, whereas DevExpress
        /// formats the displayed value with it. NullText, ShowBorder and AllowNullInput are
        /// likewise never applied here.
        /// </summary>
        public string DisplayFormatString { get; set; }

        public virtual string DisplayText => Convert.ToString(EditValue);

        /// <summary>The text of the editor (its value as text); setting it sets the value.</summary>
        public virtual string Text { get => Convert.ToString(EditValue); set => EditValue = value; }

        /// <summary>The text shown while the value is empty.</summary>
        public string NullText { get; set; } = "";

        /// <summary>Empties the value.</summary>
        public void Clear() => EditValue = null;

        /// <summary>The editor that element belongs to: element itself or its nearest editor ancestor.</summary>
        public static BaseEdit GetOwnerEdit(DependencyObject element)
        {
            for (var d = element; d != null; d = d is System.Windows.Media.Visual ? System.Windows.Media.VisualTreeHelper.GetParent(d) ?? LogicalTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
                if (d is BaseEdit edit) return edit;
            return null;
        }

        public event EditValueChangedEventHandler EditValueChanged
        {
            add { AddHandler(EditValueChangedEvent, value); }
            remove { RemoveHandler(EditValueChangedEvent, value); }
        }

        protected virtual void OnEditValueChanged(object oldValue, object newValue) =>
            RaiseEvent(new EditValueChangedEventArgs(EditValueChangedEvent, oldValue, newValue));

        /// <summary>Binds a property of the shown WPF control to EditValue.</summary>
        protected T Show<T>(T control, DependencyProperty property, IValueConverter converter = null) where T : FrameworkElement
        {
            control.SetBinding(property, new Binding("EditValue") { Source = this, Mode = BindingMode.TwoWay, Converter = converter, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            Content = control;
            return control;
        }

        public virtual void ClearError() { }

        /// <summary>
        /// Always true here, and ClearError does nothing; DevExpress editors run their validation
        /// rules and show errors through these.
        /// </summary>
        public virtual bool DoValidate() => true;
    }

    public enum GlyphKind { None, User, Cancel, Down, Up, Left, Right, Plus, Minus, Redo, Undo, Refresh, Search, Edit, Apply, Regular, DropDown, Forward, Last, Next, NextPage, Prev, PrevPage, First, Backward }

    /// <summary>A button beside an editor's text; Click is raised when it is pressed.</summary>
    public class ButtonInfo : Button
    {
        public GlyphKind GlyphKind { get; set; }
    }

    [ContentProperty("Buttons")]
    public class TextEditBase : BaseEdit
    {
        /// <summary>
        /// Buttons added here are kept but never shown beside the text box, unlike DevExpress,
        /// which draws them at the editor's edge and raises their Click.
        /// </summary>
        public ObservableCollection<ButtonInfo> Buttons { get; } = new ObservableCollection<ButtonInfo>();
    }

    public class TextEdit : TextEditBase
    {
        protected readonly TextBox TextBox;

        public TextEdit()
        {
            TextBox = Show(new TextBox(), TextBox.TextProperty);
            TextBox.SetBinding(TextBoxBase.IsReadOnlyProperty, new Binding("IsReadOnly") { Source = this });
        }

        public bool AcceptsReturn { get => TextBox.AcceptsReturn; set => TextBox.AcceptsReturn = value; }
        public TextWrapping TextWrapping { get => TextBox.TextWrapping; set => TextBox.TextWrapping = value; }
        public override string Text { get => TextBox.Text; set => EditValue = value; }
        public int MaxLength { get => TextBox.MaxLength; set => TextBox.MaxLength = value; }
        public void SelectAll() => TextBox.SelectAll();
    }

    public class ButtonEdit : TextEdit
    {
        public bool AllowDefaultButton { get; set; } = true;
    }

    /// <summary>
    /// Shows a plain TextBox with no spin buttons, and IsFloatValue has no effect, unlike
    /// DevExpress's SpinEdit, which spins and restricts the value.
    /// </summary>
    public class SpinEdit : ButtonEdit
    {
        public bool IsFloatValue { get; set; } = true;
        public decimal Value { get => EditValue == null ? 0m : Convert.ToDecimal(EditValue); set => EditValue = value; }
    }

    /// <summary>
    /// Shows underlined text only. Clicking it does not navigate as DevExpress's HyperlinkEdit
    /// does.
    /// </summary>
    public class HyperlinkEdit : BaseEdit
    {
        public HyperlinkEdit() { Show(new TextBlock { TextDecorations = TextDecorations.Underline }, TextBlock.TextProperty); }
    }

    public class PasswordBoxEdit : TextEditBase
    {
        readonly PasswordBox _box = new PasswordBox();

        public PasswordBoxEdit()
        {
            _box.PasswordChanged += (s, e) => { if (!Equals(EditValue, _box.Password)) EditValue = _box.Password; };
            Content = _box;
        }

        public string Password { get => _box.Password; set => EditValue = value; }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            var text = Convert.ToString(newValue);
            if (_box.Password != text) _box.Password = text;
            base.OnEditValueChanged(oldValue, newValue);
        }
    }

    public class DateEdit : TextEditBase
    {
        public DateEdit() { Show(new DatePicker(), DatePicker.SelectedDateProperty); }

        public DateTime DateTime
        {
            get => EditValue is DateTime d ? d : EditValue is DateTimeOffset o ? o.DateTime : DateTime.MinValue;
            set => EditValue = value;
        }
    }

    public class CheckEdit : BaseEdit
    {
        public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent(
            "Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CheckEdit));

        public static readonly RoutedEvent UncheckedEvent = EventManager.RegisterRoutedEvent(
            "Unchecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CheckEdit));

        public CheckEdit() { Show(new CheckBox(), ToggleButton.IsCheckedProperty); }

        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked", typeof(bool?), typeof(CheckEdit),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((CheckEdit)d).EditValue = e.NewValue));

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        public event RoutedEventHandler Checked { add { AddHandler(CheckedEvent, value); } remove { RemoveHandler(CheckedEvent, value); } }

        public event RoutedEventHandler Unchecked { add { AddHandler(UncheckedEvent, value); } remove { RemoveHandler(UncheckedEvent, value); } }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            base.OnEditValueChanged(oldValue, newValue);
            if (!Equals(IsChecked, newValue as bool?)) IsChecked = newValue as bool?;
            if (newValue is bool b) RaiseEvent(new RoutedEventArgs(b ? CheckedEvent : UncheckedEvent, this));
        }
    }

    public abstract class LookUpEditBase : TextEditBase
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(object), typeof(LookUpEditBase), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(LookUpEditBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            "SelectedIndex", typeof(int), typeof(LookUpEditBase),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((LookUpEditBase)d).RaiseEvent(new RoutedEventArgs(SelectedIndexChangedEvent, d))));

        public static readonly RoutedEvent SelectedIndexChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedIndexChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LookUpEditBase));

        protected void ShowSelector(Selector selector)
        {
            selector.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ItemsSource") { Source = this });
            selector.SetBinding(ItemsControl.DisplayMemberPathProperty, new Binding("DisplayMember") { Source = this });
            selector.SetBinding(Selector.SelectedValuePathProperty, new Binding("ValueMember") { Source = this });
            selector.SetBinding(Selector.SelectedItemProperty, new Binding("SelectedItem") { Source = this, Mode = BindingMode.TwoWay });
            selector.SetBinding(Selector.SelectedIndexProperty, new Binding("SelectedIndex") { Source = this, Mode = BindingMode.TwoWay });
            Show(selector, Selector.SelectedValueProperty);
        }

        public static readonly DependencyProperty DisplayMemberProperty = DependencyProperty.Register("DisplayMember", typeof(string), typeof(LookUpEditBase));
        public static readonly DependencyProperty ValueMemberProperty = DependencyProperty.Register("ValueMember", typeof(string), typeof(LookUpEditBase));

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public string DisplayMember { get => (string)GetValue(DisplayMemberProperty); set => SetValue(DisplayMemberProperty, value); }
        public string ValueMember { get => (string)GetValue(ValueMemberProperty); set => SetValue(ValueMemberProperty, value); }
        /// <summary>
        /// Ignored here: the shown ComboBox keeps WPF's default of accepting no typed text,
        /// whatever this is set to. In DevExpress, true lets the user type into the editor.
        /// </summary>
        public bool IsTextEditable { get; set; } = true;

        public event RoutedEventHandler SelectedIndexChanged
        {
            add { AddHandler(SelectedIndexChangedEvent, value); }
            remove { RemoveHandler(SelectedIndexChangedEvent, value); }
        }
    }

    public class ComboBoxEdit : LookUpEditBase
    {
        readonly ComboBox _combo = new ComboBox();

        public ComboBoxEdit() { ShowSelector(_combo); }

        public bool IsPopupOpen { get => _combo.IsDropDownOpen; set => _combo.IsDropDownOpen = value; }

        public override string Text { get => _combo.SelectedItem == null ? Convert.ToString(EditValue) : _combo.Text; set => EditValue = value; }

        /// <summary>Items given in XAML (used when ItemsSource is not set).</summary>
        public ItemCollection Items => _combo.Items;
    }

    public class ListBoxEditItem : ListBoxItem { }

    [ContentProperty("Items")]
    public class ListBoxEdit : LookUpEditBase
    {
        readonly ListBox _list = new ListBox();

        public ListBoxEdit()
        {
            ShowSelector(_list);
            // The value of a ListBoxEditItem is its caption.
            BindingOperations.ClearBinding(_list, Selector.SelectedValuePathProperty);
            _list.SelectedValuePath = "Content";
        }

        public ItemCollection Items => _list.Items;

        public ItemsPanelTemplate ItemsPanel { get => _list.ItemsPanel; set => _list.ItemsPanel = value; }

        /// <summary>
        /// Ignored: the list always looks like a plain ListBox, whereas DevExpress draws
        /// RadioListBoxEditStyleSettings as a list of radio buttons.
        /// </summary>
        public BaseEditStyleSettings StyleSettings { get; set; }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            base.OnEditValueChanged(oldValue, newValue);
        }
    }

    public abstract class BaseEditStyleSettings : DependencyObject { }

    public class RadioListBoxEditStyleSettings : BaseEditStyleSettings { }
}

namespace DevExpress.Xpf.Editors.Settings
{
    /// <summary>The editor a grid column or bar item shows for its cells.</summary>
    public abstract class BaseEditSettings : DependencyObject
    {
        public string DisplayFormat { get; set; }
        public bool ShowBorder { get; set; } = true;
        public object Content { get; set; }
    }

    public class TextEditSettings : BaseEditSettings { }

    public class ImageEditSettings : BaseEditSettings
    {
        public double MaxWidth { get; set; } = double.PositiveInfinity;
    }

    public class CheckEditSettings : BaseEditSettings { }

    public class DateEditSettings : BaseEditSettings { }

    public class LookUpEditSettingsBase : BaseEditSettings
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(object), typeof(LookUpEditSettingsBase));

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public bool IsTextEditable { get; set; } = true;
    }

    public class ComboBoxEditSettings : LookUpEditSettingsBase { }

    [ContentProperty("Items")]
    public class ListBoxEditSettings : LookUpEditSettingsBase
    {
        public Collection<object> Items { get; } = new Collection<object>();
        public BaseEditStyleSettings StyleSettings { get; set; }
    }
}

namespace DevExpress.Xpf.Editors.Flyout
{
    /// <summary>Holds the namespace the client imports; the client uses none of its types.</summary>
    internal static class NamespaceHolder { }
}
