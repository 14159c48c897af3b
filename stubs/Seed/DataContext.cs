// Stand-in for the maker's data layer: IDataContext over Entity Framework Core 9 and Pomelo on MariaDB.
// The model is every entity class of the given assembly, each in a table named as the class; navigations load lazily.
// Raw SQL (SQL Server's dialect, with {0} placeholders) runs under MariaDB's sql_mode MSSQL.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;
using Microsoft.EntityFrameworkCore.Storage;
using MySqlConnector;
using VallaLio.Seed.NLayer.Data.Ordering;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;

namespace VallaLio.Seed.NLayer.Data
{
    public class DataContext : DbContext, IDataContext
    {
        /// <summary>Environment variable that holds the connection string.</summary>
        public const string ConnectionSetting = "SMARTLOYALTY_DB";
        public const string DefaultConnection = "Server=localhost;Database=Sml;User=loyalty;Password=loyalty";

        private readonly Assembly model;
        private readonly string connectionString;

        public DataContext(Assembly model, string connectionString = null)
        {
            this.model = model;
            this.connectionString = connectionString
                ?? Environment.GetEnvironmentVariable(ConnectionSetting)
                ?? DefaultConnection;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder options)
        {
            options.UseMySql(connectionString, new MariaDbServerVersion(new Version(10, 11)),
                             mysql => mysql.EnableStringComparisonTranslations().ExecutionStrategy(d => new BufferingStrategy(d)))
                   .UseLazyLoadingProxies(proxies => proxies.IgnoreNonVirtualNavigations());
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            MapDiffDays(modelBuilder);
            foreach (var type in model.GetTypes().Where(t => t.IsClass && !t.IsAbstract && IsEntity(t)))
                modelBuilder.Entity(type);

            foreach (var entityType in modelBuilder.Model.GetEntityTypes().Where(t => !t.HasSharedClrType).ToList())
            {
                entityType.SetTableName(entityType.ClrType.Name);
                foreach (var property in entityType.GetProperties())
                    if (string.Equals(property.GetColumnType(), "xml", StringComparison.OrdinalIgnoreCase))
                        property.SetColumnType("longtext");
            }
        }

        /// <summary>EF6's EntityFunctions.DiffDays(a, b), the days from a to b, as MariaDB's DATEDIFF(b, a).</summary>
        private static void MapDiffDays(ModelBuilder modelBuilder)
        {
            modelBuilder.HasDbFunction(typeof(System.Data.Objects.EntityFunctions).GetMethod("DiffDays"))
                .HasTranslation(args => new SqlFunctionExpression("DATEDIFF", new[] { args[1], args[0] }, true,
                                                                  new[] { true, true }, typeof(int), null));
        }

        private static bool IsEntity(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Entity<>))
                    return true;
            return false;
        }

        /// <summary>
        /// Creates the database with the tables of the model, then runs the SQL scripts that the model's
        /// assembly embeds (tables that no entity maps, their Guids in the char(36) columns of the entity
        /// tables); false when the database was there already.
        /// </summary>
        public bool EnsureCreated()
        {
            if (!Database.EnsureCreated())
                return false;
            foreach (var name in model.GetManifestResourceNames().Where(n => n.EndsWith(".sql", StringComparison.OrdinalIgnoreCase)))
                using (var reader = new System.IO.StreamReader(model.GetManifestResourceStream(name)))
                    Database.ExecuteSqlRaw(reader.ReadToEnd());
            return true;
        }

        public IDataView<T, TKey> GetView<T, TKey>() where T : class
        {
            return new DataView<T, TKey>(this);
        }

        public void ApplyChanges()
        {
            SaveChanges();
        }

        public void ApplyChanges(bool acceptAllChanges)
        {
            SaveChanges();
        }

        public IEnumerable<TResult> ExecuteQuery<TResult, TQuery>(params object[] args)
        {
            return ExecuteQuery<TResult>(SqlOf<TQuery>(), args);
        }

        public void ExecuteCommand<TQuery>(params object[] args)
        {
            using (var command = NewCommand(SqlOf<TQuery>(), args))
                Run(command, c => c.ExecuteNonQuery());
        }

        public IEnumerable<T> ExecuteQuery<T>(string sql, params object[] args)
        {
            var rows = new List<T>();
            using (var command = NewCommand(sql, args))
                Run(command, c =>
                {
                    using (var reader = c.ExecuteReader())
                        while (reader.Read())
                            rows.Add(ReadRow<T>(reader));
                    return 0;
                });
            return rows;
        }

        private static string SqlOf<TQuery>()
        {
            var property = typeof(TQuery).GetProperty("Sql", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return (string)property.GetValue(null);
        }

        private DbCommand NewCommand(string sql, object[] args)
        {
            var command = Database.GetDbConnection().CreateCommand();
            args = args ?? new object[] { null };
            for (int i = 0; i < args.Length; i++)
            {
                var parameter = args[i] as DbParameter;
                var name = parameter != null ? parameter.ParameterName.TrimStart('@') : "p" + i;
                command.Parameters.Add(new MySqlParameter("@" + name, ToDbValue(parameter != null ? parameter.Value : args[i])));
                sql = sql.Replace("{" + i + "}", "@" + name);
            }
            command.CommandText = ToMariaDb(sql);
            return command;
        }

        /// <summary>The little of SQL Server's dialect that MariaDB's MSSQL mode lacks.</summary>
        private static string ToMariaDb(string sql)
        {
            // Schemas and database names: MariaDB keeps every table in the one database of the connection.
            sql = Regex.Replace(sql, @"\[(?:Sml|Admin|[^\]]*\.[^\]]*)\]\.", "", RegexOptions.IgnoreCase);
            // A select list's "alias = expression" items, as "expression AS alias".
            sql = Regex.Replace(sql, @"\bSELECT\b.*?\bFROM\b", select => Regex.Replace(select.Value,
                @"(?<=\bSELECT\s+|,\s*)(\[\w+\]|\w+)\s*=\s*((?:[^,()]|\((?:[^()]|\([^()]*\))*\))+?)(?=\s*,|\s+FROM\b)", "$2 AS $1",
                RegexOptions.IgnoreCase | RegexOptions.Singleline), RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return sql;
        }

        private static object ToDbValue(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is DateTimeOffset offset) return offset.UtcDateTime;
            if (value is Guid guid) return guid.ToString();
            return value;
        }

        private T Run<T>(DbCommand command, Func<DbCommand, T> action)
        {
            Database.OpenConnection();
            try
            {
                command.Transaction = Database.CurrentTransaction?.GetDbTransaction();
                using (var mode = command.Connection.CreateCommand())
                {
                    mode.Transaction = command.Transaction;
                    mode.CommandText = "SET @sml_mode = @@SESSION.sql_mode, SESSION sql_mode = 'MSSQL'";
                    mode.ExecuteNonQuery();
                    try { return action(command); }
                    finally
                    {
                        mode.CommandText = "SET SESSION sql_mode = @sml_mode";
                        mode.ExecuteNonQuery();
                    }
                }
            }
            finally
            {
                Database.CloseConnection();
            }
        }

        private static T ReadRow<T>(DbDataReader reader)
        {
            var type = typeof(T);
            if (IsScalar(type))
                return (T)Convert(reader.GetValue(0), type);
            var row = Activator.CreateInstance(type, true);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                var property = type.GetProperty(reader.GetName(i), BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                if (property != null && property.CanWrite)
                    property.SetValue(row, Convert(reader.GetValue(i), property.PropertyType));
            }
            return (T)row;
        }

        private static bool IsScalar(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(Guid)
                || type == typeof(DateTime) || type == typeof(DateTimeOffset);
        }

        private static object Convert(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
                return target.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value)) return value;
            if (target == typeof(Guid)) return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString());
            if (target == typeof(DateTimeOffset))
                return value is DateTime date ? new DateTimeOffset(DateTime.SpecifyKind(date, DateTimeKind.Utc)) : DateTimeOffset.Parse(value.ToString(), CultureInfo.InvariantCulture);
            if (target == typeof(bool) && !(value is string)) return System.Convert.ToInt64(value) != 0;
            if (target.IsEnum) return Enum.ToObject(target, value);
            return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The code reads lazy navigations while it walks a query's rows, as EF6 allowed on SQL Server (MARS);
        /// MariaDB has one reader a connection, so a strategy that says it retries makes EF Core read all rows first. It never retries.
        /// </summary>
        private class BufferingStrategy : IExecutionStrategy
        {
            private readonly ExecutionStrategyDependencies dependencies;

            public BufferingStrategy(ExecutionStrategyDependencies dependencies)
            {
                this.dependencies = dependencies;
            }

            public bool RetriesOnFailure { get { return true; } }

            public TResult Execute<TState, TResult>(TState state, Func<DbContext, TState, TResult> operation,
                                                    Func<DbContext, TState, ExecutionResult<TResult>> verifySucceeded)
            {
                return operation(dependencies.CurrentContext.Context, state);
            }

            public System.Threading.Tasks.Task<TResult> ExecuteAsync<TState, TResult>(TState state,
                Func<DbContext, TState, System.Threading.CancellationToken, System.Threading.Tasks.Task<TResult>> operation,
                Func<DbContext, TState, System.Threading.CancellationToken, System.Threading.Tasks.Task<ExecutionResult<TResult>>> verifySucceeded,
                System.Threading.CancellationToken cancellationToken = default)
            {
                return operation(dependencies.CurrentContext.Context, state, cancellationToken);
            }
        }

        private class DataView<T, TKey> : IDataView<T, TKey> where T : class
        {
            private readonly DataContext context;

            public DataView(DataContext context)
            {
                this.context = context;
            }

            private DbSet<T> Set { get { return context.Set<T>(); } }

            public void Add(T entity) { Set.Add(entity); }

            public void Modify(T entity)
            {
                var entry = context.Entry(entity);
                if (entry.State == EntityState.Detached || entry.State == EntityState.Unchanged)
                    entry.State = EntityState.Modified;
            }

            public void Remove(T entity) { Set.Remove(entity); }

            public void Remove(TKey id)
            {
                var entity = Get(id);
                if (entity != null) Set.Remove(entity);
            }

            public T Get(TKey id) { return Set.Find(id); }

            public IQueryable<T> GetAll() { return Set; }

            public T GetFirst(Expression<Func<T, bool>> filter) { return Set.FirstOrDefault(filter); }

            public T GetFirst(Specification<T> specification) { return GetFirst(specification.SatisfiedBy()); }

            public IQueryable<T> Query(Expression<Func<T, bool>> filter) { return Set.Where(filter); }

            public IQueryable<T> Query(Specification<T> specification) { return Query(specification.SatisfiedBy()); }

            public IQueryable<T> Query(int pageIndex, int pageSize, IOrderByExpression<T>[] orderBy, Expression<Func<T, bool>> filter)
            {
                var query = Set.Where(filter);
                IOrderedQueryable<T> ordered = null;
                foreach (var order in orderBy ?? new IOrderByExpression<T>[0])
                    ordered = ordered == null ? order.ApplyOrderBy(query) : order.ApplyThenBy(ordered);
                return (ordered ?? query).Skip(Math.Max(pageIndex - 1, 0) * pageSize).Take(pageSize);
            }

            public IQueryable<T> Query(int pageIndex, int pageSize, IOrderByExpression<T>[] orderBy, Specification<T> specification)
            {
                return Query(pageIndex, pageSize, orderBy, specification.SatisfiedBy());
            }

            public int Count(Expression<Func<T, bool>> filter) { return Set.Count(filter); }

            public int Count(Specification<T> specification) { return Count(specification.SatisfiedBy()); }

            public bool Exists(Expression<Func<T, bool>> filter) { return Set.Any(filter); }

            public void Reload(ref T entity, bool overwriteChanges) { context.Entry(entity).Reload(); }
        }
    }
}
