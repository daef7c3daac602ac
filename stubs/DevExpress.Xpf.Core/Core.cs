// Stand-in for DevExpress.Xpf.Core (DevExpress WPF): DXWindow, DXTabControl, SimpleButton, the wait indicators,
// the theme helper and the DX image markup extension (the image art is not here, so images are blank placeholders).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DevExpress.Xpf.Core
{
    /// <summary>A window that draws its own title bar (title and a close button named PART_CloseButton, which callers
    /// may find with LayoutHelper.FindElementByName and hide) instead of the system's.</summary>
    public class DXWindow : Window
    {
        /// <summary>
        /// The title bar here holds only the title and the close button. ShowIcon is stored but no
        /// icon is drawn, and no minimize, maximize or restore buttons are built, though
        /// ButtonParts names them. DevExpress's DXWindow draws these in its own title bar.
        /// </summary>
        public DXWindow()
        {
            WindowStyle = WindowStyle.None;
            var root = new FrameworkElementFactory(typeof(DockPanel));
            root.SetValue(Panel.BackgroundProperty, SystemColors.WindowBrush);

            var bar = new FrameworkElementFactory(typeof(DockPanel));
            bar.SetValue(DockPanel.DockProperty, Dock.Top);
            bar.SetValue(Panel.BackgroundProperty, SystemColors.ActiveCaptionBrush);
            bar.AddHandler(MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler((s, e) =>
            {
                if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed) Window.GetWindow((DependencyObject)s)?.DragMove();
            }));
            var close = new FrameworkElementFactory(typeof(Button), ButtonParts.PART_CloseButton.ToString());
            close.SetValue(DockPanel.DockProperty, Dock.Right);
            close.SetValue(ContentControl.ContentProperty, "\u2715");
            close.SetValue(FrameworkElement.WidthProperty, 28.0);
            close.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) => Window.GetWindow((DependencyObject)s)?.Close()));
            bar.AppendChild(close);
            var title = new FrameworkElementFactory(typeof(TextBlock));
            title.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 3, 6, 3));
            title.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Title") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            bar.AppendChild(title);
            root.AppendChild(bar);

            var content = new FrameworkElementFactory(typeof(System.Windows.Documents.AdornerDecorator));
            content.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            root.AppendChild(content);

            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, SystemColors.ActiveBorderBrush);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.AppendChild(root);
            Template = new ControlTemplate(typeof(DXWindow)) { VisualTree = border };
        }

        /// <summary>Whether the title bar shows the window icon.</summary>
        public bool ShowIcon { get; set; } = true;

        public enum ButtonParts { PART_CloseButton, PART_Minimize, PART_Restore, PART_Maximize }
    }

    public class SimpleButton : Button { }

    public abstract class TabControlViewBase : DependencyObject { }

    /// <summary>
    /// Setting this, or any other view, on DXTabControl.View changes nothing here: the headers
    /// always sit in a plain horizontal row. In DevExpress the view decides how the headers are
    /// laid out.
    /// </summary>
    public class TabControlStretchView : TabControlViewBase { }

    /// <summary>
    /// AllowHide is only stored: no hide button is ever drawn on the header, unlike DevExpress,
    /// where the tab can show one.
    /// </summary>
    public class DXTabItem : TabItem
    {
        /// <summary>Whether the tab shows a close (hide) button.</summary>
        public DevExpress.Utils.DefaultBoolean AllowHide { get; set; } = DevExpress.Utils.DefaultBoolean.Default;

        /// <summary>Removes the tab from its tab control (the control's TabRemoving may cancel).</summary>
        public void Close()
        {
            if (ItemsControl.ItemsControlFromItemContainer(this) is DXTabControl tabs) tabs.RemoveTabItem(tabs.ItemContainerGenerator.IndexFromContainer(this) is int i && i >= 0 ? i : tabs.Items.IndexOf(this));
            else if (Parent is ItemsControl parent) parent.Items.Remove(this);
        }
    }

    public class TabControlSelectionChangedEventArgs : RoutedEventArgs
    {
        public TabControlSelectionChangedEventArgs(RoutedEvent e, int oldIndex, int newIndex, object oldItem, object newItem) : base(e)
        {
            OldSelectedIndex = oldIndex; NewSelectedIndex = newIndex; OldSelectedItem = oldItem; NewSelectedItem = newItem;
        }
        public int OldSelectedIndex { get; }
        public int NewSelectedIndex { get; }
        public object OldSelectedItem { get; }
        public object NewSelectedItem { get; }
    }

    public delegate void TabControlSelectionChangedEventHandler(object sender, TabControlSelectionChangedEventArgs e);

    public class TabControlTabRemovingEventArgs : CancelEventArgs
    {
        public TabControlTabRemovingEventArgs(object item, int index) { Item = item; TabIndex = index; }
        public object Item { get; }
        public int TabIndex { get; }
    }

    public delegate void TabControlTabRemovingEventHandler(object sender, TabControlTabRemovingEventArgs e);

    /// <summary>A tab control whose selection events carry the old and new tab; built on ItemsControl: the tab headers
    /// in a row, the selected tab's content below.</summary>
    public class DXTabControl : ItemsControl
    {
        public static readonly DependencyProperty SelectedContentProperty = DependencyProperty.Register(
            "SelectedContent", typeof(object), typeof(DXTabControl));

        public DXTabControl()
        {
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            var headers = new FrameworkElementFactory(typeof(ItemsPresenter));
            headers.SetValue(DockPanel.DockProperty, Dock.Top);
            panel.AppendChild(headers);
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetBinding(ContentPresenter.ContentProperty, new System.Windows.Data.Binding("SelectedContent") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            panel.AppendChild(content);
            Template = new ControlTemplate(typeof(DXTabControl)) { VisualTree = panel };
            var strip = new FrameworkElementFactory(typeof(StackPanel));
            strip.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(strip);
            // A click on a tab header selects that tab.
            AddHandler(Selector.SelectedEvent, new RoutedEventHandler((s, e) =>
            {
                int i = ItemContainerGenerator.IndexFromContainer(e.OriginalSource as DependencyObject);
                if (i >= 0) SelectedIndex = i;
            }));
        }

        public object SelectedContent => GetValue(SelectedContentProperty);

        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(TabControlSelectionChangedEventHandler), typeof(DXTabControl));

        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            "SelectedIndex", typeof(int), typeof(DXTabControl),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DXTabControl)d).OnSelectedIndexChanged((int)e.OldValue, (int)e.NewValue)));

        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            "View", typeof(TabControlViewBase), typeof(DXTabControl));

        public event TabControlSelectionChangedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        public event TabControlTabRemovingEventHandler TabRemoving;

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public object SelectedItem
        {
            get => SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null;
            set => SelectedIndex = Items.IndexOf(value);
        }

        public object SelectedContainer => SelectedIndex >= 0 ? ItemContainerGenerator.ContainerFromIndex(SelectedIndex) : null;

        public TabControlViewBase View
        {
            get => (TabControlViewBase)GetValue(ViewProperty);
            set => SetValue(ViewProperty, value);
        }

        /// <summary>Removes a tab unless a TabRemoving handler cancels it.</summary>
        public bool RemoveTabItem(int index)
        {
            if (index < 0 || index >= Items.Count) return false;
            var args = new TabControlTabRemovingEventArgs(Items[index], index);
            TabRemoving?.Invoke(this, args);
            if (args.Cancel) return false;
            Items.RemoveAt(index);
            if (SelectedIndex >= Items.Count) SelectedIndex = Items.Count - 1;
            return true;
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedIndex < 0 && Items.Count > 0) SelectedIndex = 0;
            ShowSelected();
        }

        void OnSelectedIndexChanged(int oldIndex, int newIndex)
        {
            ShowSelected();
            object oldItem = oldIndex >= 0 && oldIndex < Items.Count ? Items[oldIndex] : null;
            RaiseEvent(new TabControlSelectionChangedEventArgs(SelectionChangedEvent, oldIndex, newIndex, oldItem, SelectedItem));
        }

        void ShowSelected()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (ItemContainerGenerator.ContainerFromIndex(i) is TabItem tab || (tab = Items[i] as TabItem) != null) tab.IsSelected = i == SelectedIndex;
            }
            var selected = SelectedItem;
            SetValue(SelectedContentProperty, selected is HeaderedContentControl h ? h.Content : selected);
        }
    }

    /// <summary>Shows its content while DeferedVisibility is true.</summary>
    public class WaitIndicator : ContentControl
    {
        public static readonly DependencyProperty DeferedVisibilityProperty = DependencyProperty.Register(
            "DeferedVisibility", typeof(bool), typeof(WaitIndicator),
            new PropertyMetadata(false, (d, e) => ((WaitIndicator)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        /// <summary>Attached form: the text a window gives its wait indicator (WaitIndicator.Content on the window).</summary>
        public static readonly DependencyProperty AttachedContentProperty = DependencyProperty.RegisterAttached(
            "Content", typeof(object), typeof(WaitIndicator), new PropertyMetadata(null));

        public static object GetContent(DependencyObject d) => d.GetValue(AttachedContentProperty);

        public static void SetContent(DependencyObject d, object value) => d.SetValue(AttachedContentProperty, value);

        public WaitIndicator() { Visibility = Visibility.Collapsed; }

        public bool DeferedVisibility
        {
            get => (bool)GetValue(DeferedVisibilityProperty);
            set => SetValue(DeferedVisibilityProperty, value);
        }
    }

    public enum SplashScreenLock { None, InputOnly, Full, LoadingContent }

    /// <summary>Wraps its child and locks it (IsEnabled false) while the splash screen is shown.</summary>
    public class LoadingDecorator : Decorator
    {
        /// <summary>
        /// No splash screen or loading indicator is ever drawn here, unlike DevExpress's
        /// LoadingDecorator. A true value only disables the child, and only while OwnerLock is not
        /// None.
        /// </summary>
        public static readonly DependencyProperty IsSplashScreenShownProperty = DependencyProperty.Register(
            "IsSplashScreenShown", typeof(bool?), typeof(LoadingDecorator),
            new PropertyMetadata(null, (d, e) => ((LoadingDecorator)d).IsEnabled = !(((LoadingDecorator)d).OwnerLock != SplashScreenLock.None && (e.NewValue as bool? ?? false))));

        public bool? IsSplashScreenShown
        {
            get => (bool?)GetValue(IsSplashScreenShownProperty);
            set => SetValue(IsSplashScreenShownProperty, value);
        }

        public SplashScreenLock OwnerLock { get; set; } = SplashScreenLock.Full;
    }

    /// <summary>
    /// Setting ApplicationThemeName here only keeps the string. In DevExpress it applies that theme
    /// to the application's windows.
    /// </summary>
    public static class ApplicationThemeHelper
    {
        public static string ApplicationThemeName { get; set; }

        /// <summary>Keeps the theme name the application was given; the stand-in has one look only.</summary>
        public static void UpdateApplicationThemeName() { }
    }

    /// <summary>Names one image of the DX image gallery, e.g. "Add_16x16.png".</summary>
    [TypeConverter(typeof(Native.DXImageConverter))]
    public class DXImageInfo
    {
        public DXImageInfo(string name) { Name = name; }
        public string Name { get; }

        public int Size
        {
            get
            {
                var m = System.Text.RegularExpressions.Regex.Match(Name ?? "", @"_(\d+)x\d+");
                return m.Success ? int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : 16;
            }
        }

        public override string ToString() => Name;
    }

    /// <summary>{dx:DXImage Image=Name_16x16.png}: a blank image of the named size (the gallery art is not here).</summary>
    [MarkupExtensionReturnType(typeof(ImageSource))]
    public class DXImageExtension : MarkupExtension
    {
        static readonly Dictionary<int, ImageSource> Blank = new Dictionary<int, ImageSource>();

        public DXImageExtension() { }
        public DXImageExtension(DXImageInfo image) { Image = image; }

        public DXImageInfo Image { get; set; }

        /// <summary>
        /// Returns a fully transparent square bitmap where DevExpress returns the named gallery
        /// image. Bitmaps are cached per size. The side comes from DXImageInfo.Size, so
        /// "Add_32x32.png" gives a 32-pixel square and a name with no _NxN part gives 16.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            int size = Image?.Size ?? 16;
            lock (Blank)
            {
                if (!Blank.TryGetValue(size, out var image))
                {
                    var bitmap = BitmapSource.Create(size, size, 96, 96, PixelFormats.Bgra32, null, new byte[size * size * 4], size * 4);
                    bitmap.Freeze();
                    Blank[size] = image = bitmap;
                }
                return image;
            }
        }
    }
}

namespace DevExpress.Xpf.Core.Native
{
    /// <summary>Converts an image name to a DXImageInfo.</summary>
    public class DXImageConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) =>
            sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
            value is string s ? new DXImageInfo(s.Trim()) : base.ConvertFrom(context, culture, value);
    }

    public static class LayoutHelper
    {
        /// <summary>The topmost visual or logical ancestor of element (the window, when it is in one).</summary>
        public static FrameworkElement GetRoot(DependencyObject element)
        {
            var root = element;
            for (var p = Parent(element); p != null; p = Parent(p)) root = p;
            return root as FrameworkElement;
        }

        /// <summary>The nearest ancestor of type T (the element itself first when includeSelf).</summary>
        public static T FindLayoutOrVisualParentObject<T>(DependencyObject element, bool includeSelf = false) where T : DependencyObject
        {
            for (var d = includeSelf ? element : Parent(element); d != null; d = Parent(d))
                if (d is T t) return t;
            return null;
        }

        static DependencyObject Parent(DependencyObject d) =>
            d is Visual ? VisualTreeHelper.GetParent(d) ?? LogicalTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);

        /// <summary>The first element below root (visual tree, then logical tree) whose Name is name.</summary>
        public static FrameworkElement FindElementByName(this FrameworkElement root, string name)
        {
            if (root == null) return null;
            if (root.Name == name) return root;
            var found = root.FindName(name) as FrameworkElement;
            if (found != null) return found;
            root.ApplyTemplate();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                if (VisualTreeHelper.GetChild(root, i) is FrameworkElement child && (found = FindElementByName(child, name)) != null)
                    return found;
            }
            return null;
        }
    }
}

namespace DevExpress.Xpf.Core
{
    /// <summary>{dx:EnumItemsSource EnumType=...}: the members of an enum as EnumMemberInfo items.</summary>
    public class EnumItemsSource : MarkupExtension
    {
        public Type EnumType { get; set; }
        public bool UseNumericEnumValue { get; set; } = true;
        public System.Windows.Data.IValueConverter NameConverter { get; set; }
        public bool SplitNames { get; set; } = true;
        public DevExpress.Mvvm.EnumMembersSortMode SortMode { get; set; }
        public bool AllowImages { get; set; } = true;

        public override object ProvideValue(IServiceProvider serviceProvider) =>
            DevExpress.Mvvm.EnumHelper.GetEnumSource(EnumType, UseNumericEnumValue, NameConverter, SplitNames, SortMode, AllowImages);
    }
}
