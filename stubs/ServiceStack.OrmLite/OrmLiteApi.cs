// Stand-in for the ServiceStack.OrmLite package, which no registry serves: the IDbConnection
// extension methods the program calls, with the argument shapes it uses. Rows are read through
// Dapper and set on the model by property name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

namespace ServiceStack.OrmLite
{
    public static class OrmLiteApi
    {
        // ----- reading -----

        public static SqlExpression<T> From<T>(this IDbConnection db)
        {
            return new SqlExpression<T>(OrmLiteConnection.Of(db).Dialect);
        }

        public static List<T> Select<T>(this IDbConnection db)
        {
            return db.Select(db.From<T>());
        }

        public static List<T> Select<T>(this IDbConnection db, Expression<Func<T, bool>> predicate)
        {
            return db.Select(db.From<T>().Where(predicate));
        }

        public static List<T> Select<T>(this IDbConnection db, SqlExpression<T> expression)
        {
            var connection = OrmLiteConnection.Of(db);
            return connection.Query(expression.ToSelectStatement(), expression.Values)
                .Select(row => (T)Map(expression.ModelDef, row))
                .ToList();
        }

        /// <summary>Like Select, with the [Reference] lists filled.</summary>
        public static List<T> LoadSelect<T>(this IDbConnection db)
        {
            return db.LoadSelect(db.From<T>());
        }

        public static List<T> LoadSelect<T>(this IDbConnection db, Expression<Func<T, bool>> predicate)
        {
            return db.LoadSelect(db.From<T>().Where(predicate));
        }

        public static List<T> LoadSelect<T>(this IDbConnection db, SqlExpression<T> expression)
        {
            var rows = db.Select(expression);
            LoadReferences(OrmLiteConnection.Of(db), expression.ModelDef, rows);
            return rows;
        }

        /// <summary>The first matching row, or null.</summary>
        public static T Single<T>(this IDbConnection db, Expression<Func<T, bool>> predicate)
        {
            return db.Select(db.From<T>().Where(predicate).Take(1)).FirstOrDefault();
        }

        /// <summary>The row with this primary key, or null.</summary>
        public static T SingleById<T>(this IDbConnection db, object idValue)
        {
            var expression = ById<T>(db, idValue);
            return db.Select(expression).FirstOrDefault();
        }

        public static T LoadSingleById<T>(this IDbConnection db, object idValue)
        {
            var expression = ById<T>(db, idValue);
            return db.LoadSelect(expression).FirstOrDefault();
        }

        public static long Count<T>(this IDbConnection db)
        {
            return db.Count(db.From<T>());
        }

        public static long Count<T>(this IDbConnection db, Expression<Func<T, bool>> predicate)
        {
            return db.Count(db.From<T>().Where(predicate));
        }

        public static long Count<T>(this IDbConnection db, SqlExpression<T> expression)
        {
            return Convert.ToInt64(OrmLiteConnection.Of(db).Scalar(expression.ToCountStatement(), expression.Values), CultureInfo.InvariantCulture);
        }

        // ----- writing -----

        /// <summary>
        /// Inserts the row, leaving out the [AutoIncrement] key and the null values of columns that
        /// have a DEFAULT. Returns the new id when selectIdentity is true, otherwise the number of
        /// rows inserted. The object's key is not changed.
        /// </summary>
        public static long Insert<T>(this IDbConnection db, T obj, bool selectIdentity = false)
        {
            return Insert(OrmLiteConnection.Of(db), obj, selectIdentity, false);
        }

        /// <summary>One Insert per element, all in one transaction.</summary>
        public static void InsertAll<T>(this IDbConnection db, IEnumerable<T> objs)
        {
            var connection = OrmLiteConnection.Of(db);
            var transaction = connection.Transaction == null ? connection.Begin(null) : null;
            try
            {
                foreach (var obj in objs)
                {
                    Insert(connection, obj, false, false);
                }
                transaction?.Commit();
            }
            finally
            {
                transaction?.Dispose();
            }
        }

        /// <summary>
        /// Inserts the row when its key is unset or not in the table (an unset [AutoIncrement] key
        /// then gets the new id), otherwise updates it. True when a row was inserted.
        /// </summary>
        public static bool Save<T>(this IDbConnection db, T obj)
        {
            var connection = OrmLiteConnection.Of(db);
            var modelDef = typeof(T).GetModelDefinition();
            var key = modelDef.PrimaryKey;
            var id = key.GetValue(obj);
            var keyUnset = id == null || (key.ValueType.IsValueType && id.Equals(Activator.CreateInstance(key.ValueType)));
            if (!keyUnset && db.Count(ById<T>(db, id)) > 0)
            {
                db.Update(obj);
                return false;
            }
            if (keyUnset && key.AutoIncrement)
            {
                var newId = Insert(connection, obj, true, false);
                key.SetValue(obj, Convert.ChangeType(newId, key.ValueType, CultureInfo.InvariantCulture));
            }
            else
            {
                Insert(connection, obj, false, true);
            }
            return true;
        }

        /// <summary>Writes every column of the row that has the object's key.</summary>
        public static int Update<T>(this IDbConnection db, T obj)
        {
            var connection = OrmLiteConnection.Of(db);
            var modelDef = typeof(T).GetModelDefinition();
            var values = new List<object>();
            var set = modelDef.FieldDefinitions.Where(f => !f.IsPrimaryKey)
                .Select(f => Assignment(connection, f, f.ToDbValue(f.GetValue(obj), connection.Dialect), values))
                .ToList();
            values.Add(modelDef.PrimaryKey.ToDbValue(modelDef.PrimaryKey.GetValue(obj), connection.Dialect));
            var sql = "UPDATE " + connection.Dialect.Quote(modelDef.Name) + " SET " + string.Join(", ", set)
                + " WHERE " + connection.Dialect.Quote(modelDef.PrimaryKey.FieldName) + " = @p" + (values.Count - 1).ToString(CultureInfo.InvariantCulture);
            return connection.Execute(sql, values);
        }

        /// <summary>
        /// Writes only the columns that onlyFields names (x => x.A or x => new { x.A, x.B }), taking
        /// their values from model, on the rows matching where.
        /// </summary>
        public static int UpdateOnly<T>(this IDbConnection db, T model, Expression<Func<T, object>> onlyFields, Expression<Func<T, bool>> where)
        {
            var connection = OrmLiteConnection.Of(db);
            var expression = db.From<T>().Where(where);
            var set = PredicateTranslator.Fields(expression.ModelDef, onlyFields)
                .Select(f => Assignment(connection, f, f.ToDbValue(f.GetValue(model), connection.Dialect), expression.Values))
                .ToList();
            var sql = "UPDATE " + connection.Dialect.Quote(expression.ModelDef.Name) + " SET " + string.Join(", ", set) + expression.WhereClause;
            return connection.Execute(sql, expression.Values);
        }

        /// <summary>
        /// Adds the given values to the columns (() => new Item { Quantity = delta }; a negative
        /// delta subtracts) on the rows matching where.
        /// </summary>
        public static int UpdateAdd<T>(this IDbConnection db, Expression<Func<T>> updateFields, Expression<Func<T, bool>> where)
        {
            var connection = OrmLiteConnection.Of(db);
            var expression = db.From<T>().Where(where);
            var init = updateFields.Body as MemberInitExpression;
            if (init == null)
            {
                throw new NotSupportedException("UpdateAdd takes () => new T { Column = value, ... }.");
            }
            var set = new List<string>();
            foreach (MemberAssignment binding in init.Bindings)
            {
                var field = expression.ModelDef.GetField(binding.Member.Name);
                if (field == null || !IsNumber(field))
                {
                    throw new NotSupportedException("UpdateAdd adds only to number columns: " + binding.Member.Name);
                }
                var value = field.ToDbValue(PredicateTranslator.Evaluate(binding.Expression), connection.Dialect);
                var column = connection.Dialect.Quote(field.FieldName);
                expression.Values.Add(value);
                set.Add(column + " = " + column + " + @p" + (expression.Values.Count - 1).ToString(CultureInfo.InvariantCulture));
            }
            var sql = "UPDATE " + connection.Dialect.Quote(expression.ModelDef.Name) + " SET " + string.Join(", ", set) + expression.WhereClause;
            return connection.Execute(sql, expression.Values);
        }

        public static int Delete<T>(this IDbConnection db, Expression<Func<T, bool>> where)
        {
            var connection = OrmLiteConnection.Of(db);
            var expression = db.From<T>().Where(where);
            return connection.Execute("DELETE FROM " + connection.Dialect.Quote(expression.ModelDef.Name) + expression.WhereClause, expression.Values);
        }

        public static int DeleteById<T>(this IDbConnection db, object id)
        {
            var connection = OrmLiteConnection.Of(db);
            var expression = ById<T>(db, id);
            return connection.Execute("DELETE FROM " + connection.Dialect.Quote(expression.ModelDef.Name) + expression.WhereClause, expression.Values);
        }

        /// <summary>
        /// Begins a transaction that every later call on this connection joins; Commit ends it and
        /// Dispose without Commit rolls it back.
        /// </summary>
        public static IDbTransaction OpenTransaction(this IDbConnection db)
        {
            return OrmLiteConnection.Of(db).Begin(null);
        }

        // ----- helpers -----

        private static long Insert<T>(OrmLiteConnection connection, T obj, bool selectIdentity, bool withKey)
        {
            var modelDef = typeof(T).GetModelDefinition();
            var columns = new List<string>();
            var values = new List<object>();
            foreach (var field in modelDef.FieldDefinitions)
            {
                if (field.AutoIncrement && !(withKey && field.IsPrimaryKey))
                {
                    continue;
                }
                var value = field.GetValue(obj);
                if (value == null && field.HasDefault)
                {
                    continue;
                }
                columns.Add(connection.Dialect.Quote(field.FieldName));
                values.Add(field.ToDbValue(value, connection.Dialect));
            }
            var sql = "INSERT INTO " + connection.Dialect.Quote(modelDef.Name) + " (" + string.Join(", ", columns) + ") VALUES ("
                + string.Join(", ", values.Select((v, i) => "@p" + i.ToString(CultureInfo.InvariantCulture))) + ")";
            long inserted = connection.Execute(sql, values);
            return selectIdentity
                ? Convert.ToInt64(connection.Scalar(connection.Dialect.LastInsertIdSql), CultureInfo.InvariantCulture)
                : inserted;
        }

        private static string Assignment(OrmLiteConnection connection, FieldDefinition field, object value, List<object> values)
        {
            values.Add(value);
            return connection.Dialect.Quote(field.FieldName) + " = @p" + (values.Count - 1).ToString(CultureInfo.InvariantCulture);
        }

        private static bool IsNumber(FieldDefinition field)
        {
            var type = field.ValueType;
            return type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte)
                || type == typeof(double) || type == typeof(float) || type == typeof(decimal);
        }

        private static SqlExpression<T> ById<T>(IDbConnection db, object id)
        {
            return db.From<T>().WhereKey(id).Take(1);
        }

        private static object Map(ModelDefinition modelDef, IDictionary<string, object> row)
        {
            var obj = Activator.CreateInstance(modelDef.ModelType);
            foreach (var column in row)
            {
                var field = modelDef.GetField(column.Key);
                if (field == null)
                {
                    continue;
                }
                var value = field.FromDbValue(column.Value);
                // A NULL in a column of a non-nullable property keeps the property's own value.
                if (value != null || !field.FieldType.IsValueType || Nullable.GetUnderlyingType(field.FieldType) != null)
                {
                    field.SetValue(obj, value);
                }
            }
            return obj;
        }

        /// <summary>
        /// Fills each [Reference] List&lt;Child&gt; of the parents with the Child rows whose
        /// {Parent}Id column holds the parent's key (an empty list when there are none).
        /// </summary>
        private static void LoadReferences<T>(OrmLiteConnection connection, ModelDefinition modelDef, List<T> parents)
        {
            if (parents.Count == 0)
            {
                return;
            }
            foreach (var reference in modelDef.References)
            {
                var listType = reference.PropertyType;
                // Only [Reference] properties of a generic list type are loaded here, and any
                // other [Reference] property is left as it was. OrmLite's LoadSelect also fills a
                // [Reference] that holds a single object.
                if (!listType.IsGenericType || !typeof(IList).IsAssignableFrom(listType))
                {
                    continue;
                }
                var childDef = listType.GetGenericArguments()[0].GetModelDefinition();
                var foreignKey = childDef.GetField(modelDef.Name + "Id");
                if (foreignKey == null)
                {
                    throw new InvalidOperationException(childDef.Name + " has no " + modelDef.Name + "Id column for " + modelDef.Name + "." + reference.Name + ".");
                }

                var childrenByParent = new Dictionary<string, IList>();
                var ids = parents.Select(p => modelDef.PrimaryKey.GetValue(p)).Distinct().ToList();
                // A few hundred keys per statement keeps within the databases' parameter limits.
                for (int start = 0; start < ids.Count; start += 500)
                {
                    var chunk = ids.Skip(start).Take(500).ToList();
                    var values = chunk.Select(id => foreignKey.ToDbValue(id, connection.Dialect)).ToList();
                    var sql = "SELECT " + string.Join(", ", childDef.FieldDefinitions.Select(f => connection.Dialect.Quote(f.FieldName)))
                        + " FROM " + connection.Dialect.Quote(childDef.Name)
                        + " WHERE " + connection.Dialect.Quote(foreignKey.FieldName) + " IN ("
                        + string.Join(", ", values.Select((v, i) => "@p" + i.ToString(CultureInfo.InvariantCulture))) + ")"
                        + " ORDER BY " + connection.Dialect.Quote(childDef.PrimaryKey.FieldName);
                    foreach (var row in connection.Query(sql, values))
                    {
                        var child = Map(childDef, row);
                        var parentKey = Convert.ToString(foreignKey.GetValue(child), CultureInfo.InvariantCulture);
                        IList list;
                        if (!childrenByParent.TryGetValue(parentKey, out list))
                        {
                            list = (IList)Activator.CreateInstance(listType);
                            childrenByParent.Add(parentKey, list);
                        }
                        list.Add(child);
                    }
                }
                foreach (var parent in parents)
                {
                    IList list;
                    var parentKey = Convert.ToString(modelDef.PrimaryKey.GetValue(parent), CultureInfo.InvariantCulture);
                    reference.SetValue(parent, childrenByParent.TryGetValue(parentKey, out list) ? list : (IList)Activator.CreateInstance(listType), null);
                }
            }
        }
    }
}
