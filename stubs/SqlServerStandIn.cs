// SQL Server stand-in: PostgreSQL glue for the tests and the example. It makes a fresh database
// for an EventsContext built with UseNpgsql and gives it what the SQL Server mapping relies on:
// a newid() function and rowversion behaviour for event.events.
using Ixdalin.Events.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Npgsql;
using System;

namespace Ixdalin.Events.Stubs
{
    public static class SqlServerStandIn
    {
        /// <summary>
        /// Options for the database named by EVENTS_DB, or for the given database on that server.
        /// </summary>
        public static DbContextOptions<EventsContext> Options(string database = null)
        {
            var connection = new NpgsqlConnectionStringBuilder(
                Environment.GetEnvironmentVariable("EVENTS_DB") ?? "Host=localhost;Username=postgres;Database=events");
            connection.Database = database ?? connection.Database;
            return new DbContextOptionsBuilder<EventsContext>().UseNpgsql(connection.ConnectionString).Options;
        }

        /// <summary>
        /// Drops and creates the context's database, then its tables.
        /// </summary>
        public static void CreateDatabase(EventsContext context)
        {
            var creator = context.GetService<IRelationalDatabaseCreator>();
            creator.EnsureDeleted();
            creator.Create();
            // The EventGuid default names SQL Server's newid().
            context.Database.ExecuteSqlRaw("CREATE FUNCTION newid() RETURNS uuid AS 'SELECT gen_random_uuid()' LANGUAGE sql");
            creator.CreateTables();
            // Like SQL Server's rowversion, every insert and update writes a new 8-byte version.
            context.Database.ExecuteSqlRaw(@"
CREATE SEQUENCE event.rowversion;
CREATE FUNCTION event.next_rowversion() RETURNS trigger AS $$
BEGIN
    NEW.""RowVersion"" := int8send(nextval('event.rowversion'));
    RETURN NEW;
END $$ LANGUAGE plpgsql;
CREATE TRIGGER rowversion BEFORE INSERT OR UPDATE ON event.events
    FOR EACH ROW EXECUTE FUNCTION event.next_rowversion();");
        }
    }
}
