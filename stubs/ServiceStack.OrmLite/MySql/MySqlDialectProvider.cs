// Stand-in for the ServiceStack.OrmLite.MySql package, which no registry serves: the MySQL (and
// MariaDB) dialect over MySqlConnector, given a MySQL connection string.
using System;
using System.Data;
using System.Globalization;
using MySqlConnector;

namespace ServiceStack.OrmLite.MySql
{
    public class MySqlDialectProvider : OrmLiteDialectProvider
    {
        internal override IDbConnection CreateConnection(string connectionString)
        {
            return new MySqlConnection(connectionString);
        }

        internal override string Quote(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }

        internal override string LastInsertIdSql => "SELECT LAST_INSERT_ID()";

        internal override string TableExistsSql => "SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @p0";

        internal override string ColumnExistsSql => "SELECT COUNT(*) FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @p0 AND COLUMN_NAME = @p1";

        internal override string AutoIncrementKeyDefinition(FieldDefinition field)
        {
            return (field.ValueType == typeof(long) ? "BIGINT" : "INT") + " PRIMARY KEY AUTO_INCREMENT";
        }

        internal override string DateTimeType => "DATETIME(6)";

        internal override string BoolType => "TINYINT(1)";

        internal override string IntType => "INT";

        internal override string LongType => "BIGINT";

        internal override string DoubleType => "DOUBLE";

        internal override string FloatType => "FLOAT";

        internal override object DateTimeValue(DateTime value)
        {
            return value;
        }

        internal override string Paging(int? offset, int? rows)
        {
            if (!offset.HasValue && !rows.HasValue)
            {
                return "";
            }
            // MySQL has no OFFSET without a row count; the largest count stands for "all".
            return " LIMIT " + (offset ?? 0).ToString(CultureInfo.InvariantCulture) + ", "
                + (rows.HasValue ? rows.Value.ToString(CultureInfo.InvariantCulture) : "18446744073709551615");
        }

        internal override bool AllowsDefault(string columnType)
        {
            // MySQL refuses a DEFAULT on TEXT and BLOB columns (e.g. Store.Logo, MEDIUMTEXT).
            var type = columnType.ToUpperInvariant();
            return !type.Contains("TEXT") && !type.Contains("BLOB");
        }
    }
}
