// Stand-in for DevExpress.Xpf.LayoutControl (DevExpress.Xpf.LayoutControl): groups stack their children in their
// orientation; a LayoutItem shows its Label beside its content.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/layoutcontrol", "DevExpress.Xpf.LayoutControl")]

namespace DevExpress.Xpf.LayoutControl
{
    public class LayoutGroup : StackPanel
    {
        /// <summary>
        /// The header is stored but never displayed, even where DevExpress would draw it, as in a
        /// group-box view.
        /// </summary>
        public object Header { get; set; }
    }

    public class LayoutControl : LayoutGroup
    {
        public LayoutControl() { Orientation = Orientation.Vertical; }
    }

    [ContentProperty("Content")]
    public class LayoutItem : ContentControl
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(object), typeof(LayoutItem));

        public object Label { get => GetValue(LabelProperty); set => SetValue(LabelProperty, value); }

        public override void OnApplyTemplate() => base.OnApplyTemplate();

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (Template == null || Template.VisualTree == null)
            {
                var panel = new FrameworkElementFactory(typeof(DockPanel));
                var label = new FrameworkElementFactory(typeof(ContentPresenter));
                label.SetValue(DockPanel.DockProperty, Dock.Left);
                label.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 6, 0));
                label.SetBinding(ContentPresenter.ContentProperty, new System.Windows.Data.Binding("Label") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
                panel.AppendChild(label);
                panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
                Template = new ControlTemplate(typeof(LayoutItem)) { VisualTree = panel };
            }
        }
    }
}
