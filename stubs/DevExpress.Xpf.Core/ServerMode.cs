// Stand-in for DevExpress.Xpf.Core.ServerMode (DevExpress.Xpf.Core): the OData instant-feedback source. On each
// enumeration it asks GetSource for the query, runs it, keeps the rows that match FixedFilter and hands each row out
// wrapped as a ReadonlyThreadSafeProxyForObjectFromAnotherThread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Async.Helpers;
using DevExpress.Data.Filtering;

namespace DevExpress.Xpf.Core.ServerMode
{
    public class GetODataSourceEventArgs : EventArgs
    {
        public IQueryable Query { get; set; }
        public string[] KeyExpressions { get; set; }
        public bool Handled { get; set; }
        public object Tag { get; set; }
    }

    public class ODataInstantFeedbackDataSource : IEnumerable
    {
        public event EventHandler<GetODataSourceEventArgs> GetSource;

        public string FixedFilter { get; set; }

        public string KeyExpression { get; set; }

        public IEnumerable Data => this;

        public void Refresh() { }

        public IEnumerator GetEnumerator()
        {
            var e = new GetODataSourceEventArgs();
            GetSource?.Invoke(this, e);
            if (e.Query == null) yield break;
            var filter = CriteriaOperator.Parse(FixedFilter?.Trim('(', ')'));
            foreach (var row in e.Query)
            {
                if (Matches(filter, row)) yield return new ReadonlyThreadSafeProxyForObjectFromAnotherThread(row);
            }
        }

        static bool Matches(CriteriaOperator filter, object row)
        {
            switch (filter)
            {
                case null: return true;
                case GroupOperator g:
                    return g.OperatorType == GroupOperatorType.And ? g.Operands.All(o => Matches(o, row)) : g.Operands.Any(o => Matches(o, row));
                case BinaryOperator b when b.LeftOperand is OperandProperty p && b.RightOperand is OperandValue v:
                    var value = row.GetType().GetProperty(p.PropertyName)?.GetValue(row);
                    int c = Comparer.Default.Compare(value is IComparable ? value : value?.ToString(), v.Value == null ? null : Convert.ChangeType(v.Value, value?.GetType() ?? v.Value.GetType()));
                    switch (b.OperatorType)
                    {
                        case BinaryOperatorType.NotEqual: return c != 0;
                        case BinaryOperatorType.Greater: return c > 0;
                        case BinaryOperatorType.GreaterOrEqual: return c >= 0;
                        case BinaryOperatorType.Less: return c < 0;
                        case BinaryOperatorType.LessOrEqual: return c <= 0;
                        default: return c == 0;
                    }
                default: throw new NotSupportedException("Filter not supported: " + filter);
            }
        }
    }
}

namespace DevExpress.Xpf.Controls
{
    /// <summary>Holds the namespace the client imports; the client uses none of its types.</summary>
    internal static class NamespaceHolder { }
}

namespace DevExpress.Xpf.Printing
{
    /// <summary>Holds the namespace the client imports (the real one is the DevExpress.Xpf.Printing assembly); the client uses none of its types.</summary>
    internal static class NamespaceHolder { }
}
