// Stand-in for DevExpress.Data.Filtering (DevExpress.Data): criteria operators, the text form "[Field] op value"
// joined with And/Or, and Parse for that form with '?' placeholders filled from the given values in order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace DevExpress.Data.Filtering
{
    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual, Like }

    public enum GroupOperatorType { And, Or }

    public abstract class CriteriaOperator
    {
        public static CriteriaOperator Parse(string criteria, params object[] parameters)
        {
            if (string.IsNullOrWhiteSpace(criteria)) return null;
            var queue = new Queue<object>(parameters ?? new object[0]);
            // The vendor parser handles nested groups and lets And bind tighter than Or. This stub
            // picks one joiner for the whole text: Or if the word occurs anywhere, And otherwise.
            // It then drops only the parentheses at each part's ends.
            var type = Regex.IsMatch(criteria, @"\sOr\s", RegexOptions.IgnoreCase) ? GroupOperatorType.Or : GroupOperatorType.And;
            var parts = Regex.Split(criteria.Trim(), type == GroupOperatorType.Or ? @"\s+Or\s+" : @"\s+And\s+", RegexOptions.IgnoreCase);
            var operands = parts.Select(p => (CriteriaOperator)ParseBinary(p.Trim().Trim('(', ')'), queue)).ToList();
            return operands.Count == 1 ? operands[0] : new GroupOperator(type, operands);
        }

        static BinaryOperator ParseBinary(string text, Queue<object> parameters)
        {
            // Only the form "field, operator, value" is read. Functions, Is Null, In and Between,
            // which the vendor grammar accepts, fail to match here.
            var m = Regex.Match(text, @"^\[?(?<f>[A-Za-z_][\w.]*)\]?\s*(?<op>>=|<=|<>|!=|==|=|>|<|Like)\s*(?<v>.+)$", RegexOptions.IgnoreCase);
            // Text that does not match gives a FormatException here, where the vendor parser
            // throws its CriteriaParserException.
            if (!m.Success) throw new FormatException("Cannot parse the criteria: " + text);
            var v = m.Groups["v"].Value.Trim();
            object value;
            if (v == "?") value = parameters.Dequeue();
            else if (v.StartsWith("'") && v.EndsWith("'")) value = v.Substring(1, v.Length - 2).Replace("''", "'");
            else if (long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) value = l;
            else value = v;
            BinaryOperatorType op;
            switch (m.Groups["op"].Value.ToLowerInvariant())
            {
                case ">=": op = BinaryOperatorType.GreaterOrEqual; break;
                case "<=": op = BinaryOperatorType.LessOrEqual; break;
                case ">": op = BinaryOperatorType.Greater; break;
                case "<": op = BinaryOperatorType.Less; break;
                case "<>": case "!=": op = BinaryOperatorType.NotEqual; break;
                case "like": op = BinaryOperatorType.Like; break;
                default: op = BinaryOperatorType.Equal; break;
            }
            return new BinaryOperator(new OperandProperty(m.Groups["f"].Value), new OperandValue(value), op);
        }

        public static bool ReferenceEqualsNull(CriteriaOperator criteria) => ReferenceEquals(criteria, null);
    }

    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty() { }
        public OperandProperty(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; set; }
        public override string ToString() => "[" + PropertyName + "]";
    }

    public class OperandValue : CriteriaOperator
    {
        public OperandValue() { }
        public OperandValue(object value) { Value = value; }
        public object Value { get; set; }

        public override string ToString()
        {
            switch (Value)
            {
                case null: return "null";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case bool b: return b ? "True" : "False";
                case DateTime d: return "#" + d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "#";
                case DateTimeOffset d: return "#" + d.ToString("yyyy-MM-dd HH:mm:sszzz", CultureInfo.InvariantCulture) + "#";
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return Value.ToString();
            }
        }
    }

    public class BinaryOperator : CriteriaOperator
    {
        public BinaryOperator() { }
        public BinaryOperator(CriteriaOperator left, CriteriaOperator right, BinaryOperatorType type)
        {
            LeftOperand = left; RightOperand = right; OperatorType = type;
        }
        public BinaryOperator(string propertyName, object value, BinaryOperatorType type = BinaryOperatorType.Equal)
            : this(new OperandProperty(propertyName), new OperandValue(value), type) { }

        public CriteriaOperator LeftOperand { get; set; }
        public CriteriaOperator RightOperand { get; set; }
        public BinaryOperatorType OperatorType { get; set; }

        public override string ToString()
        {
            string op;
            switch (OperatorType)
            {
                case BinaryOperatorType.NotEqual: op = "<>"; break;
                case BinaryOperatorType.Greater: op = ">"; break;
                case BinaryOperatorType.Less: op = "<"; break;
                case BinaryOperatorType.GreaterOrEqual: op = ">="; break;
                case BinaryOperatorType.LessOrEqual: op = "<="; break;
                case BinaryOperatorType.Like: op = "Like"; break;
                default: op = "="; break;
            }
            return LeftOperand + " " + op + " " + RightOperand;
        }
    }

    public class GroupOperator : CriteriaOperator
    {
        public GroupOperator() { Operands = new List<CriteriaOperator>(); }
        public GroupOperator(GroupOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            OperatorType = type;
            Operands = new List<CriteriaOperator>(operands);
        }
        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands) : this(type, (IEnumerable<CriteriaOperator>)operands) { }

        public GroupOperatorType OperatorType { get; set; }
        public List<CriteriaOperator> Operands { get; }

        public override string ToString() =>
            string.Join(OperatorType == GroupOperatorType.And ? " And " : " Or ", Operands.Select(o => o is GroupOperator ? "(" + o + ")" : o.ToString()));
    }
}
