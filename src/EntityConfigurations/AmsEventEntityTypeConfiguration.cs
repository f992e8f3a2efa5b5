/*
 * Maps the AmsEvent entity onto the "events" table in the context's default schema for Entity
 * Framework Core. Configure sets a surrogate key and a unique alternate key, a row-version
 * concurrency column, column lengths, NOT NULL columns, server-side defaults, indexes and HiLo key
 * generation. EF Core applies it while building the model, and the migration snapshot records the
 * resulting schema. Properties and DomainEvents are excluded from the mapping, so they are never
 * read from or written to the table.
 */
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Ixdalin.Events.Infrastructure.EntityConfigurations
{
    public class AmsEventEntityTypeConfiguration : IEntityTypeConfiguration<AmsEvent>
    {
        /// <summary>
        /// Shared length for every id and client-id column, giving nvarchar(16) in the snapshot.
        /// </summary>
        const int _idLength = 16;

        public void Configure(EntityTypeBuilder<AmsEvent> builder)
        {
            // configure table
            builder.ToTable("events", EventsContext.DefaultSchema);

            // entity framework core requires a PrimaryKey
            builder.HasKey(ev => ev.Id);

            // alternate keys (unique)
            builder.HasAlternateKey(ev => ev.EventGuid);

            // The database regenerates this value on every insert and update, and EF Core uses it
            // as a concurrency token: an update or delete whose loaded value no longer matches the
            // stored row fails with DbUpdateConcurrencyException.
            builder.Property(ev => ev.RowVersion)
                .IsRowVersion();

            // configure column lengths

            builder.Property(e => e.EventTypeId)
                .HasMaxLength(32);

            builder.Property(e => e.ExternId)
                .HasMaxLength(64);

            // Because a SQL default exists, EF Core omits the column when the Guid is still
            // Guid.Empty on insert, and the database generates it with newid().
            builder.Property(e => e.EventGuid)
                    .HasDefaultValueSql("newid()");

            // If DomainId is null on insert, EF Core leaves the column out and the database stores
            // the default "ACE".
            builder.Property(e => e.DomainId)
                .HasMaxLength(8)
                .HasDefaultValue("ACE");

            builder.Property(e => e.DeviceId)
                .HasMaxLength(_idLength);

            builder.Property(e => e.DeviceName)
                .HasMaxLength(40);

            builder.Property(e => e.DeviceClientId)
                .HasMaxLength(_idLength);

            builder.Property(e => e.PersonId)
                .HasMaxLength(_idLength);

            builder.Property(e => e.PersonLastName)
                .HasMaxLength(80);

            builder.Property(e => e.PersonFirstName)
                .HasMaxLength(40);

            builder.Property(e => e.PersonNo)
                .HasMaxLength(12);

            builder.Property(e => e.PersonClientId)
                .HasMaxLength(_idLength);

            builder.Property(e => e.CredentialId)
                .HasMaxLength(_idLength);

            builder.Property(e => e.CredentialNo)
                .HasMaxLength(12);

            builder.Property(e => e.CredentialClientId)
                .HasMaxLength(_idLength);

            builder.Property(e => e.AreaId)
                .HasMaxLength(_idLength);

            builder.Property(e => e.AreaName)
                .HasMaxLength(50);

            builder.Property(e => e.AreaClientId)
                .HasMaxLength(_idLength);

            // A length above nvarchar's 4000-character limit makes SQL Server use nvarchar(max),
            // as the snapshot shows.
            builder.Property(e => e.Payload)
                .HasMaxLength(65536);

            builder.Property(e => e.UserName)
                .HasMaxLength(50);

            builder.Property(e => e.WorkstationName)
                .HasMaxLength(50);

            builder.Property(e => e.Text)
                .HasMaxLength(1024);

            // These become NOT NULL columns, so the database rejects an insert that leaves any of
            // the string columns null.
            builder.Property(e => e.EventGuid).IsRequired();
            builder.Property(e => e.DomainId).IsRequired();
            builder.Property(e => e.ExternId).IsRequired();
            builder.Property(e => e.EventTypeId).IsRequired();
            builder.Property(e => e.Payload).IsRequired();
            builder.Property(e => e.CreationTime).IsRequired();
            builder.Property(e => e.InsertTime).IsRequired();
            builder.Property(e => e.Text).IsRequired();

            // Ignored members get no column and are not persisted.
            builder.Ignore(e => e.Properties);
            builder.Ignore(e => e.DomainEvents);

            builder.HasIndex(e => e.DomainId);
            // ExternId must be unique across the whole table, not only within a domain.
            builder.HasIndex(e => e.ExternId).IsUnique();
            builder.HasIndex(e => e.EventTypeId);
            builder.HasIndex(e => e.PersonId);
            builder.HasIndex(e => e.PersonLastName);
            builder.HasIndex(e => e.PersonFirstName);
            builder.HasIndex(e => e.PersonNo);
            builder.HasIndex(e => e.PersonClientId);
            builder.HasIndex(e => e.CredentialId);
            builder.HasIndex(e => e.CredentialNo);
            builder.HasIndex(e => e.AreaId);
            builder.HasIndex(e => e.AreaName);
            builder.HasIndex(e => e.AreaClientId);
            builder.HasIndex(e => e.UserName);
            builder.HasIndex(e => e.WorkstationName);
            builder.HasIndex(e => e.DeviceId);
            builder.HasIndex(e => e.DeviceName);
            builder.HasIndex(e => e.DeviceClientId);
            builder.HasIndex(e => e.CreationTime);
            builder.HasIndex(e => e.InsertTime);
            // Composite unique index on the (DomainId, ExternId) pair.
            builder.HasIndex(e => new { e.DomainId, e.ExternId }).IsUnique();

            // Ids come from the "eventseq" sequence in blocks, so EF Core can assign keys before
            // the insert without a round trip for each row.
            builder.Property(e => e.Id)
                .UseHiLo("eventseq", EventsContext.DefaultSchema);
        }
    }
}
