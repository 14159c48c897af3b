/*
 * Gives every test class in the "Database" collection one scratch database on the configured
 * MariaDB server. The constructor copies the configured connection string, renames the database
 * with a random suffix and creates the schema from the entity types in the Calendar assembly.
 * Tests then call NewContext for as many short-lived contexts as they need, and Dispose drops the
 * whole database at the end.
 */
using System;
using MySqlConnector;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Solution.SmartLoyalty.Domain.CalendarContext;
using Xunit;

namespace VallaLio.Solution.SmartLoyalty.Tests
{
    /// <summary>
    /// A fresh database for each test run, on the MariaDB that SMARTLOYALTY_DB (or its default) names.
    /// </summary>
    public sealed class Database : IDisposable
    {
        private readonly string connectionString;

        public Database()
        {
            var builder = new MySqlConnectionStringBuilder(
                Environment.GetEnvironmentVariable(DataContext.ConnectionSetting) ?? DataContext.DefaultConnection);
            // Appends "_test_" and the first 8 of the 32 hex digits of a new GUID, so a database
            // named X becomes X_test_ plus 8 hex digits and parallel runs don't share tables.
            builder.Database += "_test_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            connectionString = builder.ConnectionString;
            using (var context = NewContext())
                context.EnsureCreated();
        }

        public DataContext NewContext()
        {
            return new DataContext(typeof(Calendar).Assembly, connectionString);
        }

        public void Dispose()
        {
            using (var context = NewContext())
                context.Database.EnsureDeleted();
        }
    }

    /// <summary>
    /// xUnit builds one Database for all classes marked with this collection, runs those classes
    /// one after another and disposes the fixture after the last one.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<Database>
    {
    }
}
