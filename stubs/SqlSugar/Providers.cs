// Stand-in for the SqlSugar ORM (see SqlSugarClient.cs): the query, insert, save and delete
// builders that this project calls, the mapping of classes to tables and the translation of
// its lambdas into SQLite SQL, every value a parameter.
using Microsoft.Data.Sqlite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace SqlSugar
{
    /// <summary>
    /// Functions that stand for SQL in a Where lambda.
    /// </summary>
    public static class SqlFunc
    {
        /// <summary>
        /// value BETWEEN start AND end: both ends included.
        /// </summary>
        public static bool Between(object value, object start, object end)
        {
            return Comparer.Default.Compare(value, start) >= 0 && Comparer.Default.Compare(value, end) <= 0;
        }
    }

    public class QueryableProvider<T> where T : class, new()
    {
        private readonly AdoProvider ado;
        private readonly List<SugarParameter> pars = new List<SugarParameter>();
        private readonly List<string> conditions = new List<string>();
        private string orderBy = "";

        internal QueryableProvider(AdoProvider ado)
        {
            this.ado = ado;
        }

        public QueryableProvider<T> Where(Expression<Func<T, bool>> expression)
        {
            conditions.Add(SqlBuilder.Translate(expression.Body, pars));
            return this;
        }

        public QueryableProvider<T> With(string lockHint)
        {
            return this;
        }

        public QueryableProvider<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type)
        {
            // A second OrderBy call replaces the first in this stub, while SqlSugar chains them
            // into one ORDER BY list.
            orderBy = " ORDER BY " + SqlBuilder.Translate(expression.Body, pars) + (type == OrderByType.Desc ? " DESC" : " ASC");
            return this;
        }

        public List<T> ToList()
        {
            return Select("");
        }

        public List<T> ToPageList(int pageIndex, int pageSize)
        {
            return Select(" LIMIT " + SqlBuilder.AddParameter(pars, pageSize) + " OFFSET " + SqlBuilder.AddParameter(pars, (pageIndex - 1) * pageSize));
        }

        /// <summary>
        /// The first row, or null when there is none.
        /// </summary>
        public T First()
        {
            return Select(" LIMIT 1").FirstOrDefault();
        }

        public bool Any(Expression<Func<T, bool>> expression)
        {
            Where(expression);
            var sql = "SELECT COUNT(*) FROM " + SqlBuilder.Quote(EntityMap.TableName(typeof(T))) + WhereClause();
            return ado.Run(connection => Convert.ToInt64(ado.Execute(connection, sql, pars, command => command.ExecuteScalar()))) > 0;
        }

        private string WhereClause()
        {
            return conditions.Count == 0 ? "" : " WHERE " + string.Join(" AND ", conditions);
        }

        private List<T> Select(string tail)
        {
            var sql = "SELECT * FROM " + SqlBuilder.Quote(EntityMap.TableName(typeof(T))) + WhereClause() + orderBy + tail;
            return ado.Run(connection => ado.Execute(connection, sql, pars, command =>
            {
                using (var reader = command.ExecuteReader())
                    return EntityMap.Read<T>(reader);
            }));
        }
    }

    public class InsertableProvider<T> where T : class, new()
    {
        private readonly AdoProvider ado;
        private readonly T entity;

        internal InsertableProvider(AdoProvider ado, T entity)
        {
            this.ado = ado;
            this.entity = entity;
        }

        public InsertableProvider<T> With(string lockHint)
        {
            return this;
        }

        /// <summary>
        /// A failure stays in the returned task.
        /// </summary>
        public Task<int> ExecuteCommandAsync()
        {
            var pars = new List<SugarParameter>();
            return ado.ExecuteCommandAsync(SqlBuilder.Insert(entity, pars), pars);
        }
    }

    /// <summary>
    /// Writes each entity as an UPDATE when a row with its primary key exists, else as an INSERT.
    /// </summary>
    public class SaveableProvider<T> where T : class, new()
    {
        private readonly AdoProvider ado;
        private readonly List<T> entities;

        internal SaveableProvider(AdoProvider ado, List<T> entities)
        {
            this.ado = ado;
            this.entities = entities;
        }

        /// <summary>
        /// Returns the number of rows written.
        /// </summary>
        public int ExecuteCommand()
        {
            return ado.RunInTransaction(connection => entities.Sum(entity =>
            {
                var keyPars = new List<SugarParameter>();
                var exists = "SELECT COUNT(*) FROM " + SqlBuilder.Quote(EntityMap.TableName(typeof(T))) + " WHERE " + SqlBuilder.KeyCondition(entity, keyPars);
                var pars = new List<SugarParameter>();
                var sql = Convert.ToInt64(ado.Execute(connection, exists, keyPars, command => command.ExecuteScalar())) > 0
                    ? SqlBuilder.Update(entity, pars)
                    : SqlBuilder.Insert(entity, pars);
                return ado.Execute(connection, sql, pars, command => command.ExecuteNonQuery());
            }));
        }

        public T ExecuteReturnEntity()
        {
            ExecuteCommand();
            return entities[0];
        }
    }

    /// <summary>
    /// Deletes each entity by its primary key or keys.
    /// </summary>
    public class DeleteableProvider<T> where T : class, new()
    {
        private readonly AdoProvider ado;
        private readonly List<T> entities;

        internal DeleteableProvider(AdoProvider ado, List<T> entities)
        {
            this.ado = ado;
            this.entities = entities;
        }

        public DeleteableProvider<T> With(string lockHint)
        {
            return this;
        }

        public int ExecuteCommand()
        {
            return ado.RunInTransaction(connection => entities.Sum(entity =>
            {
                var pars = new List<SugarParameter>();
                var sql = "DELETE FROM " + SqlBuilder.Quote(EntityMap.TableName(typeof(T))) + " WHERE " + SqlBuilder.KeyCondition(entity, pars);
                return ado.Execute(connection, sql, pars, command => command.ExecuteNonQuery());
            }));
        }
    }

    internal class EntityColumn
    {
        public PropertyInfo Property { get; set; }
        public string Name { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
    }

    /// <summary>
    /// Table: the SugarTable name, else the class name. Column: the ColumnName, else the property
    /// name; ignored properties are not stored.
    /// </summary>
    internal static class EntityMap
    {
        public static string TableName(Type type)
        {
            return type.GetCustomAttribute<SugarTable>()?.TableName ?? type.Name;
        }

        public static string ColumnName(MemberInfo member)
        {
            return member.GetCustomAttribute<SugarColumn>()?.ColumnName ?? member.Name;
        }

        public static List<EntityColumn> Columns(Type type)
        {
            return type.GetProperties()
                .Where(property => property.GetCustomAttribute<SugarColumn>()?.IsIgnore != true)
                .Select(property => new EntityColumn
                {
                    Property = property,
                    Name = ColumnName(property),
                    IsPrimaryKey = property.GetCustomAttribute<SugarColumn>()?.IsPrimaryKey == true,
                    IsIdentity = property.GetCustomAttribute<SugarColumn>()?.IsIdentity == true
                }).ToList();
        }

        /// <summary>
        /// Columns match properties case-insensitively, as SQLite names do, and are converted to
        /// the property's type; NULL leaves the property's default.
        /// </summary>
        public static List<T> Read<T>(SqliteDataReader reader) where T : new()
        {
            var columns = Columns(typeof(T));
            var list = new List<T>();
            while (reader.Read())
            {
                var item = new T();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    var column = columns.FirstOrDefault(c => string.Equals(c.Name, reader.GetName(i), StringComparison.OrdinalIgnoreCase));
                    if (column == null || reader.IsDBNull(i))
                        continue;
                    var type = Nullable.GetUnderlyingType(column.Property.PropertyType) ?? column.Property.PropertyType;
                    column.Property.SetValue(item, Convert.ChangeType(reader.GetValue(i), type, CultureInfo.InvariantCulture));
                }
                list.Add(item);
            }
            return list;
        }
    }

    /// <summary>
    /// Builds SQL text; every value goes in as a parameter.
    /// </summary>
    internal static class SqlBuilder
    {
        /// <summary>
        /// Only these four operators translate in this stub. A comparison such as &lt; or &gt; on a
        /// column falls to the default branch of Translate, whose compiled lambda cannot reach the
        /// lambda's parameter and throws InvalidOperationException. SqlSugar itself turns such
        /// comparisons into SQL.
        /// </summary>
        private static readonly Dictionary<ExpressionType, string> Operators = new Dictionary<ExpressionType, string>
        {
            { ExpressionType.Equal, "=" },
            { ExpressionType.NotEqual, "<>" },
            { ExpressionType.AndAlso, "AND" },
            { ExpressionType.OrElse, "OR" }
        };

        public static string Quote(string name)
        {
            return "[" + name + "]";
        }

        public static string AddParameter(List<SugarParameter> pars, object value)
        {
            return AddParameter(pars, "@p" + pars.Count, value);
        }

        public static string AddParameter(List<SugarParameter> pars, string name, object value)
        {
            pars.Add(new SugarParameter { ParameterName = name, Value = value, DbType = value?.GetType().Name });
            return name;
        }

        /// <summary>
        /// ==, !=, &amp;&amp;, ||, string.Equals and SqlFunc.Between become SQL; a member of the
        /// lambda's parameter is its column; anything else is evaluated into a parameter.
        /// </summary>
        public static string Translate(Expression expression, List<SugarParameter> pars)
        {
            switch (expression)
            {
                case BinaryExpression binary when Operators.ContainsKey(binary.NodeType):
                    return "(" + Translate(binary.Left, pars) + " " + Operators[binary.NodeType] + " " + Translate(binary.Right, pars) + ")";
                case UnaryExpression unary when unary.NodeType == ExpressionType.Convert:
                    return Translate(unary.Operand, pars);
                case MemberExpression member when member.Expression is ParameterExpression:
                    return Quote(EntityMap.ColumnName(member.Member));
                case MethodCallExpression call when call.Method.Name == nameof(string.Equals) && call.Object != null && call.Arguments.Count == 1:
                    return "(" + Translate(call.Object, pars) + " = " + Translate(call.Arguments[0], pars) + ")";
                case MethodCallExpression call when call.Method.DeclaringType == typeof(SqlFunc) && call.Method.Name == nameof(SqlFunc.Between):
                    return "(" + Translate(call.Arguments[0], pars) + " BETWEEN " + Translate(call.Arguments[1], pars) + " AND " + Translate(call.Arguments[2], pars) + ")";
                default:
                    return AddParameter(pars, Expression.Lambda(expression).Compile().DynamicInvoke());
            }
        }

        /// <summary>
        /// INSERT of every stored column but the identity ones.
        /// </summary>
        public static string Insert(object entity, List<SugarParameter> pars)
        {
            var columns = EntityMap.Columns(entity.GetType()).Where(c => !c.IsIdentity).ToList();
            return "INSERT INTO " + Quote(EntityMap.TableName(entity.GetType()))
                + " (" + string.Join(", ", columns.Select(c => Quote(c.Name))) + ") VALUES ("
                + string.Join(", ", columns.Select(c => AddParameter(pars, c.Property.GetValue(entity)))) + ")";
        }

        public static string Update(object entity, List<SugarParameter> pars)
        {
            var columns = EntityMap.Columns(entity.GetType()).Where(c => !c.IsPrimaryKey && !c.IsIdentity);
            return "UPDATE " + Quote(EntityMap.TableName(entity.GetType()))
                + " SET " + string.Join(", ", columns.Select(c => Quote(c.Name) + " = " + AddParameter(pars, c.Property.GetValue(entity))))
                + " WHERE " + KeyCondition(entity, pars);
        }

        public static string KeyCondition(object entity, List<SugarParameter> pars)
        {
            return string.Join(" AND ", EntityMap.Columns(entity.GetType()).Where(c => c.IsPrimaryKey)
                .Select(c => Quote(c.Name) + " = " + AddParameter(pars, c.Property.GetValue(entity))));
        }
    }
}
