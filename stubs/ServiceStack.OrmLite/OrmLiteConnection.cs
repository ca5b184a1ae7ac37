// Stand-in for the ServiceStack.OrmLite package, which no registry serves: the connection that
// App.dbFactory.Open() hands out. It remembers the transaction begun with OpenTransaction(), so
// that every later call on the same connection runs inside it.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;

namespace ServiceStack.OrmLite
{
    internal sealed class OrmLiteConnection : IDbConnection
    {
        private readonly bool closeOnDispose;

        internal OrmLiteConnection(IDbConnection inner, OrmLiteDialectProvider dialect, bool closeOnDispose)
        {
            Inner = inner;
            Dialect = dialect;
            this.closeOnDispose = closeOnDispose;
        }

        internal IDbConnection Inner { get; }

        internal OrmLiteDialectProvider Dialect { get; }

        internal OrmLiteTransaction Transaction { get; set; }

        /// <summary>
        /// A connection that OrmLiteConnectionFactory did not open throws ArgumentException here.
        /// OrmLite instead falls back to its configured default dialect for a plain IDbConnection.
        /// </summary>
        internal static OrmLiteConnection Of(IDbConnection db)
        {
            if (db is OrmLiteConnection connection)
            {
                return connection;
            }
            throw new ArgumentException("The connection must come from OrmLiteConnectionFactory.Open().", nameof(db));
        }

        private IDbTransaction InnerTransaction => Transaction?.Inner;

        private DynamicParameters Parameters(IList<object> values)
        {
            var parameters = new DynamicParameters();
            if (values != null)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    parameters.Add("p" + i, values[i]);
                }
            }
            return parameters;
        }

        internal int Execute(string sql, IList<object> values = null)
        {
            return Inner.Execute(sql, Parameters(values), InnerTransaction);
        }

        internal object Scalar(string sql, IList<object> values = null)
        {
            return Inner.ExecuteScalar(sql, Parameters(values), InnerTransaction);
        }

        /// <summary>Rows as column name → raw value; the model mapping is done by the caller.</summary>
        internal List<IDictionary<string, object>> Query(string sql, IList<object> values = null)
        {
            return Inner.Query(sql, Parameters(values), InnerTransaction)
                .Cast<IDictionary<string, object>>()
                .ToList();
        }

        internal OrmLiteTransaction Begin(IsolationLevel? level)
        {
            var inner = level.HasValue ? Inner.BeginTransaction(level.Value) : Inner.BeginTransaction();
            Transaction = new OrmLiteTransaction(this, inner);
            return Transaction;
        }

        public string ConnectionString
        {
            get { return Inner.ConnectionString; }
            set { Inner.ConnectionString = value; }
        }

        public int ConnectionTimeout => Inner.ConnectionTimeout;

        public string Database => Inner.Database;

        public ConnectionState State => Inner.State;

        public IDbTransaction BeginTransaction()
        {
            return Begin(null);
        }

        public IDbTransaction BeginTransaction(IsolationLevel il)
        {
            return Begin(il);
        }

        public void ChangeDatabase(string databaseName)
        {
            Inner.ChangeDatabase(databaseName);
        }

        public void Close()
        {
            Inner.Close();
        }

        public IDbCommand CreateCommand()
        {
            var command = Inner.CreateCommand();
            command.Transaction = InnerTransaction;
            return command;
        }

        public void Open()
        {
            Inner.Open();
        }

        public void Dispose()
        {
            if (closeOnDispose)
            {
                Transaction?.Dispose();
                Inner.Dispose();
            }
        }
    }

    /// <summary>
    /// The transaction of OpenTransaction(): Commit ends it, Dispose without Commit rolls it back.
    /// </summary>
    internal sealed class OrmLiteTransaction : IDbTransaction
    {
        private readonly OrmLiteConnection connection;

        internal OrmLiteTransaction(OrmLiteConnection connection, IDbTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        internal IDbTransaction Inner { get; }

        public IDbConnection Connection => connection;

        public IsolationLevel IsolationLevel => Inner.IsolationLevel;

        public void Commit()
        {
            Inner.Commit();
            End();
        }

        public void Rollback()
        {
            Inner.Rollback();
            End();
        }

        public void Dispose()
        {
            // Disposing a transaction that was neither committed nor rolled back rolls it back.
            Inner.Dispose();
            End();
        }

        private void End()
        {
            if (connection.Transaction == this)
            {
                connection.Transaction = null;
            }
        }
    }
}
