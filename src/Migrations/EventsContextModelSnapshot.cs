/*
 * EF Core's recorded model as of the latest migration, for EventsContext on SQL Server. When a new
 * migration is added, EF Core compares this snapshot with the current model built from the two
 * configuration classes, and the differences become that migration's operations. It repeats those
 * configurations with the resolved SQL Server column types: ids are nvarchar(16), lengths over
 * 4000 become nvarchar(max), and Guids map to uniqueidentifier. Both tables live in the "event"
 * schema. Changing a configuration without adding a migration leaves this snapshot and the
 * database schema behind the model.
 */
using System;
using Ixdalin.Events.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Ixdalin.Events.Infrastructure.Migrations
{
    /// <summary>
    /// Ties this snapshot to EventsContext.
    /// </summary>
    [DbContext(typeof(EventsContext))]
    class EventsContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            // The sequence annotation lists name, schema, start value 1, increment 10, empty
            // minimum and maximum, type Int64 and no cycling. IdentityColumn is the model-wide
            // default, and Id overrides it with SequenceHiLo.
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.0")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("Relational:Sequence:event.eventseq", "'eventseq', 'event', '1', '10', '', '', 'Int64', 'False'")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            modelBuilder.Entity("Ixdalin.Events.Domain.AggregatesModel.EventsAggregate.AmsEvent", b =>
                {
                    // With increment 10, each sequence fetch reserves a block of ten ids. A fetch
                    // returning 1 lets EF Core assign ids 1 to 10 in memory, and the next fetch,
                    // returning 11, covers 11 to 20.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint")
                        .HasAnnotation("SqlServer:HiLoSequenceName", "eventseq")
                        .HasAnnotation("SqlServer:HiLoSequenceSchema", "event")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.SequenceHiLo);

                    b.Property<string>("AreaClientId")
                        .HasColumnType("nvarchar(16)")
                        .HasMaxLength(16);

                    b.Property<string>("AreaId")
                        .HasColumnType("nvarchar(16)")
                        .HasMaxLength(16);

                    b.Property<string>("AreaName")
                        .HasColumnType("nvarchar(50)")
                        .HasMaxLength(50);

                    // DateTimeOffset is a non-nullable value type, so the column is NOT NULL
                    // without an explicit IsRequired.
                    b.Property<DateTimeOffset>("CreationTime")
                        .HasColumnType("datetimeoffset");

                    b.Property<string>("CredentialClientId")
                        .HasColumnType("nvarchar(16)")
                        .HasMaxLength(16);

                    b.Property<string>("CredentialId")
                        .HasColumnType("nvarchar(16)")
                        .HasMaxLength(16);

                    b.Property<string>("CredentialNo")
                        .HasColumnType("nvarchar(12)")
                        .HasMaxLength(12);

                    b.Property<string>("DeviceClientId")
                        .HasColumnType("nvarchar(16)")
                        .HasMaxLength(16);

                    b.Property<string>("DeviceId")
                        .HasColumnType("nvarchar(16)")
                        .HasMaxLength(16);

                    b.Property<string>("DeviceName")
                        .HasColumnType("nvarchar(40)")
                        .HasMaxLength(40);

                    // ValueGeneratedOnAdd comes from the "ACE" default value.
                    b.Property<string>("DomainId")
                        .IsRequired()
                        .ValueGeneratedOnAdd()
                        .HasColumnType("nvarchar(8)")
                        .HasMaxLength(8)
                        .HasDefaultValue("ACE");

                    // Marked as generated on add because of the newid() SQL default.
                    b.Property<Guid>("EventGuid")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier")
                        .HasDefaultValueSql("newid()");

                    b.Property<string>("EventTypeId")
                        .IsRequired()
                        .HasColumnType("nvarchar(32)")
                        .HasMaxLength(32);

                    b.Property<string>("ExternId")
                        .IsRequired()
                        .HasColumnType("nvarchar(64)")
                        .HasMaxLength(64);

                    b.Property<DateTimeOffset>("InsertTime")
                        .HasColumnType("datetimeoffset");

                    // The configured 65536 limit maps to nvarchar(max), since it exceeds
                    // nvarchar's 4000-character limit.
                    b.Property<string>("Payload")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)")
                        .HasMaxLength(65536);

                    b.Property<string>("PersonClientId")
                        .HasColumnType("nvarchar(16)")
                        .HasMaxLength(16);

                    b.Property<string>("PersonFirstName")
                        .HasColumnType("nvarchar(40)")
                        .HasMaxLength(40);

                    b.Property<string>("PersonId")
                        .HasColumnType("nvarchar(16)")
                        .HasMaxLength(16);

                    b.Property<string>("PersonLastName")
                        .HasColumnType("nvarchar(80)")
                        .HasMaxLength(80);

                    b.Property<string>("PersonNo")
                        .HasColumnType("nvarchar(12)")
                        .HasMaxLength(12);

                    // A rowversion column is set by SQL Server on every insert and update, hence
                    // ValueGeneratedOnAddOrUpdate.
                    b.Property<byte[]>("RowVersion")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<string>("Text")
                        .IsRequired()
                        .HasColumnType("nvarchar(1024)")
                        .HasMaxLength(1024);

                    b.Property<string>("UserName")
                        .HasColumnType("nvarchar(50)")
                        .HasMaxLength(50);

                    b.Property<string>("WorkstationName")
                        .HasColumnType("nvarchar(50)")
                        .HasMaxLength(50);

                    b.HasKey("Id");

                    // The alternate key adds a unique constraint on EventGuid.
                    b.HasAlternateKey("EventGuid");

                    // Indexes appear here in alphabetical order, not in configuration order.
                    b.HasIndex("AreaClientId");

                    b.HasIndex("AreaId");

                    b.HasIndex("AreaName");

                    b.HasIndex("CreationTime");

                    b.HasIndex("CredentialId");

                    b.HasIndex("CredentialNo");

                    b.HasIndex("DeviceClientId");

                    b.HasIndex("DeviceId");

                    b.HasIndex("DeviceName");

                    b.HasIndex("DomainId");

                    b.HasIndex("EventTypeId");

                    b.HasIndex("ExternId")
                        .IsUnique();

                    b.HasIndex("InsertTime");

                    b.HasIndex("PersonClientId");

                    b.HasIndex("PersonFirstName");

                    b.HasIndex("PersonId");

                    b.HasIndex("PersonLastName");

                    b.HasIndex("PersonNo");

                    b.HasIndex("UserName");

                    b.HasIndex("WorkstationName");

                    // Composite unique index matching the (DomainId, ExternId) configuration.
                    b.HasIndex("DomainId", "ExternId")
                        .IsUnique();

                    b.ToTable("events", "event");
                });

            modelBuilder.Entity("Ixdalin.Events.Infrastructure.Idempotency.ClientRequest", b =>
                {
                    // EF Core generates a Guid for a Guid key left empty on add, but
                    // RequestManager always sets Id itself.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // datetime2 stores no DateTimeKind, so a value written from DateTime.UtcNow
                    // reads back with Kind Unspecified.
                    b.Property<DateTime>("Time")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.ToTable("requests", "event");
                });
        }
    }
}
