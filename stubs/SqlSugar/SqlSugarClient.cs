// Stand-in for the SqlSugar ORM, which no package registry here serves. It is written from this
// project's callers only and holds just the members that they use; the SQL goes to
// Microsoft.Data.Sqlite. It differs from the real ORM in two settings of the connection:
// - foreign keys are off (Foreign Keys=False), as in stock SQLite; the bundled e_sqlite3 build
//   turns them on, and AWAIT_MSG's reference to the non-unique USERS.UserId then makes every
//   write to AWAIT_MSG and every change of a USERS row fail with "foreign key mismatch";
// - the Password of the connection string is dropped: the served SQLite build has no encryption
//   and Microsoft.Data.Sqlite refuses a password on it, so the file is opened without one.
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SqlSugar
{
    public enum DbType
    {
        Sqlite
    }

    public enum InitKeyType
    {
        Attribute
    }

    public enum OrderByType
    {
        Asc,
        Desc
    }

    /// <summary>
    /// Lock hints; SQLite has none, so With(...) changes nothing.
    /// </summary>
    public static class SqlWith
    {
        public const string NoLock = "WITH(NOLOCK)";
    }

    public class ConnectionConfig
    {
        public DbType DbType { get; set; }
        public string ConnectionString { get; set; }
        public bool IsAutoCloseConnection { get; set; }
        public InitKeyType InitKeyType { get; set; }
    }

    /// <summary>
    /// Maps a property to a column: its name, key, identity (left out of INSERT) or not stored.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
        public string ColumnName { get; set; }
        public bool IsIgnore { get; set; }
    }

    /// <summary>
    /// Maps a class to a table; without it the table is the class name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SugarTable : Attribute
    {
        public SugarTable(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; }
    }

    public class SugarParameter
    {
        public string ParameterName { get; set; }
        public object Value { get; set; }

        /// <summary>
        /// The type name of the value, e.g. Int32 or String.
        /// </summary>
        public string DbType { get; set; }
    }

    /// <summary>
    /// A failed statement, with its SQL and its parameters (empty when it has none).
    /// </summary>
    public class SqlSugarException : Exception
    {
        public SqlSugarException(Exception inner, string sql, List<SugarParameter> parametres)
            : base(inner.Message, inner)
        {
            Sql = sql;
            Parametres = parametres;
        }

        public string Sql { get; }
        public List<SugarParameter> Parametres { get; }
    }

    public class AopProvider
    {
        /// <summary>
        /// Called with each failed statement before its exception is thrown.
        /// </summary>
        public Action<SqlSugarException> OnError { get; set; }
    }

    public class SqlSugarClient
    {
        public SqlSugarClient(ConnectionConfig config)
        {
            var builder = new SqliteConnectionStringBuilder(config.ConnectionString) { ForeignKeys = false };
            builder.Remove("Password");
            Ado = new AdoProvider(builder.ToString(), Aop);
        }

        public AopProvider Aop { get; } = new AopProvider();
        public AdoProvider Ado { get; }

        public InsertableProvider<T> Insertable<T>(T entity) where T : class, new()
        {
            return new InsertableProvider<T>(Ado, entity);
        }

        public QueryableProvider<T> Queryable<T>() where T : class, new()
        {
            return new QueryableProvider<T>(Ado);
        }

        public SaveableProvider<T> Saveable<T>(T entity) where T : class, new()
        {
            return new SaveableProvider<T>(Ado, new List<T> { entity });
        }

        public SaveableProvider<T> Saveable<T>(List<T> entities) where T : class, new()
        {
            return new SaveableProvider<T>(Ado, entities);
        }

        public DeleteableProvider<T> Deleteable<T>(List<T> entities) where T : class, new()
        {
            return new DeleteableProvider<T>(Ado, entities);
        }
    }

    /// <summary>
    /// Runs SQL: a connection opens for each call and closes after it.
    /// </summary>
    public class AdoProvider
    {
        private readonly string connectionString;
        private readonly AopProvider aop;
        private SqliteTransaction transaction;

        internal AdoProvider(string connectionString, AopProvider aop)
        {
            this.connectionString = connectionString;
            this.aop = aop;
        }

        /// <summary>
        /// Binds each property of parameters as @name.
        /// </summary>
        public int GetInt(string sql, object parameters = null)
        {
            var pars = new List<SugarParameter>();
            if (parameters != null)
            {
                foreach (var property in parameters.GetType().GetProperties())
                    SqlBuilder.AddParameter(pars, "@" + property.Name, property.GetValue(parameters));
            }
            return Run(connection => Convert.ToInt32(Execute(connection, sql, pars, command => command.ExecuteScalar())));
        }

        public int ExecuteCommand(string sql)
        {
            return Run(connection => Execute(connection, sql, new List<SugarParameter>(), command => command.ExecuteNonQuery()));
        }

        /// <summary>
        /// Rolls back the open transaction; does nothing when none is open.
        /// </summary>
        public void RollbackTran()
        {
            transaction?.Rollback();
            transaction = null;
        }

        internal TResult Run<TResult>(Func<SqliteConnection, TResult> work)
        {
            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                return work(connection);
            }
        }

        /// <summary>
        /// Runs all the statements of one call in a transaction, so a failure leaves none of them.
        /// </summary>
        internal int RunInTransaction(Func<SqliteConnection, int> work)
        {
            return Run(connection =>
            {
                try
                {
                    using (var started = connection.BeginTransaction())
                    {
                        transaction = started;
                        var rows = work(connection);
                        started.Commit();
                        return rows;
                    }
                }
                finally
                {
                    transaction = null;
                }
            });
        }

        internal TResult Execute<TResult>(SqliteConnection connection, string sql, List<SugarParameter> pars, Func<SqliteCommand, TResult> execute)
        {
            using (var command = CreateCommand(connection, sql, pars))
            {
                try
                {
                    return execute(command);
                }
                catch (SqliteException ex)
                {
                    throw Fail(ex, sql, pars);
                }
            }
        }

        internal async Task<int> ExecuteCommandAsync(string sql, List<SugarParameter> pars)
        {
            using (var connection = new SqliteConnection(connectionString))
            {
                await connection.OpenAsync();
                using (var command = CreateCommand(connection, sql, pars))
                {
                    try
                    {
                        return await command.ExecuteNonQueryAsync();
                    }
                    catch (SqliteException ex)
                    {
                        throw Fail(ex, sql, pars);
                    }
                }
            }
        }

        private SqliteCommand CreateCommand(SqliteConnection connection, string sql, List<SugarParameter> pars)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = transaction;
            foreach (var par in pars)
                command.Parameters.AddWithValue(par.ParameterName, par.Value ?? DBNull.Value);
            return command;
        }

        private SqlSugarException Fail(SqliteException ex, string sql, List<SugarParameter> pars)
        {
            var error = new SqlSugarException(ex, sql, pars);
            aop.OnError?.Invoke(error);
            return error;
        }
    }
}
