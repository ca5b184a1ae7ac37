// Stand-in for the ServiceStack.OrmLite package, which no registry serves: the schema calls that
// Helper/DatabaseHelper.cs makes to create tables (with their [Index] indexes) and to add the
// columns a model gained to a table made earlier.
using System;
using System.Data;
using System.Globalization;
using System.Linq;

namespace ServiceStack.OrmLite
{
    public static class OrmLiteSchemaApi
    {
        public static bool TableExists(this IDbConnection db, string tableName)
        {
            var connection = OrmLiteConnection.Of(db);
            return Convert.ToInt64(connection.Scalar(connection.Dialect.TableExistsSql, new object[] { tableName }), CultureInfo.InvariantCulture) > 0;
        }

        public static bool ColumnExists(this IDbConnection db, string columnName, string tableName)
        {
            var connection = OrmLiteConnection.Of(db);
            return Convert.ToInt64(connection.Scalar(connection.Dialect.ColumnExistsSql, new object[] { tableName, columnName }), CultureInfo.InvariantCulture) > 0;
        }

        /// <summary>
        /// Creates the model's table with its indexes; an existing table is dropped first when
        /// overwrite is true and left as it is otherwise.
        /// </summary>
        public static void CreateTable(this IDbConnection db, bool overwrite, Type modelType)
        {
            var connection = OrmLiteConnection.Of(db);
            var dialect = connection.Dialect;
            var modelDef = modelType.GetModelDefinition();
            if (db.TableExists(modelDef.Name))
            {
                if (!overwrite)
                {
                    return;
                }
                connection.Execute("DROP TABLE " + dialect.Quote(modelDef.Name));
            }
            connection.Execute("CREATE TABLE " + dialect.Quote(modelDef.Name) + " ("
                + string.Join(", ", modelDef.FieldDefinitions.Select(dialect.ColumnDefinition)) + ")");
            foreach (var field in modelDef.FieldDefinitions.Where(f => f.IsIndexed))
            {
                var indexName = ((field.IsUnique ? "uidx_" : "idx_") + modelDef.Name + "_" + field.FieldName).ToLowerInvariant();
                connection.Execute("CREATE " + (field.IsUnique ? "UNIQUE " : "") + "INDEX " + dialect.Quote(indexName)
                    + " ON " + dialect.Quote(modelDef.Name) + " (" + dialect.Quote(field.FieldName) + ")");
            }
        }

        /// <summary>Adds the column to the model's table (type, length, NOT NULL, DEFAULT).</summary>
        public static void AddColumn(this IDbConnection db, Type modelType, FieldDefinition fieldDef)
        {
            var connection = OrmLiteConnection.Of(db);
            connection.Execute("ALTER TABLE " + connection.Dialect.Quote(modelType.GetModelDefinition().Name)
                + " ADD COLUMN " + connection.Dialect.ColumnDefinition(fieldDef));
        }
    }
}
