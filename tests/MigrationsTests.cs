/*
 * Checks the migrations through the design-time factory's context. The full script must contain
 * each migration's key statement, followed by its history insert, in the order the migrations were
 * made. The script from DomainId back to ExternIdType must rename DomainId back to Domain and drop
 * no column, so reverting keeps each row's data.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Xunit;

namespace Ixdalin.Events.Infrastructure.Tests
{
    public class MigrationsTests
    {
        [Fact]
        public void DesignFactoryContext_ScriptsTheFiveMigrationsInOrder()
        {
            using var context = new EventsContextDesignFactory().CreateDbContext(new string[0]);

            var migrator = context.GetService<IMigrator>();
            // Without arguments the script runs from an empty database up to the last migration.
            var script = migrator.GenerateScript();

            // Each migration's own statement, then its history row, in the order they were made.
            var expected = new[]
            {
                "CREATE SEQUENCE [event].[eventseq] START WITH 1 INCREMENT BY 10",
                "N'20190920141417_Initial'",
                "ADD [EventGuid] uniqueidentifier NOT NULL DEFAULT (newid())",
                "N'20191217150438_NewColumns'",
                "EXEC sp_rename N'[event].[events].[EventNo]', N'ExternId', 'COLUMN'",
                "N'20191217150736_ExternId'",
                "ALTER COLUMN [ExternId] nvarchar(64) NOT NULL",
                "N'20191217152139_ExternIdType'",
                "EXEC sp_rename N'[event].[events].[Domain]', N'DomainId', 'COLUMN'",
                "N'20191218093050_DomainId'",
            };
            var position = 0;
            foreach (var statement in expected)
            {
                // Searching from the previous match's position makes the check fail when a
                // statement appears earlier than the one before it.
                var found = script.IndexOf(statement, position, System.StringComparison.Ordinal);
                Assert.True(found >= 0, $"'{statement}' missing or out of order");
                position = found;
            }

            // Reverting DomainId renames the column back, so each row keeps its domain.
            var down = migrator.GenerateScript("DomainId", "ExternIdType");
            Assert.Contains("EXEC sp_rename N'[event].[events].[DomainId]', N'Domain', 'COLUMN'", down);
            Assert.DoesNotContain("DROP COLUMN", down);
        }
    }
}
