/*
 * Shows audit log text in a read-only RichTextBox, turning embedded hyperlink markers into
 * clickable green links, and lets a click on such a link set a filter on the grid that holds the
 * cell. The text arrives through the DocumentContent dependency property, and each change, as well
 * as attaching to the box, rebuilds the whole document. Every link carries a type/id tag. A
 * tunneling mouse-down handler, hooked in OnAttached and removed in OnDetaching, reads that tag
 * and replaces the grid's FilterString.
 */
using DevExpress.Mvvm.UI.Interactivity;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using DevExpress.Xpf.Grid;

namespace Nordetra.Views.Main.AuditLogHelpers
{
    public class RichTextBoxAuditEntryBehavior : Behavior<RichTextBox>
    {
        private void AssociatedObject_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A click on a link's text hits the Run inside the Hyperlink, so the Run's parent is
            // tested rather than the source itself.
            if (e.OriginalSource is Run && ((Run)e.OriginalSource).Parent is Hyperlink)
            {
                RichTextBox rich = sender as RichTextBox;
                // The box sits in a grid cell whose DataContext is the cell data; from it the
                // TableView and then its GridControl are reached.
                EditGridCellData cell = rich.DataContext as EditGridCellData;
                TableView view = cell.View as TableView;
                GridControl grid = view.Grid;

                string tag = ((Hyperlink)((Run)e.OriginalSource).Parent).Tag.ToString();
                // UpdateTargetEditor builds the tag as type/id, so [0] picks the columns and [1]
                // is the value; SIDs are quoted as strings, numeric ids are not.
                string[] param = tag.Split('/');

                if (param[0] == "user")
                    grid.FilterString = "(ActorSid = '" + param[1] + "') or (AuditObjectUserSid = '" + param[1] + "')";
                else if (param[0] == "role")
                    grid.FilterString = "(AuditObjectRoleSid = '" + param[1] + "')";
                else if (param[0] == "group")
                    grid.FilterString = "(AuditObjectGroupId = " + param[1] + ")";
                else if (param[0] == "folderrole")
                    grid.FilterString = "(AuditObjectFolderRoleId = " + param[1] + ")";
                else if (param[0] == "folder")
                    grid.FilterString = "(AuditObjectFolderId = " + param[1] + ") or (AuditObjectFolderId2 = " + param[1] + ") or (AuditObjectFolderId3 = " + param[1] + ")";
                else if (param[0] == "archivedatabase")
                    grid.FilterString = "(AuditObjectArchiveDatabaseId = " + param[1] + ")";
                else if (param[0] == "document")
                    grid.FilterString = "(AuditObjectDocumentId = " + param[1] + ")";
                else if (param[0] == "activitytype")
                {
                    // Convert.ToInt32 throws FormatException on a non-numeric id; only the two
                    // compromise types set a filter, which matches both of them, and any other
                    // activity type leaves the filter unchanged.
                    int actId = Convert.ToInt32(param[1]);
                    if (actId == (int)WebApiLibrary.Org.AUDITACTIVITYTYPE.COMPROMISE_REPLIED || actId == (int)WebApiLibrary.Org.AUDITACTIVITYTYPE.COMPROMISE_VIEWED)
                        grid.FilterString = "(ComActivityTypeId = '" + ((int)WebApiLibrary.Org.AUDITACTIVITYTYPE.COMPROMISE_VIEWED).ToString() + "') or (ComActivityTypeId = '" + ((int)WebApiLibrary.Org.AUDITACTIVITYTYPE.COMPROMISE_REPLIED).ToString() + "')";
                }
            }
        }

        public string DocumentContent {
            get { return (string)GetValue(DocumentContentProperty); }
            set { SetValue(DocumentContentProperty, value); }
        }

        public static readonly DependencyProperty DocumentContentProperty =
            DependencyProperty.Register("DocumentContent",
            typeof(string), typeof(RichTextBoxAuditEntryBehavior),
                new PropertyMetadata(String.Empty, new PropertyChangedCallback(OnDocumentContentChanged))
                );

        private static void OnDocumentContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null value keeps the current document as it is.
            if (e.NewValue == null)
                return;

            // Before attaching, AssociatedObject is null and UpdateTargetEditor returns at once;
            // OnAttached renders the value then.
            UpdateTargetEditor(e.NewValue.ToString(), (d as RichTextBoxAuditEntryBehavior).AssociatedObject);
        }
        /// <summary>
        /// Rebuilds the whole document from markers like "{veltevik-hyperlink/type/id/text}". For "See
        /// {veltevik-hyperlink/user/S-1/Ann} now", the result is Run "See ", a green link showing "Ann"
        /// with tag "user/S-1", and Run " now".
        /// </summary>
        private static void UpdateTargetEditor(string str, RichTextBox target)
        {
            if (target == null)
                return;
            FlowDocument doc = new FlowDocument();
            Paragraph par = new Paragraph();
            bool foundHyperlinkDefinition = false;
            do
            {
                int startIndex = str.IndexOf("{veltevik-hyperlink/");
                if (startIndex > -1)
                {
                    foundHyperlinkDefinition = true;
                    // The first closing brace after the marker ends it, so a brace inside the
                    // shown text would cut the marker short.
                    int endIndex = str.IndexOf("}", startIndex);
                    string hyperlink = str.Substring(startIndex, endIndex - startIndex + 1);

                    if (startIndex > 0)
                    {
                        string preString = str.Substring(0, startIndex);
                        Run runPre = new Run();
                        runPre.Text = preString;
                        par.Inlines.Add(runPre);
                    }

                    Hyperlink hyp = new Hyperlink();
                    hyp.Foreground = new SolidColorBrush(Colors.Green);
                    hyp.IsEnabled = true;
                    // Strips the braces. After the split, [0] is "veltevik-hyperlink", [1] the type,
                    // [2] the id and [3] the shown text.
                    hyperlink = hyperlink.Substring(1, hyperlink.Length - 2);
                    string[] param = hyperlink.Split('/');
                    // Only [3] is shown, so shown text containing a slash keeps just its part
                    // before that slash.
                    hyp.Inlines.Add(param[3]);
                    hyp.Tag = param[1] + "/" + param[2];
                    par.Inlines.Add(hyp);
                    // Cutting past the brace lets the next pass find the following marker; the
                    // loop ends once none is left, after the remainder is added as a final Run,
                    // which may be empty.
                    str = str.Substring(endIndex + 1);
                }
                else
                {
                    foundHyperlinkDefinition = false;
                    string run = str;
                    Run runPre = new Run();
                    runPre.Text = run;
                    par.Inlines.Add(runPre);
                }
            }
            while (foundHyperlinkDefinition);

            doc.Blocks.Add(par);
            target.Document = doc;
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.BorderThickness = new Thickness(0);
            AssociatedObject.IsReadOnly = true;
            // IsDocumentEnabled lets the Hyperlinks receive mouse input even though the box is
            // read-only.
            AssociatedObject.IsDocumentEnabled = true;
            // Renders any value that was set before the behavior was attached.
            UpdateTargetEditor(DocumentContent, AssociatedObject);


            AssociatedObject.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(AssociatedObject_PreviewMouseDown);

        }

        protected override void OnDetaching()
        {
            // Removing with a new delegate works because delegates compare equal by target and
            // method.
            AssociatedObject.PreviewMouseDown -= new System.Windows.Input.MouseButtonEventHandler(AssociatedObject_PreviewMouseDown);
            base.OnDetaching();
        }
    }
}
