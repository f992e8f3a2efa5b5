/*
 * Creates the event schema with a hi-lo id sequence, an events table indexed on most of its lookup
 * columns and a requests table, and removes them again on rollback. Up works in dependency order:
 * the schema first because everything else lives in it, then the sequence, the two tables, and
 * last the indexes, which need their table to exist. Down drops both tables and then the sequence.
 * BuildTargetModel records the EF Core model these objects match, so its lengths, required flags
 * and indexes must agree with what Up creates.
 */
using Ixdalin.Events.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace Ixdalin.Events.Infrastructure.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to EventsContext, and the migration id sorts it
    /// among that context's migrations when EF decides which ones still need applying.
    /// </summary>
    [DbContext(typeof(EventsContext))]
    [Migration("20190920141417_Initial")]
    public class Initial : Migration
    {
        /// <summary>
        /// Applies the migration; each call below becomes one DDL statement run in the order
        /// written.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The schema has to exist before the sequence and tables that are created inside it.
            migrationBuilder.EnsureSchema(
                name: "event");

            // Supplies events ids under EF's hi-lo scheme: each fetch reserves a block of 10, so a
            // fetch returning 1 lets the client assign ids 1 to 10 without another database round
            // trip, and the next fetch returning 11 covers 11 to 20.
            migrationBuilder.CreateSequence<long>(
                name: "eventseq",
                schema: "event",
                incrementBy: 10);

            // Id is a plain bigint with no identity, because the client fills it from eventseq
            // before inserting; RowVersion becomes a server-maintained rowversion column, and
            // Payload's length above 4000 makes it nvarchar(max) on SQL Server.
            migrationBuilder.CreateTable(
                name: "events",
                schema: "event",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false),
                    RowVersion = table.Column<byte[]>(rowVersion: true, nullable: true),
                    EventNo = table.Column<long>(nullable: false),
                    EventTypeId = table.Column<int>(nullable: false),
                    CreationTime = table.Column<DateTimeOffset>(nullable: false),
                    InsertTime = table.Column<DateTimeOffset>(nullable: false),
                    Text = table.Column<string>(maxLength: 1024, nullable: false),
                    UserName = table.Column<string>(maxLength: 50, nullable: true),
                    WorkstationName = table.Column<string>(maxLength: 50, nullable: true),
                    DeviceId = table.Column<string>(maxLength: 16, nullable: true),
                    DeviceName = table.Column<string>(maxLength: 40, nullable: true),
                    DeviceClientId = table.Column<string>(maxLength: 16, nullable: true),
                    PersonId = table.Column<string>(maxLength: 16, nullable: true),
                    PersonLastName = table.Column<string>(maxLength: 80, nullable: true),
                    PersonFirstName = table.Column<string>(maxLength: 40, nullable: true),
                    PersonNo = table.Column<string>(maxLength: 12, nullable: true),
                    PersonClientId = table.Column<string>(maxLength: 16, nullable: true),
                    CredentialId = table.Column<string>(maxLength: 16, nullable: true),
                    CredentialNo = table.Column<string>(maxLength: 12, nullable: true),
                    CredentialClientId = table.Column<string>(maxLength: 16, nullable: true),
                    AreaId = table.Column<string>(maxLength: 16, nullable: true),
                    AreaName = table.Column<string>(maxLength: 50, nullable: true),
                    AreaClientId = table.Column<string>(maxLength: 16, nullable: true),
                    Payload = table.Column<string>(maxLength: 65536, nullable: false)
                },
                constraints: table =>
                {
                    // Rows are keyed by the sequence-assigned Id, not by EventNo.
                    table.PrimaryKey("PK_events", x => x.Id);
                });

            // Name has no maximum length, so it maps to nvarchar(max), and Time is stored without
            // a UTC offset, unlike the DateTimeOffset columns of events.
            migrationBuilder.CreateTable(
                name: "requests",
                schema: "event",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Name = table.Column<string>(nullable: false),
                    Time = table.Column<DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_requests", x => x.Id);
                });

            // Nineteen single-column indexes follow, all non-unique except EventNo; Text, Payload,
            // RowVersion and CredentialClientId get none, so filtering on those scans the table.
            migrationBuilder.CreateIndex(
                name: "IX_events_AreaClientId",
                schema: "event",
                table: "events",
                column: "AreaClientId");

            migrationBuilder.CreateIndex(
                name: "IX_events_AreaId",
                schema: "event",
                table: "events",
                column: "AreaId");

            migrationBuilder.CreateIndex(
                name: "IX_events_AreaName",
                schema: "event",
                table: "events",
                column: "AreaName");

            migrationBuilder.CreateIndex(
                name: "IX_events_CreationTime",
                schema: "event",
                table: "events",
                column: "CreationTime");

            migrationBuilder.CreateIndex(
                name: "IX_events_CredentialId",
                schema: "event",
                table: "events",
                column: "CredentialId");

            migrationBuilder.CreateIndex(
                name: "IX_events_CredentialNo",
                schema: "event",
                table: "events",
                column: "CredentialNo");

            migrationBuilder.CreateIndex(
                name: "IX_events_DeviceClientId",
                schema: "event",
                table: "events",
                column: "DeviceClientId");

            migrationBuilder.CreateIndex(
                name: "IX_events_DeviceId",
                schema: "event",
                table: "events",
                column: "DeviceId");

            migrationBuilder.CreateIndex(
                name: "IX_events_DeviceName",
                schema: "event",
                table: "events",
                column: "DeviceName");

            // The unique flag makes the database reject a second event carrying an EventNo that is
            // already stored.
            migrationBuilder.CreateIndex(
                name: "IX_events_EventNo",
                schema: "event",
                table: "events",
                column: "EventNo",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_events_EventTypeId",
                schema: "event",
                table: "events",
                column: "EventTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_events_InsertTime",
                schema: "event",
                table: "events",
                column: "InsertTime");

            migrationBuilder.CreateIndex(
                name: "IX_events_PersonClientId",
                schema: "event",
                table: "events",
                column: "PersonClientId");

            migrationBuilder.CreateIndex(
                name: "IX_events_PersonFirstName",
                schema: "event",
                table: "events",
                column: "PersonFirstName");

            migrationBuilder.CreateIndex(
                name: "IX_events_PersonId",
                schema: "event",
                table: "events",
                column: "PersonId");

            migrationBuilder.CreateIndex(
                name: "IX_events_PersonLastName",
                schema: "event",
                table: "events",
                column: "PersonLastName");

            migrationBuilder.CreateIndex(
                name: "IX_events_PersonNo",
                schema: "event",
                table: "events",
                column: "PersonNo");

            migrationBuilder.CreateIndex(
                name: "IX_events_UserName",
                schema: "event",
                table: "events",
                column: "UserName");

            migrationBuilder.CreateIndex(
                name: "IX_events_WorkstationName",
                schema: "event",
                table: "events",
                column: "WorkstationName");
        }

        /// <summary>
        /// Reverts Up; indexes and primary keys go away with their tables, so no DropIndex calls
        /// are needed.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "events",
                schema: "event");

            migrationBuilder.DropTable(
                name: "requests",
                schema: "event");

            // Dropped after the tables, reversing the order in which Up created them.
            migrationBuilder.DropSequence(
                name: "eventseq",
                schema: "event");
        }

        /// <summary>
        /// Describes the model as it stands once this migration is applied; EF compares it with the
        /// current model to work out what a later migration must change.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Identity is the model-wide default for generated keys, but the events Id below
            // overrides it with the hi-lo sequence, whose annotation repeats the name, schema and
            // increment of 10 used in Up.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.4-servicing-10062")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("Relational:Sequence:event.eventseq", "'eventseq', 'event', '1', '10', '', '', 'Int64', 'False'")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // The entity is named by a string rather than a type, so this snapshot does not depend
            // on the domain class still existing under that name.
            modelBuilder.Entity("Ixdalin.Events.Domain.AggregatesModel.EventsAggregate.AmsEvent", b =>
                {
                    // ValueGeneratedOnAdd together with SequenceHiLo makes EF fill Id from
                    // eventseq when the entity is added, matching the non-identity column created
                    // in Up.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:HiLoSequenceName", "eventseq")
                        .HasAnnotation("SqlServer:HiLoSequenceSchema", "event")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.SequenceHiLo);

                    b.Property<string>("AreaClientId")
                        .HasMaxLength(16);

                    b.Property<string>("AreaId")
                        .HasMaxLength(16);

                    b.Property<string>("AreaName")
                        .HasMaxLength(50);

                    b.Property<DateTimeOffset>("CreationTime");

                    b.Property<string>("CredentialClientId")
                        .HasMaxLength(16);

                    b.Property<string>("CredentialId")
                        .HasMaxLength(16);

                    b.Property<string>("CredentialNo")
                        .HasMaxLength(12);

                    b.Property<string>("DeviceClientId")
                        .HasMaxLength(16);

                    b.Property<string>("DeviceId")
                        .HasMaxLength(16);

                    b.Property<string>("DeviceName")
                        .HasMaxLength(40);

                    b.Property<long>("EventNo");

                    b.Property<int>("EventTypeId");

                    b.Property<DateTimeOffset>("InsertTime");

                    // Required and capped at 65536 characters, matching the non-null Payload
                    // column.
                    b.Property<string>("Payload")
                        .IsRequired()
                        .HasMaxLength(65536);

                    b.Property<string>("PersonClientId")
                        .HasMaxLength(16);

                    b.Property<string>("PersonFirstName")
                        .HasMaxLength(40);

                    b.Property<string>("PersonId")
                        .HasMaxLength(16);

                    b.Property<string>("PersonLastName")
                        .HasMaxLength(80);

                    b.Property<string>("PersonNo")
                        .HasMaxLength(12);

                    // As a concurrency token, the value loaded with the entity is placed in the
                    // WHERE clause of updates and deletes, so a row changed by someone else in
                    // between matches nothing and EF throws DbUpdateConcurrencyException.
                    b.Property<byte[]>("RowVersion")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    // Required and capped at 1024 characters, which EF validates against the
                    // nvarchar(1024) column.
                    b.Property<string>("Text")
                        .IsRequired()
                        .HasMaxLength(1024);

                    b.Property<string>("UserName")
                        .HasMaxLength(50);

                    b.Property<string>("WorkstationName")
                        .HasMaxLength(50);

                    b.HasKey("Id");

                    b.HasIndex("AreaClientId");

                    b.HasIndex("AreaId");

                    b.HasIndex("AreaName");

                    b.HasIndex("CreationTime");

                    b.HasIndex("CredentialId");

                    b.HasIndex("CredentialNo");

                    b.HasIndex("DeviceClientId");

                    b.HasIndex("DeviceId");

                    b.HasIndex("DeviceName");

                    // The unique EventNo index is the one index here whose settings go beyond the
                    // column name, matching the unique flag in Up.
                    b.HasIndex("EventNo")
                        .IsUnique();

                    b.HasIndex("EventTypeId");

                    b.HasIndex("InsertTime");

                    b.HasIndex("PersonClientId");

                    b.HasIndex("PersonFirstName");

                    b.HasIndex("PersonId");

                    b.HasIndex("PersonLastName");

                    b.HasIndex("PersonNo");

                    b.HasIndex("UserName");

                    b.HasIndex("WorkstationName");

                    // Maps the entity to events in the event schema, not to the default schema.
                    b.ToTable("events","event");
                });

            // Backs the requests table, holding one row per request identified by Id, with the
            // required Name and a Time.
            modelBuilder.Entity("Ixdalin.Events.Infrastructure.Idempotency.ClientRequest", b =>
                {
                    // With ValueGeneratedOnAdd, EF generates a Guid client-side when a new entity
                    // arrives with an empty Id, so the column needs no database default.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // IsRequired with no maximum length is what makes Up create Name as a non-null
                    // nvarchar(max).
                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<DateTime>("Time");

                    b.HasKey("Id");

                    // Maps the entity to requests in the event schema, next to the events table.
                    b.ToTable("requests","event");
                });
#pragma warning restore 612, 618
        }
    }
}
