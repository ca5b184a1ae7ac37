// Stand-in for the ServiceStack.OrmLite.Sqlite package, which no registry serves: the SQLite dialect
// over Microsoft.Data.Sqlite. The program gives a bare file path as the connection string.
// Dates are stored as text "yyyy-MM-dd HH:mm:ss.FFFFFFF", which sorts and compares in date order.
using System;
using System.Data;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace ServiceStack.OrmLite.Sqlite
{
    public class SqliteOrmLiteDialectProvider : OrmLiteDialectProvider
    {
        static SqliteOrmLiteDialectProvider()
        {
            SQLitePCL.Batteries_V2.Init();
        }

        internal override IDbConnection CreateConnection(string connectionString)
        {
            if (!connectionString.Contains("="))
            {
                connectionString = new SqliteConnectionStringBuilder { DataSource = connectionString }.ToString();
            }
            return new SqliteConnection(connectionString);
        }

        internal override void OnOpened(IDbConnection connection)
        {
            // SQLite's own upper() changes only ASCII letters; string Contains compares upper(column)
            // with the upper-cased search text, so both sides are upper-cased the same .NET way.
            ((SqliteConnection)connection).CreateFunction("upper", (string text) => text?.ToUpperInvariant(), true);
        }

        internal override string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        internal override string LastInsertIdSql => "SELECT last_insert_rowid()";

        internal override string TableExistsSql => "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND lower(name) = lower(@p0)";

        internal override string ColumnExistsSql => "SELECT COUNT(*) FROM pragma_table_info(@p0) WHERE lower(name) = lower(@p1)";

        internal override string AutoIncrementKeyDefinition(FieldDefinition field)
        {
            return "INTEGER PRIMARY KEY AUTOINCREMENT";
        }

        internal override string DateTimeType => "DATETIME";

        internal override string BoolType => "INTEGER";

        internal override string IntType => "INTEGER";

        internal override string LongType => "INTEGER";

        internal override string DoubleType => "REAL";

        internal override string FloatType => "REAL";

        internal override object DateTimeValue(DateTime value)
        {
            return value.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
        }

        internal override object DecimalValue(decimal value)
        {
            // Microsoft.Data.Sqlite would bind a decimal as text; a number keeps arithmetic and
            // comparisons numeric.
            return (double)value;
        }

        internal override string Paging(int? offset, int? rows)
        {
            if (!offset.HasValue && !rows.HasValue)
            {
                return "";
            }
            var sql = " LIMIT " + (rows ?? -1).ToString(CultureInfo.InvariantCulture);
            if (offset.HasValue)
            {
                sql += " OFFSET " + offset.Value.ToString(CultureInfo.InvariantCulture);
            }
            return sql;
        }
    }
}
