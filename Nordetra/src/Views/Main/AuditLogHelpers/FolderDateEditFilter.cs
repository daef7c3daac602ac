/*
 * Two date pickers found in the control template edit a creation-date range, and each change
 * rewrites Filter as "[CreationDateTime] >= From And [CreationDateTime] <= end of the To day".
 * When the template is applied, the pickers are seeded with today's UTC date or with bounds read
 * back from an existing Filter of that same shape. Change handlers are attached only after that
 * seeding.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.Mvvm.UI;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Nordetra.Views.Main.AuditLogHelpers
{
    public class FolderDateEditFilter : ContentControl
    {
        public static readonly DependencyProperty FilterProperty;
        static FolderDateEditFilter()
        {
            FilterProperty = DependencyProperty.Register("Filter", typeof(CriteriaOperator), typeof(FolderDateEditFilter), new FrameworkPropertyMetadata(null));
        }
        public CriteriaOperator Filter
        {
            get { return (CriteriaOperator)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }
        DateEdit dateEditFrom;
        DateEdit dateEditTo;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers come off the previous pickers so that a re-applied template never leaves a
            // double subscription.
            if(dateEditFrom != null)
                dateEditFrom.EditValueChanged -= new EditValueChangedEventHandler(dateEdit_EditValueChanged);
            if (dateEditTo != null)
                dateEditTo.EditValueChanged -= new EditValueChangedEventHandler(dateEdit_EditValueChanged);

            dateEditFrom = this.FindName("PART_DateEditFrom") as DateEdit;
            dateEditTo = this.FindName("PART_DateEditTo") as DateEdit;


            if (dateEditFrom.EditValue == null)
            {
                dateEditFrom.EditValue = DateTime.UtcNow.Date;
            }

            if (dateEditTo.EditValue == null)
            {
                // Today minus one tick plus one day is the last tick of today, 23:59:59.9999999,
                // so the default range covers the whole day.
                var tt = DateTime.UtcNow.Date;
                tt = tt.AddTicks(-1);
                var zz = tt.AddDays(1);

                dateEditTo.EditValue = zz;
            }

            var groupOperator = Filter as GroupOperator;
            if (groupOperator != null)
            {
                // Reads back the shape built in dateEdit_EditValueChanged: operand 0 holds the
                // lower bound and operand 1 the upper, each stored as a DateTimeOffset value.
                DateTime from = ((DateTimeOffset)((groupOperator.Operands[0] as BinaryOperator).RightOperand as OperandValue).Value).DateTime;
                DateTime to = ((DateTimeOffset)((groupOperator.Operands[1] as BinaryOperator).RightOperand as OperandValue).Value).DateTime;

                dateEditFrom.EditValue = from;
                dateEditTo.EditValue = to;
            }
            

            // Subscribing after seeding keeps the defaults and the restored bounds from producing
            // a new Filter.
            dateEditTo.EditValueChanged += new EditValueChangedEventHandler(dateEdit_EditValueChanged);
            dateEditFrom.EditValueChanged += new EditValueChangedEventHandler(dateEdit_EditValueChanged);

        }

        void dateEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var GridColumns = LayoutTreeHelper.GetVisualParents(sender as DependencyObject).OfType<DataGridColumn>();

            DateTimeOffset From = dateEditFrom.DateTime.Date;
            DateTimeOffset To = dateEditTo.DateTime.Date;

            // Reversed picks are swapped, so From 5 Mar and To 3 Mar become the range 3 Mar to 5
            // Mar.
            if (dateEditFrom.DateTime > dateEditTo.DateTime)
            {
                var Tmp = From;
                From = To;
                To = Tmp;
            }

            // Moves To to the last tick of its day, so 5 Mar becomes 5 Mar 23:59:59.9999999 and
            // the whole end day is included.
            To = To.AddTicks(-1).AddDays(1);

            CriteriaOperator Filter = GroupOperator.Parse("[CreationDateTime] >= ? And [CreationDateTime] <= ?", From, To);
            this.Filter = Filter;
        }
    }
}
