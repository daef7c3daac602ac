// Stand-in for the Breeze.WebApi2 package: the OData (v3) query options that Breeze clients send,
// turned into LINQ on the action's result.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Breeze.WebApi2
{
    public static class QueryOptions
    {
        public static IQueryable AsQueryable(IEnumerable enumerable)
        {
            return Queryable.AsQueryable(enumerable);
        }

        /// <summary>Applies the options in OData's order; returns the query, a list (after $select) or a QueryResult.</summary>
        public static object Apply(IQueryable query, IDictionary<string, string> options)
        {
            var type = query.ElementType;
            if (options.TryGetValue("$filter", out var filter) && !string.IsNullOrWhiteSpace(filter))
            {
                var parameter = Expression.Parameter(type, "it");
                // In memory a null along a path must not throw, as it does not in a database.
                var body = new FilterParser(filter, parameter, query is EnumerableQuery).Parse();
                query = Call(query, "Where", Expression.Lambda(body, parameter));
            }

            long? inlineCount = null;
            if (options.TryGetValue("$inlinecount", out var inline) && inline == "allpages")
                inlineCount = query.Provider.Execute<int>(Expression.Call(typeof(Queryable), "Count", new[] { type }, query.Expression));

            var ordered = false;
            if (options.TryGetValue("$orderby", out var orderBy) && !string.IsNullOrWhiteSpace(orderBy))
            {
                foreach (var item in orderBy.Split(','))
                {
                    var parts = item.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var parameter = Expression.Parameter(type, "it");
                    var key = FilterParser.MemberPath(parameter, parts[0]);
                    var descending = parts.Length > 1 && parts[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                    var method = (ordered ? "ThenBy" : "OrderBy") + (descending ? "Descending" : "");
                    query = query.Provider.CreateQuery(Expression.Call(typeof(Queryable), method, new[] { type, key.Type }, query.Expression, Expression.Quote(Expression.Lambda(key, parameter))));
                    ordered = true;
                }
            }

            options.TryGetValue("$skip", out var skip);
            options.TryGetValue("$top", out var top);
            // Here a stable order for paging comes only from a property named Id, and only when
            // $orderby is absent. Web API OData's stable ordering sorts by the entity's key
            // properties and also adds them after a given $orderby.
            if (!ordered && (skip != null || top != null) && type.GetProperty("Id") != null)
            {
                // Paging needs a stable order, and Entity Framework refuses Skip without one.
                var parameter = Expression.Parameter(type, "it");
                var key = Expression.Property(parameter, "Id");
                query = query.Provider.CreateQuery(Expression.Call(typeof(Queryable), "OrderBy", new[] { type, key.Type }, query.Expression, Expression.Quote(Expression.Lambda(key, parameter))));
            }

            if (skip != null)
                query = query.Provider.CreateQuery(Expression.Call(typeof(Queryable), "Skip", new[] { type }, query.Expression, Expression.Constant(int.Parse(skip, CultureInfo.InvariantCulture))));
            if (top != null)
                query = query.Provider.CreateQuery(Expression.Call(typeof(Queryable), "Take", new[] { type }, query.Expression, Expression.Constant(int.Parse(top, CultureInfo.InvariantCulture))));

            if (options.TryGetValue("$expand", out var expand) && !string.IsNullOrWhiteSpace(expand))
            {
                foreach (var path in expand.Split(','))
                {
                    var include = query.GetType().GetMethod("Include", new[] { typeof(string) });
                    if (include != null)
                        query = (IQueryable)include.Invoke(query, new object[] { path.Trim().Replace('/', '.') });
                }
            }

            object result = query;
            if (options.TryGetValue("$select", out var select) && !string.IsNullOrWhiteSpace(select))
            {
                var paths = select.Split(',').Select(p => p.Trim()).ToList();
                result = query.Cast<object>().ToList().Select(item => paths.ToDictionary(p => p.Replace('/', '_'), p => ValueAt(item, p))).ToList();
            }

            if (inlineCount != null)
                return new QueryResult { Results = result is IQueryable q ? q.Cast<object>().ToList() : result, InlineCount = inlineCount };
            return result;
        }

        private static IQueryable Call(IQueryable query, string method, LambdaExpression lambda)
        {
            return query.Provider.CreateQuery(Expression.Call(typeof(Queryable), method, new[] { query.ElementType }, query.Expression, Expression.Quote(lambda)));
        }

        private static object ValueAt(object item, string path)
        {
            foreach (var name in path.Split('/'))
            {
                if (item == null)
                    return null;
                item = item.GetType().GetProperty(name)?.GetValue(item);
            }

            return item;
        }
    }

    /// <summary>Parses an OData v3 $filter into a LINQ expression over the parameter.</summary>
    internal class FilterParser
    {
        private readonly string _text;
        private int _pos;
        private readonly Dictionary<string, ParameterExpression> _scope = new Dictionary<string, ParameterExpression>();
        private readonly ParameterExpression _it;
        private readonly bool _nullSafe;

        public FilterParser(string text, ParameterExpression it, bool nullSafe)
        {
            _text = text;
            _it = it;
            _nullSafe = nullSafe;
        }

        public Expression Parse()
        {
            var result = ParseOr();
            SkipSpace();
            if (_pos < _text.Length)
                throw new FormatException("Unexpected text in $filter at " + _pos + ": " + _text.Substring(_pos));
            return ToBool(result);
        }

        private Expression ParseOr()
        {
            var left = ParseAnd();
            while (TryKeyword("or"))
                left = Expression.OrElse(ToBool(left), ToBool(ParseAnd()));
            return left;
        }

        private Expression ParseAnd()
        {
            var left = ParseNot();
            while (TryKeyword("and"))
                left = Expression.AndAlso(ToBool(left), ToBool(ParseNot()));
            return left;
        }

        /// <summary>
        /// Here not takes a whole comparison, so not A eq B reads as not (A eq B). OData ranks not
        /// with the unary operators, above the comparisons, so it reads as (not A) eq B.
        /// </summary>
        private Expression ParseNot()
        {
            if (TryKeyword("not"))
                return Expression.Not(ToBool(ParseNot()));
            return ParseComparison();
        }

        private static readonly string[] ComparisonOperators = { "eq", "ne", "gt", "ge", "lt", "le" };

        private Expression ParseComparison()
        {
            var left = ParseAdditive();
            foreach (var op in ComparisonOperators)
            {
                if (!TryKeyword(op))
                    continue;
                var right = ParseAdditive();
                Coerce(ref left, ref right);
                if (left.Type == typeof(string) && op != "eq" && op != "ne")
                {
                    left = Expression.Call(typeof(string).GetMethod("Compare", new[] { typeof(string), typeof(string) }), left, right);
                    right = Expression.Constant(0);
                }

                switch (op)
                {
                    case "eq": return Expression.Equal(left, right);
                    case "ne": return Expression.NotEqual(left, right);
                    case "gt": return Expression.GreaterThan(left, right);
                    case "ge": return Expression.GreaterThanOrEqual(left, right);
                    case "lt": return Expression.LessThan(left, right);
                    default: return Expression.LessThanOrEqual(left, right);
                }
            }

            return left;
        }

        private Expression ParseAdditive()
        {
            var left = ParseMultiplicative();
            while (true)
            {
                if (TryKeyword("add")) left = Arithmetic(left, ParseMultiplicative(), Expression.Add);
                else if (TryKeyword("sub")) left = Arithmetic(left, ParseMultiplicative(), Expression.Subtract);
                else return left;
            }
        }

        private Expression ParseMultiplicative()
        {
            var left = ParseUnary();
            while (true)
            {
                if (TryKeyword("mul")) left = Arithmetic(left, ParseUnary(), Expression.Multiply);
                else if (TryKeyword("div")) left = Arithmetic(left, ParseUnary(), Expression.Divide);
                else if (TryKeyword("mod")) left = Arithmetic(left, ParseUnary(), Expression.Modulo);
                else return left;
            }
        }

        private Expression Arithmetic(Expression left, Expression right, Func<Expression, Expression, BinaryExpression> make)
        {
            Coerce(ref left, ref right);
            return make(left, right);
        }

        private Expression ParseUnary()
        {
            SkipSpace();
            if (Peek() == '-' && !char.IsDigit(PeekAt(1)))
            {
                _pos++;
                return Expression.Negate(ParseUnary());
            }

            return ParsePrimary();
        }

        private Expression ParsePrimary()
        {
            SkipSpace();
            var c = Peek();
            if (c == '(')
            {
                _pos++;
                var inner = ParseOr();
                Expect(')');
                return inner;
            }

            if (c == '\'')
                return Expression.Constant(ReadQuoted());
            if (char.IsDigit(c) || c == '-')
                return ReadNumber();

            var name = ReadIdentifier();
            SkipSpace();
            if (Peek() == '\'' && (name == "datetime" || name == "datetimeoffset" || name == "guid" || name == "time" || name == "X" || name == "binary"))
                return TypedLiteral(name, ReadQuoted());
            switch (name)
            {
                case "true": return Expression.Constant(true);
                case "false": return Expression.Constant(false);
                case "null": return Expression.Constant(null);
            }

            if (Peek() == '(')
                return Function(name);
            return Member(name);
        }

        private Expression Member(string first)
        {
            Expression current = _scope.TryGetValue(first, out var variable) ? variable : (Expression)PropertyOf(_it, first);
            while (Peek() == '/')
            {
                _pos++;
                var name = ReadIdentifier();
                SkipSpace();
                if ((name == "any" || name == "all") && Peek() == '(')
                    return AnyAll(current, name);
                current = _nullSafe && !current.Type.IsValueType ? NullSafePropertyOf(current, name) : PropertyOf(current, name);
            }

            return current;
        }

        private Expression AnyAll(Expression collection, string method)
        {
            Expect('(');
            var elementType = collection.Type.GetInterfaces().Concat(new[] { collection.Type })
                .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
            SkipSpace();
            if (Peek() == ')')
            {
                _pos++;
                return Expression.Call(typeof(Enumerable), "Any", new[] { elementType }, collection);
            }

            var variableName = ReadIdentifier();
            Expect(':');
            var variable = Expression.Parameter(elementType, variableName);
            _scope[variableName] = variable;
            var body = ToBool(ParseOr());
            _scope.Remove(variableName);
            Expect(')');
            return Expression.Call(typeof(Enumerable), method == "any" ? "Any" : "All", new[] { elementType }, collection, Expression.Lambda(body, variable));
        }

        private Expression Function(string name)
        {
            Expect('(');
            var args = new List<Expression>();
            SkipSpace();
            if (Peek() != ')')
            {
                do
                    args.Add(ParseOr());
                while (TryChar(','));
            }

            Expect(')');
            switch (name)
            {
                case "substringof": return StringCall(args[1], "Contains", args[0]);
                case "startswith": return StringCall(args[0], "StartsWith", args[1]);
                case "endswith": return StringCall(args[0], "EndsWith", args[1]);
                case "indexof": return StringCall(args[0], "IndexOf", args[1]);
                case "tolower": return StringCall(args[0], "ToLower");
                case "toupper": return StringCall(args[0], "ToUpper");
                case "trim": return StringCall(args[0], "Trim");
                case "length": return Expression.Property(args[0], "Length");
                case "concat": return Expression.Call(typeof(string).GetMethod("Concat", new[] { typeof(string), typeof(string) }), args[0], args[1]);
                case "substring":
                    return args.Count == 2
                        ? Expression.Call(args[0], typeof(string).GetMethod("Substring", new[] { typeof(int) }), Expression.Convert(args[1], typeof(int)))
                        : Expression.Call(args[0], typeof(string).GetMethod("Substring", new[] { typeof(int), typeof(int) }), Expression.Convert(args[1], typeof(int)), Expression.Convert(args[2], typeof(int)));
                case "year": case "month": case "day": case "hour": case "minute": case "second":
                    var value = Nullable.GetUnderlyingType(args[0].Type) != null ? Expression.Property(args[0], "Value") : args[0];
                    return Expression.Property(value, char.ToUpperInvariant(name[0]) + name.Substring(1));
                case "round": case "floor": case "ceiling":
                    var number = args[0].Type == typeof(decimal) ? args[0] : Expression.Convert(args[0], typeof(double));
                    return Expression.Call(typeof(Math).GetMethod(char.ToUpperInvariant(name[0]) + name.Substring(1), new[] { number.Type }), number);
            }

            throw new NotSupportedException("$filter function not supported: " + name);
        }

        private static Expression StringCall(Expression target, string method, params Expression[] args)
        {
            return Expression.Call(target, typeof(string).GetMethod(method, args.Select(a => typeof(string)).ToArray()), args);
        }

        internal static Expression MemberPath(Expression root, string path)
        {
            return path.Split('/').Aggregate(root, PropertyOf);
        }

        /// <summary>target == null ? null : target.name, the value made nullable.</summary>
        private static Expression NullSafePropertyOf(Expression target, string name)
        {
            var property = PropertyOf(target, name);
            var type = property.Type.IsValueType && Nullable.GetUnderlyingType(property.Type) == null ? typeof(Nullable<>).MakeGenericType(property.Type) : property.Type;
            return Expression.Condition(Expression.Equal(target, Expression.Constant(null, target.Type)), Expression.Constant(null, type), Expression.Convert(property, type));
        }

        private static Expression PropertyOf(Expression target, string name)
        {
            // Property names match case-insensitively in this stub. Web API OData v3 resolves
            // property names in $filter and $orderby case-sensitively.
            var property = target.Type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            if (property == null)
                throw new FormatException("No property " + name + " on " + target.Type.Name);
            return Expression.Property(target, property);
        }

        private static Expression ToBool(Expression e)
        {
            return e.Type == typeof(bool?) ? Expression.Equal(e, Expression.Constant(true, typeof(bool?))) : e;
        }

        /// <summary>Brings both sides to one type: constants to the other side's type, else nullable and widened numbers.</summary>
        private static void Coerce(ref Expression left, ref Expression right)
        {
            if (left.Type == right.Type)
                return;
            if (right is ConstantExpression rc && TryConvert(rc.Value, left.Type, out var rv))
            {
                right = Expression.Constant(rv, left.Type);
                return;
            }

            if (left is ConstantExpression lc && TryConvert(lc.Value, right.Type, out var lv))
            {
                left = Expression.Constant(lv, right.Type);
                return;
            }

            var l = Nullable.GetUnderlyingType(left.Type) ?? left.Type;
            var r = Nullable.GetUnderlyingType(right.Type) ?? right.Type;
            if (l.IsEnum) l = Enum.GetUnderlyingType(l);
            if (r.IsEnum) r = Enum.GetUnderlyingType(r);
            var common = Wider(l, r);
            var nullable = Nullable.GetUnderlyingType(left.Type) != null || Nullable.GetUnderlyingType(right.Type) != null;
            var target = nullable && common.IsValueType ? typeof(Nullable<>).MakeGenericType(common) : common;
            if (left.Type != target) left = Expression.Convert(left, target);
            if (right.Type != target) right = Expression.Convert(right, target);
        }

        private static readonly Type[] NumericOrder = { typeof(byte), typeof(short), typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal) };

        private static Type Wider(Type a, Type b)
        {
            var ia = Array.IndexOf(NumericOrder, a);
            var ib = Array.IndexOf(NumericOrder, b);
            return ia >= ib ? a : b;
        }

        private static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null)
                return !type.IsValueType || underlying != type;
            try
            {
                if (underlying.IsEnum)
                    result = value is string s ? Enum.Parse(underlying, s, true) : Enum.ToObject(underlying, value);
                else if (underlying == typeof(DateTimeOffset) && value is DateTime dt)
                    result = new DateTimeOffset(dt);
                else if (underlying == typeof(DateTime) && value is DateTimeOffset dto)
                    result = dto.UtcDateTime;
                else if (underlying == typeof(Guid) && value is string g)
                    result = Guid.Parse(g);
                else if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying) && underlying != typeof(string) && !(value is string))
                    result = Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
                else if (underlying.IsInstanceOfType(value))
                    result = value;
                else
                    return false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static Expression TypedLiteral(string kind, string text)
        {
            switch (kind)
            {
                case "datetime": return Expression.Constant(DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal));
                case "datetimeoffset": return Expression.Constant(DateTimeOffset.Parse(text, CultureInfo.InvariantCulture));
                case "guid": return Expression.Constant(Guid.Parse(text));
                case "time": return Expression.Constant(System.Xml.XmlConvert.ToTimeSpan(text));
                // This stub keeps X'…' and binary'…' literals as the raw text string. In OData v3
                // these are hex-encoded binary values, not strings.
                default: return Expression.Constant(text);
            }
        }

        private Expression ReadNumber()
        {
            var start = _pos;
            if (Peek() == '-') _pos++;
            while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.' || _text[_pos] == 'E' || _text[_pos] == 'e' || ((_text[_pos] == '+' || _text[_pos] == '-') && (_text[_pos - 1] == 'E' || _text[_pos - 1] == 'e'))))
                _pos++;
            var number = _text.Substring(start, _pos - start);
            var suffix = _pos < _text.Length ? char.ToLowerInvariant(_text[_pos]) : '\0';
            switch (suffix)
            {
                case 'l': _pos++; return Expression.Constant(long.Parse(number, CultureInfo.InvariantCulture));
                case 'm': _pos++; return Expression.Constant(decimal.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture));
                case 'd': _pos++; return Expression.Constant(double.Parse(number, CultureInfo.InvariantCulture));
                case 'f': _pos++; return Expression.Constant(float.Parse(number, CultureInfo.InvariantCulture));
            }

            if (number.Contains('.') || number.Contains('E') || number.Contains('e'))
                return Expression.Constant(double.Parse(number, CultureInfo.InvariantCulture));
            return int.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)
                ? Expression.Constant(i)
                : (Expression)Expression.Constant(long.Parse(number, CultureInfo.InvariantCulture));
        }

        private string ReadQuoted()
        {
            Expect('\'');
            var value = new System.Text.StringBuilder();
            while (true)
            {
                if (_pos >= _text.Length)
                    throw new FormatException("Unterminated string in $filter");
                var c = _text[_pos++];
                if (c == '\'')
                {
                    if (Peek() != '\'')
                        break;
                    _pos++;
                }

                value.Append(c);
            }

            return value.ToString();
        }

        private string ReadIdentifier()
        {
            SkipSpace();
            var start = _pos;
            while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_' || _text[_pos] == '.'))
                _pos++;
            if (start == _pos)
                throw new FormatException("Expected a name in $filter at " + _pos);
            return _text.Substring(start, _pos - start);
        }

        private bool TryKeyword(string keyword)
        {
            SkipSpace();
            if (string.CompareOrdinal(_text, _pos, keyword, 0, keyword.Length) != 0)
                return false;
            var end = _pos + keyword.Length;
            if (end < _text.Length && (char.IsLetterOrDigit(_text[end]) || _text[end] == '_'))
                return false;
            _pos = end;
            return true;
        }

        private bool TryChar(char c)
        {
            SkipSpace();
            if (Peek() != c)
                return false;
            _pos++;
            return true;
        }

        private void Expect(char c)
        {
            if (!TryChar(c))
                throw new FormatException("Expected '" + c + "' in $filter at " + _pos);
        }

        private void SkipSpace()
        {
            while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
                _pos++;
        }

        private char Peek()
        {
            return _pos < _text.Length ? _text[_pos] : '\0';
        }

        private char PeekAt(int offset)
        {
            return _pos + offset < _text.Length ? _text[_pos + offset] : '\0';
        }
    }
}
