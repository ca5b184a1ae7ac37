// Stand-in for the ServiceStack.OrmLite package, which no registry serves: what differs between
// SQLite and MySQL (connection, quoting, column types, identity, paging, schema look-ups).
using System;
using System.Data;
using System.Globalization;

namespace ServiceStack.OrmLite
{
    public abstract class OrmLiteDialectProvider
    {
        internal abstract IDbConnection CreateConnection(string connectionString);

        /// <summary>Runs once on every newly opened connection.</summary>
        internal virtual void OnOpened(IDbConnection connection)
        {
        }

        internal abstract string Quote(string name);

        /// <summary>The id given by the last INSERT on this connection.</summary>
        internal abstract string LastInsertIdSql { get; }

        internal abstract string TableExistsSql { get; }

        /// <summary>Column names of a table, table name as @p0.</summary>
        internal abstract string ColumnExistsSql { get; }

        internal abstract string AutoIncrementKeyDefinition(FieldDefinition field);

        internal abstract string DateTimeType { get; }

        internal abstract string BoolType { get; }

        internal abstract string IntType { get; }

        internal abstract string LongType { get; }

        internal abstract string DoubleType { get; }

        internal abstract string FloatType { get; }

        internal abstract object DateTimeValue(DateTime value);

        internal virtual object DecimalValue(decimal value)
        {
            return value;
        }

        /// <summary>LIMIT/OFFSET clause (with its leading space), or "" when neither is set.</summary>
        internal abstract string Paging(int? offset, int? rows);

        /// <summary>Whether a DEFAULT may stand on a column of this SQL type.</summary>
        internal virtual bool AllowsDefault(string columnType)
        {
            return true;
        }

        internal string ColumnType(FieldDefinition field)
        {
            if (field.CustomFieldDefinition != null)
            {
                return field.CustomFieldDefinition;
            }
            var type = field.ValueType;
            if (type == typeof(string) || (type.IsEnum && !field.EnumAsInt))
            {
                return "VARCHAR(" + (field.FieldLength ?? 255).ToString(CultureInfo.InvariantCulture) + ")";
            }
            if (type == typeof(int) || type == typeof(short) || type == typeof(byte) || type.IsEnum)
            {
                return IntType;
            }
            if (type == typeof(long))
            {
                return LongType;
            }
            if (type == typeof(bool))
            {
                return BoolType;
            }
            if (type == typeof(double))
            {
                return DoubleType;
            }
            if (type == typeof(float))
            {
                return FloatType;
            }
            if (type == typeof(decimal))
            {
                return "DECIMAL(18,6)";
            }
            return DateTimeType;
        }

        /// <summary>The column as it stands in CREATE TABLE and ALTER TABLE ... ADD COLUMN.</summary>
        internal string ColumnDefinition(FieldDefinition field)
        {
            if (field.IsPrimaryKey && field.AutoIncrement)
            {
                return Quote(field.FieldName) + " " + AutoIncrementKeyDefinition(field);
            }
            var columnType = ColumnType(field);
            var sql = Quote(field.FieldName) + " " + columnType;
            if (field.IsPrimaryKey)
            {
                sql += " PRIMARY KEY";
            }
            else if (field.IsRequired)
            {
                sql += " NOT NULL";
            }
            if (field.HasDefault && AllowsDefault(columnType))
            {
                sql += " DEFAULT " + field.DefaultValue;
            }
            return sql;
        }
    }
}
