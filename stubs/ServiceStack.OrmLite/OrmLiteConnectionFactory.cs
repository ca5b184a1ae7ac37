// Stand-in for the ServiceStack.OrmLite package (with its .Sqlite and .MySql parts), which no
// registry serves: the connection factory that Helper/DatabaseHelper.cs builds and that App.dbFactory
// holds, with the two dialects it names. SQLite runs over Microsoft.Data.Sqlite, MySQL over
// MySqlConnector.
using System.Data;

namespace ServiceStack.OrmLite
{
    /// <summary>Opens connections to one database in one dialect.</summary>
    public class OrmLiteConnectionFactory
    {
        private readonly string connectionString;
        private readonly OrmLiteDialectProvider dialectProvider;
        private OrmLiteConnection sharedConnection;

        /// <param name="connectionString">A file path (or a connection string) for SQLite, a
        /// connection string for MySQL.</param>
        public OrmLiteConnectionFactory(string connectionString, OrmLiteDialectProvider dialectProvider)
        {
            this.connectionString = connectionString;
            this.dialectProvider = dialectProvider;
            AutoDisposeConnection = true;
        }

        /// <summary>
        /// True: every Open gives a new connection, closed when it is disposed. False: every Open
        /// gives the same connection, which stays open.
        /// </summary>
        public bool AutoDisposeConnection { get; set; }

        public IDbConnection OpenDbConnection()
        {
            if (!AutoDisposeConnection)
            {
                return sharedConnection ?? (sharedConnection = CreateOpenConnection(false));
            }
            return CreateOpenConnection(true);
        }

        public IDbConnection Open()
        {
            return OpenDbConnection();
        }

        private OrmLiteConnection CreateOpenConnection(bool closeOnDispose)
        {
            var connection = dialectProvider.CreateConnection(connectionString);
            try
            {
                connection.Open();
                dialectProvider.OnOpened(connection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
            return new OrmLiteConnection(connection, dialectProvider, closeOnDispose);
        }
    }

    /// <summary>The SQLite dialect.</summary>
    public static class SqliteDialect
    {
        public static OrmLiteDialectProvider Provider { get; } = new Sqlite.SqliteOrmLiteDialectProvider();
    }

    /// <summary>The MySQL (and MariaDB) dialect.</summary>
    public static class MySqlDialect
    {
        public static OrmLiteDialectProvider Provider { get; } = new MySql.MySqlDialectProvider();
    }
}
