// Stand-in for Breeze.Sharp.EntityQuery (Breeze.Sharp): an immutable query description (resource, parameters,
// Where / OrderBy / Skip / Take / Expand) that the manager sends to the service as an OData query string or runs
// against its cache.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Breeze.Sharp
{
    /// <summary>
    /// Builds a query by copying the collected parameters, filters, orderings, skip, take and
    /// expands into a new query through Clone and CopyTo, then applying one change, so earlier
    /// queries keep their parts and ThenBy simply appends to the same ordering list as OrderBy.
    /// GetQueryString writes those parts as an OData query string, with ODataFilter turning
    /// predicates and property paths into text and evaluating any subexpression that does not start
    /// at the lambda parameter into a literal. ApplyTo runs the same filters, orderings, skip and
    /// take, in that order, on rows already in memory. Execute passes the query to the given or
    /// attached EntityManager and throws when neither is set.
    /// </summary>
    public abstract class EntityQuery
    {
        public string ResourceName { get; protected set; }
        public EntityManager EntityManager { get; protected set; }
        public abstract Type ElementType { get; }
        internal readonly List<KeyValuePair<string, object>> Parameters = new List<KeyValuePair<string, object>>();
        internal readonly List<LambdaExpression> Filters = new List<LambdaExpression>();
        internal readonly List<KeyValuePair<LambdaExpression, bool>> Orderings = new List<KeyValuePair<LambdaExpression, bool>>();
        internal readonly List<string> Expands = new List<string>();
        internal int? SkipCount, TakeCount;

        /// <summary>The query string: the parameters, then $filter, $orderby, $skip, $top and $expand.</summary>
        public string GetQueryString()
        {
            var parts = Parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(ParameterText(p.Value))).ToList();
            if (Filters.Count > 0) parts.Add("$filter=" + Uri.EscapeDataString(string.Join(" and ", Filters.Select(f => ODataFilter.Translate(f)))));
            if (Orderings.Count > 0) parts.Add("$orderby=" + Uri.EscapeDataString(string.Join(",", Orderings.Select(o => ODataFilter.Path(o.Key.Body) + (o.Value ? " desc" : "")))));
            if (SkipCount.HasValue) parts.Add("$skip=" + SkipCount.Value);
            if (TakeCount.HasValue) parts.Add("$top=" + TakeCount.Value);
            if (Expands.Count > 0) parts.Add("$expand=" + Uri.EscapeDataString(string.Join(",", Expands)));
            return string.Join("&", parts);
        }

        static string ParameterText(object value)
        {
            switch (value)
            {
                case null: return "";
                case DateTime d: return d.ToString("o", CultureInfo.InvariantCulture);
                case DateTimeOffset d: return d.ToString("o", CultureInfo.InvariantCulture);
                case bool b: return b ? "true" : "false";
                case Enum e: return Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                case IEnumerable list when !(value is string): return string.Join(",", list.Cast<object>().Select(ParameterText));
                default: return value.ToString();
            }
        }

        /// <summary>A query of the named resource whose rows have the shape of the given prototype.</summary>
        public static EntityQuery<T> From<T>(string resourceName, T prototype) => new EntityQuery<T>(resourceName);

        public static EntityQuery<T> From<T>(string resourceName) => new EntityQuery<T>(resourceName);

        protected void CopyTo(EntityQuery q)
        {
            q.ResourceName = ResourceName;
            q.EntityManager = EntityManager;
            q.Parameters.AddRange(Parameters);
            q.Filters.AddRange(Filters);
            q.Orderings.AddRange(Orderings);
            q.Expands.AddRange(Expands);
            q.SkipCount = SkipCount;
            q.TakeCount = TakeCount;
        }
    }

    public class EntityQuery<T> : EntityQuery
    {
        public EntityQuery() { }

        public EntityQuery(string resourceName) { ResourceName = resourceName; }

        public override Type ElementType => typeof(T);

        EntityQuery<T> Clone(Action<EntityQuery<T>> change)
        {
            var q = new EntityQuery<T>();
            CopyTo(q);
            change(q);
            return q;
        }

        public EntityQuery<T> From(string resourceName) => Clone(q => q.ResourceName = resourceName);

        public EntityQuery<T> With(EntityManager em) => Clone(q => q.EntityManager = em);

        public EntityQuery<T> WithParameter(string name, object value) => Clone(q => q.Parameters.Add(new KeyValuePair<string, object>(name, value)));

        public EntityQuery<T> WithParameters(IDictionary<string, object> parameters) => Clone(q => q.Parameters.AddRange(parameters));

        public EntityQuery<T> Where(Expression<Func<T, bool>> predicate) => Clone(q => q.Filters.Add(predicate));

        public EntityQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> key) => Clone(q => q.Orderings.Add(new KeyValuePair<LambdaExpression, bool>(key, false)));

        public EntityQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> key) => Clone(q => q.Orderings.Add(new KeyValuePair<LambdaExpression, bool>(key, true)));

        public EntityQuery<T> ThenBy<TKey>(Expression<Func<T, TKey>> key) => OrderBy(key);

        public EntityQuery<T> ThenByDescending<TKey>(Expression<Func<T, TKey>> key) => OrderByDescending(key);

        public EntityQuery<T> Skip(int count) => Clone(q => q.SkipCount = count);

        public EntityQuery<T> Take(int count) => Clone(q => q.TakeCount = count);

        public EntityQuery<T> Expand(string path) => Clone(q => q.Expands.Add(path.Replace('.', '/')));

        public EntityQuery<T> Expand<TTarget>(Expression<Func<T, TTarget>> navigation) => Expand(ODataFilter.Path(navigation.Body));

        public Task<IEnumerable<T>> Execute(EntityManager em = null) =>
            (em ?? EntityManager ?? throw new InvalidOperationException("The query has no EntityManager.")).ExecuteQuery(this);

        /// <summary>Applies the filters, orderings, skip and take to rows already in memory.</summary>
        internal IEnumerable<T> ApplyTo(IEnumerable<T> rows)
        {
            foreach (var f in Filters)
            {
                var predicate = ((Expression<Func<T, bool>>)f).Compile();
                // As on the service, a path through a navigation that is not loaded (null) matches nothing.
                rows = rows.Where(r => { try { return predicate(r); } catch (NullReferenceException) { return false; } });
            }
            IOrderedEnumerable<T> ordered = null;
            foreach (var o in Orderings)
            {
                var key = o.Key.Compile();
                Func<T, object> k = x => key.DynamicInvoke(x);
                ordered = ordered == null
                    ? (o.Value ? rows.OrderByDescending(k) : rows.OrderBy(k))
                    : (o.Value ? ordered.ThenByDescending(k) : ordered.ThenBy(k));
            }
            rows = ordered ?? rows;
            if (SkipCount.HasValue) rows = rows.Skip(SkipCount.Value);
            if (TakeCount.HasValue) rows = rows.Take(TakeCount.Value);
            return rows;
        }
    }

    /// <summary>Writes a LINQ predicate as an OData $filter.</summary>
    internal static class ODataFilter
    {
        public static string Translate(LambdaExpression predicate) => Write(predicate.Body);

        public static string Path(Expression e)
        {
            e = StripConvert(e);
            if (e is MemberExpression m && m.Expression != null && !(m.Expression is ConstantExpression) && IsParameterChain(m.Expression))
            {
                var parent = StripConvert(m.Expression);
                return parent is ParameterExpression ? m.Member.Name : Path(parent) + "/" + m.Member.Name;
            }
            throw new NotSupportedException("Not a property path: " + e);
        }

        static bool IsParameterChain(Expression e)
        {
            e = StripConvert(e);
            return e is ParameterExpression || e is MemberExpression m && m.Expression != null && IsParameterChain(m.Expression);
        }

        static Expression StripConvert(Expression e)
        {
            while (e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.ConvertChecked) e = ((UnaryExpression)e).Operand;
            return e;
        }

        static string Write(Expression e)
        {
            e = StripConvert(e);
            switch (e)
            {
                case BinaryExpression b:
                    string op;
                    switch (b.NodeType)
                    {
                        case ExpressionType.AndAlso: case ExpressionType.And: op = "and"; break;
                        case ExpressionType.OrElse: case ExpressionType.Or: op = "or"; break;
                        case ExpressionType.Equal: op = "eq"; break;
                        case ExpressionType.NotEqual: op = "ne"; break;
                        case ExpressionType.GreaterThan: op = "gt"; break;
                        case ExpressionType.GreaterThanOrEqual: op = "ge"; break;
                        case ExpressionType.LessThan: op = "lt"; break;
                        case ExpressionType.LessThanOrEqual: op = "le"; break;
                        default: throw new NotSupportedException("Operator not supported in a query: " + b.NodeType);
                    }
                    return "(" + Write(b.Left) + " " + op + " " + Write(b.Right) + ")";
                case UnaryExpression u when u.NodeType == ExpressionType.Not:
                    return "not (" + Write(u.Operand) + ")";
                case MethodCallExpression call when call.Object != null && call.Method.DeclaringType == typeof(string) && IsParameterChain(call.Object):
                    var arg = Write(call.Arguments[0]);
                    var target = Write(call.Object);
                    switch (call.Method.Name)
                    {
                        case "Contains": return "substringof(" + arg + "," + target + ")";
                        case "StartsWith": return "startswith(" + target + "," + arg + ")";
                        case "EndsWith": return "endswith(" + target + "," + arg + ")";
                    }
                    break;
                case MemberExpression m when IsParameterChain(m):
                    return Path(m);
            }
            if (IsParameterChain(e)) return Path(e);
            return Literal(Expression.Lambda(e).Compile().DynamicInvoke());
        }

        static string Literal(object v)
        {
            switch (v)
            {
                case null: return "null";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case bool b: return b ? "true" : "false";
                case DateTime d: return "datetime'" + d.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture) + "'";
                case DateTimeOffset d: return "datetimeoffset'" + d.ToString("o", CultureInfo.InvariantCulture) + "'";
                case Guid g: return "guid'" + g + "'";
                case Enum en: return Convert.ToInt64(en).ToString(CultureInfo.InvariantCulture);
                case decimal m: return m.ToString(CultureInfo.InvariantCulture) + "m";
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return "'" + v + "'";
            }
        }
    }
}
