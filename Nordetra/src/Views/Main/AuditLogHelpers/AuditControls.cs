/*
 * Six content controls each expose a bindable CriteriaOperator Filter that covers whole days
 * between two DateEdit template parts. The six differ only in the column name written into the
 * criteria. When its template is applied, a control finds its two editors and fills any empty one
 * with today's bounds. It then restores both editors from an existing Filter and only afterwards
 * listens for edits, and every edit rebuilds Filter. The file also holds a value converter that
 * returns the current time whatever it is given, and a helper that walks up the visual tree to the
 * nearest ancestor of a requested type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data.Filtering;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using DevExpress.Xpf.Editors;

namespace Nordetra.Views.Main.AuditLogHelpers
{
    /// <summary>
    /// Date-range filter whose criteria compare the LockingDate column. The other five filter
    /// controls below repeat this logic line for line and change only the column name.
    /// </summary>
    public class DocumentLockedDateEditFilter : ContentControl
    {
        /// <summary>
        /// Registered in the static constructor with a null default, so Filter stays null until the
        /// first edit unless a binding supplies a value.
        /// </summary>
        public static readonly DependencyProperty FilterProperty;
        /// <summary>
        /// Set only in OnApplyTemplate. It is null before the first template application, which is
        /// what the null checks at the start of OnApplyTemplate rely on.
        /// </summary>
        private DateEdit dateEditFrom;
        private DateEdit dateEditTo;

        static DocumentLockedDateEditFilter()
        {
            // Registering under the name "Filter" with this class as owner lets XAML bind Filter
            // two-way to a view model property that holds the current criteria.
            FilterProperty = System.Windows.DependencyProperty.Register("Filter", typeof(CriteriaOperator), typeof(DocumentLockedDateEditFilter), new FrameworkPropertyMetadata(null));
        }

        public CriteriaOperator Filter
        {
            get { return (CriteriaOperator)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        /// <summary>
        /// The order matters: detach handlers from the old parts, look up the new parts, fill
        /// defaults, restore from Filter, and only then attach handlers, so none of the assignments
        /// made here rebuild Filter.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // OnApplyTemplate can run again when the template is reapplied. Detaching first stops
            // the old parts from still driving Filter and stops a reused part from firing the
            // handler twice.
            if (dateEditFrom != null)
                dateEditFrom.EditValueChanged -= dateEdit_EditValueChanged;
            if (dateEditTo != null)
                dateEditTo.EditValueChanged -= dateEdit_EditValueChanged;
            // The template must name its editors exactly PART_DateEditFrom and PART_DateEditTo,
            // since the lookup is by name and the as cast yields null for anything that is not a
            // DateEdit.
            dateEditFrom = this.FindName("PART_DateEditFrom") as DateEdit;
            dateEditTo = this.FindName("PART_DateEditTo") as DateEdit;
            // An empty start editor defaults to midnight of the current UTC day.
            if (dateEditFrom.EditValue == null)
            {
                var dateFrom = DateTime.UtcNow.Date;
                dateEditFrom.EditValue = dateFrom;                
            }
            if (dateEditTo.EditValue == null)
            {
                // Going back one tick from midnight and forward one day gives the last tick of the
                // same day. Midnight of day D becomes D at 23:59:59.9999999, so the default range
                // covers the whole current UTC day.
                var dateTo = DateTime.UtcNow.Date.AddTicks(-1).AddDays(1);
                dateEditTo.EditValue = dateTo;
            }
            // A GroupOperator here is expected to have the shape the handler below builds: operand
            // 0 is the ">=" comparison and operand 1 is the "<=" comparison, each with a
            // DateTimeOffset on its right side.
            var gr = Filter as GroupOperator;
            if (gr != null)
            {
                // Reading .DateTime keeps the clock time of the stored offset and drops the offset
                // itself, so the editors show the same wall-clock values that were put into the
                // criteria.
                var fromDate = ((DateTimeOffset)((gr.Operands[0] as BinaryOperator).RightOperand as OperandValue).Value).DateTime;
                var toDate = ((DateTimeOffset)((gr.Operands[1] as BinaryOperator).RightOperand as OperandValue).Value).DateTime;
                dateEditFrom.EditValue = fromDate;
                dateEditTo.EditValue = toDate;
            }
            // Attaching last means the default and restore assignments above leave Filter as it
            // was, and only later user edits replace it.
            dateEditTo.EditValueChanged += dateEdit_EditValueChanged;
            dateEditFrom.EditValueChanged += dateEdit_EditValueChanged;
        }

        /// <summary>
        /// Runs when either editor changes and always reads both editors, so the criteria reflect
        /// the current pair whichever one was edited.
        /// </summary>
        void dateEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Both bounds are cut to midnight before the cast. The cast to DateTimeOffset takes
            // its offset from the DateTime's Kind, which is zero for UTC values and the local
            // offset otherwise.
            var firstDt = (DateTimeOffset)dateEditFrom.DateTime.Date;
            var secondDt = (DateTimeOffset)dateEditTo.DateTime.Date;
            // The comparison uses the full editor values, while the swapped values are the
            // midnight-cut ones. If From is day 10 and To is day 3, the range becomes day 3 at
            // midnight through day 10 at its last tick.
            if (dateEditFrom.DateTime > dateEditTo.DateTime)
            {
                var temp = firstDt;
                firstDt = secondDt;
                secondDt = temp;
            }
            // Moves the upper bound to the last tick of its day, so "<=" takes in every record on
            // the end date.
            secondDt = secondDt.AddTicks(-1).AddDays(1);
            // The two question marks take firstDt and secondDt in order as constant operands. The
            // And yields the two-operand group that OnApplyTemplate reads back.
            var newFilter = CriteriaOperator.Parse("[LockingDate] >= ? And [LockingDate] <= ?", firstDt, secondDt);
            // Each edit assigns a new criteria object, which pushes the change through any binding
            // on FilterProperty.
            Filter = newFilter;
        }
    }

    /// <summary>
    /// Same date-range behaviour as the control above, applied to the AuditDateTime column.
    /// </summary>
    public class TaskAuditDateEditFilter : ContentControl
    {
        public static readonly DependencyProperty FilterProperty;
        private DateEdit dateEditFrom;
        private DateEdit dateEditTo;

        static TaskAuditDateEditFilter()
        {
            FilterProperty = System.Windows.DependencyProperty.Register("Filter", typeof(CriteriaOperator),
                typeof(TaskAuditDateEditFilter), new FrameworkPropertyMetadata(null));
        }

        public CriteriaOperator Filter
        {
            get { return (CriteriaOperator)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (dateEditFrom != null)
                dateEditFrom.EditValueChanged -= dateEdit_EditValueChanged;
            if (dateEditTo != null)
                dateEditTo.EditValueChanged -= dateEdit_EditValueChanged;
            dateEditFrom = this.FindName("PART_DateEditFrom") as DateEdit;
            dateEditTo = this.FindName("PART_DateEditTo") as DateEdit;
            if (dateEditFrom.EditValue == null)
            {
                var dateFrom = DateTime.UtcNow.Date;
                dateEditFrom.EditValue = dateFrom;
            }
            if (dateEditTo.EditValue == null)
            {
                var dateTo = DateTime.UtcNow.Date.AddTicks(-1).AddDays(1);
                dateEditTo.EditValue = dateTo;
            }
            // Restoring needs a Filter that was built by this control or has the same
            // two-comparison shape with DateTimeOffset values.
            var gr = Filter as GroupOperator;
            if (gr != null)
            {
                var fromDate = ((DateTimeOffset)((gr.Operands[0] as BinaryOperator).RightOperand as OperandValue).Value).DateTime;
                var toDate = ((DateTimeOffset)((gr.Operands[1] as BinaryOperator).RightOperand as OperandValue).Value).DateTime;
                dateEditFrom.EditValue = fromDate;
                dateEditTo.EditValue = toDate;
            }
            dateEditTo.EditValueChanged += dateEdit_EditValueChanged;
            dateEditFrom.EditValueChanged += dateEdit_EditValueChanged;
        }

        void dateEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var firstDt = (DateTimeOffset)dateEditFrom.DateTime.Date;
            var secondDt = (DateTimeOffset)dateEditTo.DateTime.Date;
            if (dateEditFrom.DateTime > dateEditTo.DateTime)
            {
                var temp = firstDt;
                firstDt = secondDt;
                secondDt = temp;
            }
            secondDt = secondDt.AddTicks(-1).AddDays(1);
            // Bounds are inclusive on both ends: the start of the first day and the last tick of
            // the last day.
            var newFilter = CriteriaOperator.Parse("[AuditDateTime] >= ? And [AuditDateTime] <= ?", firstDt, secondDt);
            Filter = newFilter;
        }
    }

    /// <summary>
    /// Same date-range behaviour as the first control, applied to the UploadDateTime column.
    /// </summary>
    public class DocumentDateEditFilter : ContentControl
    {
        public static readonly DependencyProperty FilterProperty;
        private DateEdit dateEditFrom;
        private DateEdit dateEditTo;

        static DocumentDateEditFilter()
        {
            FilterProperty = System.Windows.DependencyProperty.Register("Filter", typeof(CriteriaOperator),
                typeof(DocumentDateEditFilter), new FrameworkPropertyMetadata(null));
        }

        public CriteriaOperator Filter
        {
            get { return (CriteriaOperator)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (dateEditFrom != null)
                dateEditFrom.EditValueChanged -= dateEdit_EditValueChanged;
            if (dateEditTo != null)
                dateEditTo.EditValueChanged -= dateEdit_EditValueChanged;
            dateEditFrom = this.FindName("PART_DateEditFrom") as DateEdit;
            dateEditTo = this.FindName("PART_DateEditTo") as DateEdit;
            if (dateEditFrom.EditValue == null)
            {
                var dateFrom = DateTime.UtcNow.Date;
                dateEditFrom.EditValue = dateFrom;
            }
            if (dateEditTo.EditValue == null)
            {
                var dateTo = DateTime.UtcNow.Date.AddTicks(-1).AddDays(1);
                dateEditTo.EditValue = dateTo;
            }
            // As in the other controls, a Filter that is not a group leaves the defaults or the
            // existing editor values in place.
            var gr = Filter as GroupOperator;
            if (gr != null)
            {
                var fromDate = ((DateTimeOffset)((gr.Operands[0] as BinaryOperator).RightOperand as OperandValue).Value).DateTime;
                var toDate = ((DateTimeOffset)((gr.Operands[1] as BinaryOperator).RightOperand as OperandValue).Value).DateTime;
                dateEditFrom.EditValue = fromDate;
                dateEditTo.EditValue = toDate;
            }
            dateEditTo.EditValueChanged += dateEdit_EditValueChanged;
            dateEditFrom.EditValueChanged += dateEdit_EditValueChanged;
        }

        void dateEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var firstDt = (DateTimeOffset)dateEditFrom.DateTime.Date;
            var secondDt = (DateTimeOffset)dateEditTo.DateTime.Date;
            if (dateEditFrom.DateTime > dateEditTo.DateTime)
            {
                var temp = firstDt;
                firstDt = secondDt;
                secondDt = temp;
            }
            secondDt = secondDt.AddTicks(-1).AddDays(1);
            // The criteria text embeds the UploadDateTime column name, so the rows being filtered
            // must expose that property.
            var newFilter = CriteriaOperator.Parse("[UploadDateTime] >= ? And [UploadDateTime] <= ?", firstDt, secondDt);
            Filter = newFilter;
        }
    }

    /// <summary>
    /// Same date-range behaviour as the first control, applied to the TriggerDateTime column.
    /// </summary>
    public class NoticeDataEditFilter : ContentControl
    {
        public static readonly DependencyProperty FilterProperty;
        private DateEdit dateEditFrom;
        private DateEdit dateEditTo;

        static NoticeDataEditFilter()
        {
            FilterProperty = System.Windows.DependencyProperty.Register("Filter", typeof(CriteriaOperator),
                typeof(NoticeDataEditFilter), new FrameworkPropertyMetadata(null));
        }

        public CriteriaOperator Filter
        {
            get { return (CriteriaOperator)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (dateEditFrom != null)
                dateEditFrom.EditValueChanged -= dateEdit_EditValueChanged;
            if (dateEditTo != null)
                dateEditTo.EditValueChanged -= dateEdit_EditValueChanged;
            dateEditFrom = this.FindName("PART_DateEditFrom") as DateEdit;
            dateEditTo = this.FindName("PART_DateEditTo") as DateEdit;
            if (dateEditFrom.EditValue == null)
            {
                var dateFrom = DateTime.UtcNow.Date;
                dateEditFrom.EditValue = dateFrom;
            }
            if (dateEditTo.EditValue == null)
            {
                var dateTo = DateTime.UtcNow.Date.AddTicks(-1).AddDays(1);
                dateEditTo.EditValue = dateTo;
            }
            var gr = Filter as GroupOperator;
            if (gr != null)
            {
                var fromDate = ((DateTimeOffset)((gr.Operands[0] as BinaryOperator).RightOperand as OperandValue).Value).DateTime;
                var toDate = ((DateTimeOffset)((gr.Operands[1] as BinaryOperator).RightOperand as OperandValue).Value).DateTime;
                dateEditFrom.EditValue = fromDate;
                dateEditTo.EditValue = toDate;
            }
            // Handlers are attached only after the restore, as in the first control, so the
            // restored range survives template application unchanged.
            dateEditTo.EditValueChanged += dateEdit_EditValueChanged;
            dateEditFrom.EditValueChanged += dateEdit_EditValueChanged;
        }

        void dateEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var firstDt = (DateTimeOffset)dateEditFrom.DateTime.Date;
            var secondDt = (DateTimeOffset)dateEditTo.DateTime.Date;
            if (dateEditFrom.DateTime > dateEditTo.DateTime)
            {
                var temp = firstDt;
                firstDt = secondDt;
                secondDt = temp;
            }
            // An equal From and To still yield a full one-day range, because only the upper bound
            // is pushed to its last tick.
            secondDt = secondDt.AddTicks(-1).AddDays(1);
            var newFilter = CriteriaOperator.Parse("[TriggerDateTime] >= ? And [TriggerDateTime] <= ?", firstDt, secondDt);
            Filter = newFilter;
        }
    }

    /// <summary>
    /// Same date-range behaviour as the first control, applied to the CreatedDateTime column.
    /// </summary>
    public class NotesDateEditFilter : ContentControl
    {
        public static readonly DependencyProperty FilterProperty;
        private DateEdit dateEditFrom;
        private DateEdit dateEditTo;

        static NotesDateEditFilter()
        {
            FilterProperty = System.Windows.DependencyProperty.Register("Filter", typeof(CriteriaOperator),
                typeof(NotesDateEditFilter), new FrameworkPropertyMetadata(null));
        }

        public CriteriaOperator Filter
        {
            get { return (CriteriaOperator)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (dateEditFrom != null)
                dateEditFrom.EditValueChanged -= dateEdit_EditValueChanged;
            if (dateEditTo != null)
                dateEditTo.EditValueChanged -= dateEdit_EditValueChanged;
            dateEditFrom = this.FindName("PART_DateEditFrom") as DateEdit;
            dateEditTo = this.FindName("PART_DateEditTo") as DateEdit;
            // The UTC-day defaults apply only to editors with no value, so values kept across a
            // template reapplication survive.
            if (dateEditFrom.EditValue == null)
            {
                var dateFrom = DateTime.UtcNow.Date;
                dateEditFrom.EditValue = dateFrom;
            }
            if (dateEditTo.EditValue == null)
            {
                var dateTo = DateTime.UtcNow.Date.AddTicks(-1).AddDays(1);
                dateEditTo.EditValue = dateTo;
            }
            var gr = Filter as GroupOperator;
            if (gr != null)
            {
                var fromDate = ((DateTimeOffset)((gr.Operands[0] as BinaryOperator).RightOperand as OperandValue).Value).DateTime;
                var toDate = ((DateTimeOffset)((gr.Operands[1] as BinaryOperator).RightOperand as OperandValue).Value).DateTime;
                dateEditFrom.EditValue = fromDate;
                dateEditTo.EditValue = toDate;
            }
            dateEditTo.EditValueChanged += dateEdit_EditValueChanged;
            dateEditFrom.EditValueChanged += dateEdit_EditValueChanged;
        }

        void dateEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var firstDt = (DateTimeOffset)dateEditFrom.DateTime.Date;
            var secondDt = (DateTimeOffset)dateEditTo.DateTime.Date;
            if (dateEditFrom.DateTime > dateEditTo.DateTime)
            {
                var temp = firstDt;
                firstDt = secondDt;
                secondDt = temp;
            }
            secondDt = secondDt.AddTicks(-1).AddDays(1);
            // The criteria text embeds the CreatedDateTime column name.
            var newFilter = CriteriaOperator.Parse("[CreatedDateTime] >= ? And [CreatedDateTime] <= ?", firstDt, secondDt);
            Filter = newFilter;
        }
    }

    /// <summary>
    /// Same date-range behaviour as the first control, applied to the AuditDateTime column. The
    /// criteria it produces match TaskAuditDateEditFilter's exactly.
    /// </summary>
    public class DateEditFilter : ContentControl
    {
        public static readonly DependencyProperty FilterProperty;
        private DateEdit dateEditFrom;
        private DateEdit dateEditTo;

        static DateEditFilter()
        {
            FilterProperty = System.Windows.DependencyProperty.Register("Filter", typeof(CriteriaOperator),
                typeof(DateEditFilter), new FrameworkPropertyMetadata(null));
        }

        public CriteriaOperator Filter
        {
            get { return (CriteriaOperator)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (dateEditFrom != null)
                dateEditFrom.EditValueChanged -= dateEdit_EditValueChanged;
            if (dateEditTo != null)
                dateEditTo.EditValueChanged -= dateEdit_EditValueChanged;
            dateEditFrom = this.FindName("PART_DateEditFrom") as DateEdit;
            dateEditTo = this.FindName("PART_DateEditTo") as DateEdit;
            if (dateEditFrom.EditValue == null)
            {
                var dateFrom = DateTime.UtcNow.Date;
                dateEditFrom.EditValue = dateFrom;
            }
            if (dateEditTo.EditValue == null)
            {
                var dateTo = DateTime.UtcNow.Date.AddTicks(-1).AddDays(1);
                dateEditTo.EditValue = dateTo;
            }
            var gr = Filter as GroupOperator;
            if (gr != null)
            {
                var fromDate = ((DateTimeOffset)((gr.Operands[0] as BinaryOperator).RightOperand as OperandValue).Value).DateTime;
                var toDate = ((DateTimeOffset)((gr.Operands[1] as BinaryOperator).RightOperand as OperandValue).Value).DateTime;
                dateEditFrom.EditValue = fromDate;
                dateEditTo.EditValue = toDate;
            }
            dateEditTo.EditValueChanged += dateEdit_EditValueChanged;
            dateEditFrom.EditValueChanged += dateEdit_EditValueChanged;
        }

        void dateEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var firstDt = (DateTimeOffset)dateEditFrom.DateTime.Date;
            var secondDt = (DateTimeOffset)dateEditTo.DateTime.Date;
            if (dateEditFrom.DateTime > dateEditTo.DateTime)
            {
                var temp = firstDt;
                firstDt = secondDt;
                secondDt = temp;
            }
            secondDt = secondDt.AddTicks(-1).AddDays(1);
            // Parameters are passed as DateTimeOffset values, so the compared column must hold
            // values comparable with that type.
            var newFilter = CriteriaOperator.Parse("[AuditDateTime] >= ? And [AuditDateTime] <= ?", firstDt, secondDt);
            Filter = newFilter;
        }
    }

    /// <summary>
    /// Serves both as a binding converter and as a markup extension, so XAML can create it inline
    /// without declaring a resource.
    /// </summary>
    public class DateTimeOffsetConvertor : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Ignores value, targetType, parameter and culture and returns the local current time at
        /// the moment of conversion.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Likewise ignores its input and returns the current UTC time as a DateTimeOffset with
        /// zero offset.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DateTimeOffset.UtcNow;
        }
        /// <summary>
        /// Returning the instance itself means each XAML use of the extension supplies this object
        /// as the converter.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    /// <summary>
    /// Walks up the visual tree rather than the logical tree.
    /// </summary>
    public static class ExVisualTreeHelper
    {
        /// <summary>
        /// Returns the nearest visual ancestor of type T, searching one parent at a time by
        /// recursion. The sender itself is never tested, so a sender that is already a T still
        /// returns its ancestor.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject sender) where T : DependencyObject
        {
            // Ends the recursion: when the walk passes the root, GetParent returns null and the
            // result is null, meaning no ancestor of type T was found.
            if (sender == null) return null;

            // The parent is fetched once for the type test and again for the result. Both calls
            // return the same object for an unchanged tree.
            if (VisualTreeHelper.GetParent(sender) is T)
            {
                return VisualTreeHelper.GetParent(sender) as T;
            }
            // No match at this level, so the search continues from the parent, and the depth of
            // the recursion equals the distance to the match or to the root.
            var vTreeHelper = VisualTreeHelper.GetParent(sender);
            return FindVisualParent<T>(vTreeHelper);
        }
    }
}
