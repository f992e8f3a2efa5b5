/*
 * Renames the required nvarchar(8) Domain column of event.events to DomainId and rebuilds the two
 * indexes that cover it, one plain and one unique on the column paired with ExternId. Down undoes
 * each step in mirrored order, so the database returns to the schema described by ExternIdType's
 * target model. BuildTargetModel changes no data: it only records, for EF Core, the whole model as
 * it stands once Up has run, including the unchanged ClientRequest table.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Ixdalin.Events.Infrastructure;

namespace Ixdalin.Events.Infrastructure.Migrations
{
    /// <summary>
    /// The migration id sorts after ExternIdType's id, so EF Core applies that migration first and
    /// this one after it, and records this id in its history table once Up succeeds.
    /// </summary>
    [DbContext(typeof(EventsContext))]
    [Migration("20191218093050_DomainId")]
    public class DomainId : Migration
    {
        /// <summary>
        /// The column is renamed in place, so every row keeps its domain value and the "ACE"
        /// default stays on the column.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both indexes that reference Domain are dropped first and recreated after the rename,
            // so their names match the new column as the snapshot expects.
            migrationBuilder.DropIndex(
                name: "IX_events_Domain",
                schema: "event",
                table: "events");

            // On SQL Server EF Core runs a migration's operations inside one transaction by
            // default, so if a later step fails, these drops are rolled back with it rather than
            // leaving the table without either index.
            migrationBuilder.DropIndex(
                name: "IX_events_Domain_ExternId",
                schema: "event",
                table: "events");

            // Only the name changes; type, required flag and default are not restated because a
            // rename leaves them as they are, which the DomainId property in the target model
            // below confirms.
            migrationBuilder.RenameColumn(
                name: "Domain",
                schema: "event",
                table: "events",
                newName: "DomainId");

            // The single-column index is kept alongside the composite one, matching
            // HasIndex("DomainId") in the target model, so lookups by domain alone still have an
            // index of their own.
            migrationBuilder.CreateIndex(
                name: "IX_events_DomainId",
                schema: "event",
                table: "events",
                column: "DomainId");

            // The pairs are the ones the dropped Domain index held unique, so this index builds on
            // a populated table.
            migrationBuilder.CreateIndex(
                name: "IX_events_DomainId_ExternId",
                schema: "event",
                table: "events",
                columns: new[] { "DomainId", "ExternId" },
                unique: true);
        }

        /// <summary>
        /// Mirrors Up in reverse: indexes first, then the rename back, then the indexes on the
        /// restored column; no domain value is lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The indexes named after DomainId are dropped before the rename back, so none
            // outlives it under a name that refers to a column that no longer exists.
            migrationBuilder.DropIndex(
                name: "IX_events_DomainId",
                schema: "event",
                table: "events");

            migrationBuilder.DropIndex(
                name: "IX_events_DomainId_ExternId",
                schema: "event",
                table: "events");

            migrationBuilder.RenameColumn(
                name: "DomainId",
                schema: "event",
                table: "events",
                newName: "Domain");

            // These names and columns match the Domain indexes in ExternIdType's target model, so
            // after Down the database again agrees with that earlier model.
            migrationBuilder.CreateIndex(
                name: "IX_events_Domain",
                schema: "event",
                table: "events",
                column: "Domain");

            migrationBuilder.CreateIndex(
                name: "IX_events_Domain_ExternId",
                schema: "event",
                table: "events",
                columns: new[] { "Domain", "ExternId" },
                unique: true);
        }

        /// <summary>
        /// Describes the schema after Up only; editing it changes no table, and it must stay in
        /// step with Up or EF Core's view of the database drifts from the real one.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Keys default to SQL Server identity columns unless a property chooses otherwise,
            // identifiers may be up to 128 characters, and the sequence eventseq lives in schema
            // event with type Int64.
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.0")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("Relational:Sequence:event.eventseq", "'eventseq', 'event', '1', '10', '', '', 'Int64', 'False'")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

            modelBuilder.Entity("Ixdalin.Events.Domain.AggregatesModel.EventsAggregate.AmsEvent", b =>
                {
                    // Id overrides the identity default with HiLo over event.eventseq: EF Core
                    // takes values from the sequence and assigns ids on the client, so an event
                    // has its id before the row is inserted.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint")
                        .HasAnnotation("SqlServer:HiLoSequenceName", "eventseq")
                        .HasAnnotation("SqlServer:HiLoSequenceSchema", "event")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.SequenceHiLo);

                    b.Property<string>("AreaClientId")
                        .HasColumnType("nvarchar(16)")
                        .HasMaxLength(16);

                    b.Property<string>("AreaId")
                        .HasColumnType("nvarchar(16)")
                        .HasMaxLength(16);

                    b.Property<string>("AreaName")
                        .HasColumnType("nvarchar(50)")
                        .HasMaxLength(50);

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

                    // Because of ValueGeneratedOnAdd with a default value, an event saved with
                    // DomainId left null is inserted without that column and the row gets "ACE";
                    // any non-null value is sent as given.
                    b.Property<string>("DomainId")
                        .IsRequired()
                        .ValueGeneratedOnAdd()
                        .HasColumnType("nvarchar(8)")
                        .HasMaxLength(8)
                        .HasDefaultValue("ACE");

                    // When EventGuid is left as Guid.Empty, the database fills it through newid();
                    // as the alternate key below it must be unique and cannot change once saved.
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

                    // The explicit nvarchar(max) column type means the database does not cap
                    // Payload at 65536 characters; that length lives only in the model.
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

                    // SQL Server rewrites rowversion on every write, and as a concurrency token
                    // its original value joins the WHERE clause of each update or delete; if zero
                    // rows match, SaveChanges throws DbUpdateConcurrencyException.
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

                    b.HasAlternateKey("EventGuid");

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

                    // ExternId is also unique on its own, independent of the domain it belongs to.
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

                    // This is the IX_events_DomainId_ExternId index that Up creates, so model and
                    // database agree on it.
                    b.HasIndex("DomainId", "ExternId")
                        .IsUnique();

                    b.ToTable("events","event");
                });

            // ClientRequest is not touched by this migration; it appears because the target model
            // lists every entity of EventsContext.
            modelBuilder.Entity("Ixdalin.Events.Infrastructure.Idempotency.ClientRequest", b =>
                {
                    // No database default is set for Id, so EF Core generates the Guid on the
                    // client when the entity leaves it empty.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // Time is datetime2 and, unlike the event times, carries no offset.
                    b.Property<DateTime>("Time")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.ToTable("requests","event");
                });
#pragma warning restore 612, 618
        }
    }
}
