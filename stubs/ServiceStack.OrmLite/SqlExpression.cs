// Stand-in for the ServiceStack.OrmLite package, which no registry serves: the query that From<T>()
// starts. It is changed in place (And, OrderBy, Skip, Take and Select change this very object and
// return it), as the callers rely on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

namespace ServiceStack.OrmLite
{
    public class SqlExpression<T>
    {
        private readonly List<string> conditions = new List<string>();
        private string orderBy;
        private List<FieldDefinition> selectFields;

        internal SqlExpression(OrmLiteDialectProvider dialect)
        {
            Dialect = dialect;
            ModelDef = typeof(T).GetModelDefinition();
            Values = new List<object>();
        }

        internal OrmLiteDialectProvider Dialect { get; }

        internal ModelDefinition ModelDef { get; }

        /// <summary>Parameter values @p0, @p1, ... of the conditions.</summary>
        internal List<object> Values { get; }

        internal int? Offset { get; private set; }

        internal int? Rows { get; private set; }

        /// <summary>Clears the filter.</summary>
        public SqlExpression<T> Where()
        {
            conditions.Clear();
            Values.Clear();
            return this;
        }

        public SqlExpression<T> Where(Expression<Func<T, bool>> predicate)
        {
            return And(predicate);
        }

        public SqlExpression<T> And(Expression<Func<T, bool>> predicate)
        {
            conditions.Add(new PredicateTranslator(Dialect, ModelDef, Values).Translate(predicate));
            return this;
        }

        /// <summary>Filters on the primary key.</summary>
        internal SqlExpression<T> WhereKey(object id)
        {
            var key = ModelDef.PrimaryKey;
            Values.Add(key.ToDbValue(id, Dialect));
            conditions.Add(Dialect.Quote(key.FieldName) + " = @p" + (Values.Count - 1).ToString(CultureInfo.InvariantCulture));
            return this;
        }

        public SqlExpression<T> OrderBy(Expression<Func<T, object>> keySelector)
        {
            orderBy = Dialect.Quote(PredicateTranslator.Fields(ModelDef, keySelector).Single().FieldName);
            return this;
        }

        public SqlExpression<T> OrderByDescending(Expression<Func<T, object>> keySelector)
        {
            orderBy = Dialect.Quote(PredicateTranslator.Fields(ModelDef, keySelector).Single().FieldName) + " DESC";
            return this;
        }

        public SqlExpression<T> Skip(int skip)
        {
            Offset = skip;
            return this;
        }

        public SqlExpression<T> Take(int take)
        {
            Rows = take;
            return this;
        }

        /// <summary>Reads only the named columns, e.g. e => new { e.Quantity, e.ItemId }.</summary>
        public SqlExpression<T> Select(Expression<Func<T, object>> fields)
        {
            selectFields = PredicateTranslator.Fields(ModelDef, fields);
            return this;
        }

        internal string WhereClause
        {
            get { return conditions.Count == 0 ? "" : " WHERE " + string.Join(" AND ", conditions.Select(c => "(" + c + ")")); }
        }

        internal string ToSelectStatement()
        {
            var fields = selectFields ?? ModelDef.FieldDefinitions;
            return "SELECT " + string.Join(", ", fields.Select(f => Dialect.Quote(f.FieldName)))
                + " FROM " + Dialect.Quote(ModelDef.Name) + WhereClause
                + (orderBy == null ? "" : " ORDER BY " + orderBy)
                + Dialect.Paging(Offset, Rows);
        }

        /// <summary>Counts the rows the filter matches; order and paging do not change the count.</summary>
        internal string ToCountStatement()
        {
            return "SELECT COUNT(*) FROM " + Dialect.Quote(ModelDef.Name) + WhereClause;
        }
    }

    /// <summary>
    /// Turns the predicate shapes the program writes into SQL: ==, !=, &lt;, &lt;=, &gt;, &gt;=
    /// between a column and a captured value or another column, &amp;&amp;, ||, !, a bare bool
    /// column, and string Contains (case-insensitive; a NULL column does not match).
    /// </summary>
    internal sealed class PredicateTranslator
    {
        private readonly OrmLiteDialectProvider dialect;
        private readonly ModelDefinition modelDef;
        private readonly List<object> values;
        private ParameterExpression row;

        internal PredicateTranslator(OrmLiteDialectProvider dialect, ModelDefinition modelDef, List<object> values)
        {
            this.dialect = dialect;
            this.modelDef = modelDef;
            this.values = values;
        }

        internal string Translate(LambdaExpression predicate)
        {
            row = predicate.Parameters[0];
            return Condition(predicate.Body);
        }

        private string Condition(Expression e)
        {
            switch (e.NodeType)
            {
                case ExpressionType.AndAlso:
                case ExpressionType.OrElse:
                    var logical = (BinaryExpression)e;
                    return "(" + Condition(logical.Left) + (e.NodeType == ExpressionType.AndAlso ? " AND " : " OR ") + Condition(logical.Right) + ")";
                case ExpressionType.Not:
                    return "NOT (" + Condition(((UnaryExpression)e).Operand) + ")";
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                case ExpressionType.LessThan:
                case ExpressionType.LessThanOrEqual:
                case ExpressionType.GreaterThan:
                case ExpressionType.GreaterThanOrEqual:
                    return Comparison((BinaryExpression)e);
                // Of all method calls, this stub turns only string Contains on a column into SQL.
                // OrmLite also translates StartsWith, EndsWith and a collection's Contains (as
                // IN). Any other call falls through below: if it reads the row, it throws
                // NotSupportedException, and otherwise it is evaluated to a constant condition.
                case ExpressionType.Call:
                    var call = (MethodCallExpression)e;
                    if (call.Method.DeclaringType == typeof(string) && call.Method.Name == "Contains" && call.Arguments.Count == 1
                        && Column(call.Object) != null && !UsesRow(call.Arguments[0]))
                    {
                        var text = Convert.ToString(Evaluate(call.Arguments[0]), CultureInfo.InvariantCulture) ?? "";
                        var pattern = "%" + text.ToUpperInvariant().Replace("^", "^^").Replace("%", "^%").Replace("_", "^_") + "%";
                        return "upper(" + dialect.Quote(Column(call.Object).FieldName) + ") LIKE " + Parameter(pattern) + " ESCAPE '^'";
                    }
                    break;
            }
            var column = Column(e);
            if (column != null)
            {
                // A bare bool column, e.g. c => c.IsEnabled.
                return dialect.Quote(column.FieldName) + " = 1";
            }
            if (!UsesRow(e))
            {
                return (bool)Evaluate(e) ? "1 = 1" : "1 = 0";
            }
            throw new NotSupportedException("This predicate cannot be turned into SQL: " + e);
        }

        private string Comparison(BinaryExpression e)
        {
            var left = Column(e.Left);
            var right = Column(e.Right);
            var op = Operator(e.NodeType);
            if (left != null && right != null)
            {
                return dialect.Quote(left.FieldName) + " " + op + " " + dialect.Quote(right.FieldName);
            }
            if (left == null && right == null)
            {
                if (!UsesRow(e))
                {
                    return (bool)Evaluate(e) ? "1 = 1" : "1 = 0";
                }
                throw new NotSupportedException("This comparison cannot be turned into SQL: " + e);
            }
            var column = left ?? right;
            var valueExpression = left != null ? e.Right : e.Left;
            if (UsesRow(valueExpression))
            {
                throw new NotSupportedException("This comparison cannot be turned into SQL: " + e);
            }
            if (left == null)
            {
                // value < column is column > value.
                op = Operator(Mirror(e.NodeType));
            }
            var value = Evaluate(valueExpression);
            if (value == null)
            {
                // As in C#: only == and != are true or false against null.
                if (e.NodeType == ExpressionType.Equal)
                {
                    return dialect.Quote(column.FieldName) + " IS NULL";
                }
                if (e.NodeType == ExpressionType.NotEqual)
                {
                    return dialect.Quote(column.FieldName) + " IS NOT NULL";
                }
                return "1 = 0";
            }
            return dialect.Quote(column.FieldName) + " " + op + " " + Parameter(column.ToDbValue(value, dialect));
        }

        private string Parameter(object value)
        {
            values.Add(value);
            return "@p" + (values.Count - 1).ToString(CultureInfo.InvariantCulture);
        }

        private static string Operator(ExpressionType type)
        {
            switch (type)
            {
                case ExpressionType.Equal: return "=";
                case ExpressionType.NotEqual: return "<>";
                case ExpressionType.LessThan: return "<";
                case ExpressionType.LessThanOrEqual: return "<=";
                case ExpressionType.GreaterThan: return ">";
                default: return ">=";
            }
        }

        private static ExpressionType Mirror(ExpressionType type)
        {
            switch (type)
            {
                case ExpressionType.LessThan: return ExpressionType.GreaterThan;
                case ExpressionType.LessThanOrEqual: return ExpressionType.GreaterThanOrEqual;
                case ExpressionType.GreaterThan: return ExpressionType.LessThan;
                case ExpressionType.GreaterThanOrEqual: return ExpressionType.LessThanOrEqual;
                default: return type;
            }
        }

        /// <summary>The column that e reads from the row (through conversions), or null.</summary>
        private FieldDefinition Column(Expression e)
        {
            e = StripConvert(e);
            var member = e as MemberExpression;
            if (member == null)
            {
                return null;
            }
            if (member.Member.Name == "Value" && Nullable.GetUnderlyingType(member.Member.DeclaringType) != null)
            {
                return Column(member.Expression);
            }
            if (StripConvert(member.Expression) != row)
            {
                return null;
            }
            var field = modelDef.GetField(member.Member.Name);
            if (field == null)
            {
                throw new NotSupportedException(modelDef.Name + "." + member.Member.Name + " is not a column.");
            }
            return field;
        }

        private static Expression StripConvert(Expression e)
        {
            while (e != null && (e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.ConvertChecked || e.NodeType == ExpressionType.Quote))
            {
                e = ((UnaryExpression)e).Operand;
            }
            return e;
        }

        private bool UsesRow(Expression e)
        {
            var finder = new ParameterFinder(row);
            finder.Visit(e);
            return finder.Found;
        }

        /// <summary>The value of a captured expression (locals, fields, properties, constants).</summary>
        internal static object Evaluate(Expression e)
        {
            var constant = e as ConstantExpression;
            if (constant != null)
            {
                return constant.Value;
            }
            var member = e as MemberExpression;
            if (member != null && (member.Expression == null || member.Expression is ConstantExpression || member.Expression is MemberExpression))
            {
                var target = member.Expression == null ? null : Evaluate(member.Expression);
                var field = member.Member as System.Reflection.FieldInfo;
                if (field != null)
                {
                    return field.GetValue(target);
                }
                return ((System.Reflection.PropertyInfo)member.Member).GetValue(target, null);
            }
            if ((e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.ConvertChecked) && ((UnaryExpression)e).Method == null)
            {
                // The column's type decides how the value is written, so the value itself is enough.
                var operandValue = Evaluate(((UnaryExpression)e).Operand);
                var targetType = Nullable.GetUnderlyingType(e.Type) ?? e.Type;
                if (operandValue == null || targetType.IsInstanceOfType(operandValue) || targetType.IsEnum || operandValue.GetType().IsEnum)
                {
                    return operandValue;
                }
                return Convert.ChangeType(operandValue, targetType, CultureInfo.InvariantCulture);
            }
            return Expression.Lambda<Func<object>>(Expression.Convert(e, typeof(object))).Compile()();
        }

        /// <summary>
        /// The columns a field selector names: x => x.A, x => (object)x.A, or x => new { x.A, x.B }.
        /// </summary>
        internal static List<FieldDefinition> Fields(ModelDefinition modelDef, LambdaExpression selector)
        {
            var translator = new PredicateTranslator(null, modelDef, null) { row = selector.Parameters[0] };
            var body = StripConvert(selector.Body);
            var members = body is NewExpression ? ((NewExpression)body).Arguments : (IEnumerable<Expression>)new[] { body };
            return members.Select(m =>
            {
                var field = translator.Column(m);
                if (field == null)
                {
                    throw new NotSupportedException("Not a column of " + modelDef.Name + ": " + m);
                }
                return field;
            }).ToList();
        }

        private sealed class ParameterFinder : ExpressionVisitor
        {
            private readonly ParameterExpression parameter;

            internal ParameterFinder(ParameterExpression parameter)
            {
                this.parameter = parameter;
            }

            internal bool Found { get; private set; }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                if (node == parameter)
                {
                    Found = true;
                }
                return node;
            }
        }
    }
}
