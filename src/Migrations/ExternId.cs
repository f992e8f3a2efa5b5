/*
 * Renames the events table's EventNo column to ExternId in the event schema and carries its two
 * unique indexes over to the new name. Up drops the indexes named after the old column, renames
 * the column, then recreates both indexes under names built from the new column. Down runs the
 * same steps in mirror order, so the two methods undo each other. BuildTargetModel records the
 * whole model as it stands after Up, which EF Core uses as the state this migration leaves behind.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Ixdalin.Events.Infrastructure.Migrations
{
    /// <summary>
    /// EF Core applies migrations in the order of their IDs, and this ID sorts after the NewColumns
    /// one, so this step always runs on a table that already has Domain, EventGuid and the
    /// Domain/EventNo index.
    /// </summary>
    [DbContext(typeof(EventsContext))]
    [Migration("20191217150736_ExternId")]
    public class ExternId : Migration
    {
        /// <summary>
        /// The order matters: the indexes must be gone before the rename, and the new ones can only
        /// be created once the ExternId column exists.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both indexes are dropped only so they can come back under names derived from the new
            // column, IX_events_ExternId and IX_events_Domain_ExternId, which are the names the
            // target model expects.
            migrationBuilder.DropIndex(
                name: "IX_events_EventNo",
                schema: "event",
                table: "events");

            migrationBuilder.DropIndex(
                name: "IX_events_Domain_EventNo",
                schema: "event",
                table: "events");

            // A rename keeps every stored value in place, so existing EventNo numbers become
            // ExternId numbers with no copy or data loss.
            migrationBuilder.RenameColumn(
                name: "EventNo",
                schema: "event",
                table: "events",
                newName: "ExternId");

            // Recreating the unique index cannot meet duplicates, because the same values were
            // already held unique under the EventNo index dropped above.
            migrationBuilder.CreateIndex(
                name: "IX_events_ExternId",
                schema: "event",
                table: "events",
                column: "ExternId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_events_Domain_ExternId",
                schema: "event",
                table: "events",
                columns: new[] { "Domain", "ExternId" },
                unique: true);
        }

        /// <summary>
        /// Each step reverses one step of Up, in reverse order: new indexes out, column renamed
        /// back, old indexes recreated.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_events_ExternId",
                schema: "event",
                table: "events");

            migrationBuilder.DropIndex(
                name: "IX_events_Domain_ExternId",
                schema: "event",
                table: "events");

            migrationBuilder.RenameColumn(
                name: "ExternId",
                schema: "event",
                table: "events",
                newName: "EventNo");

            migrationBuilder.CreateIndex(
                name: "IX_events_EventNo",
                schema: "event",
                table: "events",
                column: "EventNo",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_events_Domain_EventNo",
                schema: "event",
                table: "events",
                columns: new[] { "Domain", "EventNo" },
                unique: true);
        }

        /// <summary>
        /// Describes the full schema after Up; it matches the NewColumns target model except that
        /// EventNo is now ExternId in the property and in both unique indexes.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // The model-wide default is identity columns, but Id below overrides it with HiLo; the
            // sequence annotation declares event.eventseq, the sequence that HiLo draws from.
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.0")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("Relational:Sequence:event.eventseq", "'eventseq', 'event', '1', '10', '', '', 'Int64', 'False'")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            modelBuilder.Entity("Ixdalin.Events.Domain.AggregatesModel.EventsAggregate.AmsEvent", b =>
                {
                    // With HiLo, EF Core reserves blocks of values from event.eventseq and assigns
                    // Ids on the client, so a new event has its Id before SaveChanges reaches the
                    // database.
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

                    // Because Domain has a database default, EF Core leaves it out of the INSERT
                    // when the entity holds no value, so a new event saved without a Domain is
                    // stored as "ACE".
                    b.Property<string>("Domain")
                        .IsRequired()
                        .ValueGeneratedOnAdd()
                        .HasColumnType("nvarchar(8)")
                        .HasMaxLength(8)
                        .HasDefaultValue("ACE");

                    // The database fills EventGuid from newid() when the insert supplies none;
                    // together with the alternate key below, each row gets a distinct GUID.
                    b.Property<Guid>("EventGuid")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier")
                        .HasDefaultValueSql("newid()");

                    b.Property<string>("EventTypeId")
                        .IsRequired()
                        .HasColumnType("nvarchar(32)")
                        .HasMaxLength(32);

                    // A non-nullable bigint with no default, so every insert must supply ExternId
                    // itself.
                    b.Property<long>("ExternId")
                        .HasColumnType("bigint");

                    b.Property<DateTimeOffset>("InsertTime")
                        .HasColumnType("datetimeoffset");

                    // 65536 is beyond the 4000-character limit of nvarchar(n), so the column is
                    // nvarchar(max) and the database itself does not cap the length.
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

                    // SQL Server changes a rowversion value on every write; as a concurrency token
                    // EF Core adds it to the WHERE of updates and deletes, so saving a row another
                    // writer changed since it was read throws DbUpdateConcurrencyException.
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

                    // Making EventGuid an alternate key gives it a unique constraint and lets it
                    // serve as a foreign-key target; EF Core does not allow it to change once the
                    // entity is saved.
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

                    b.HasIndex("Domain");

                    b.HasIndex("EventTypeId");

                    // Unique on ExternId alone, so an insert fails if any existing event in any
                    // Domain already has that ExternId.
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

                    b.HasIndex("Domain", "ExternId")
                        .IsUnique();

                    b.ToTable("events","event");
                });

            // The second table in the event schema; its Guid key has no SQL default, so EF Core
            // generates Id values on the client when rows are added.
            modelBuilder.Entity("Ixdalin.Events.Infrastructure.Idempotency.ClientRequest", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // Stored as datetime2 from a DateTime, which keeps no UTC offset, unlike the
                    // datetimeoffset times on events.
                    b.Property<DateTime>("Time")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.ToTable("requests","event");
                });
#pragma warning restore 612, 618
        }
    }
}
