/*
 * Changes EventTypeId on the events table from int to a string of up to 32 characters, and adds
 * two new columns, Domain and EventGuid, that are both required. Up fills the new columns for
 * existing rows through their database defaults before it adds the constraints that depend on
 * those values: a unique constraint on EventGuid and indexes on Domain. Down drops those
 * constraints first, then the columns, then turns EventTypeId back into int. BuildTargetModel
 * records the resulting model, in which the event number column is still called EventNo.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Ixdalin.Events.Infrastructure.Migrations
{
    /// <summary>
    /// Its migration ID sorts before the ExternId one, so this step runs first and creates the
    /// IX_events_Domain_EventNo index that ExternId later drops and rebuilds.
    /// </summary>
    [DbContext(typeof(EventsContext))]
    [Migration("20191217150438_NewColumns")]
    public class NewColumns : Migration
    {
        /// <summary>
        /// Columns are added before the constraints and indexes that reference them; reversing that
        /// order would fail because the referenced columns would not exist yet.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing integer values are converted to text, so a stored 7 becomes "7"; the column
            // stays NOT NULL, so a null value can never be written.
            migrationBuilder.AlterColumn<string>(
                name: "EventTypeId",
                schema: "event",
                table: "events",
                maxLength: 32,
                nullable: false,
                oldClrType: typeof(int),
                oldType: "int");

            // Adding a NOT NULL column with a default fills every existing row with "ACE", which
            // is what lets the column be required on a table that already holds data.
            migrationBuilder.AddColumn<string>(
                name: "Domain",
                schema: "event",
                table: "events",
                maxLength: 8,
                nullable: false,
                defaultValue: "ACE");

            // For existing rows SQL Server evaluates newid() once per row, so each row gets its
            // own GUID rather than one shared value.
            migrationBuilder.AddColumn<Guid>(
                name: "EventGuid",
                schema: "event",
                table: "events",
                nullable: false,
                defaultValueSql: "newid()");

            // This only succeeds because the column above gave every row a distinct GUID; a
            // repeated value would make the constraint creation fail.
            migrationBuilder.AddUniqueConstraint(
                name: "AK_events_EventGuid",
                schema: "event",
                table: "events",
                column: "EventGuid");

            migrationBuilder.CreateIndex(
                name: "IX_events_Domain",
                schema: "event",
                table: "events",
                column: "Domain");

            // Existing rows all get Domain "ACE" at this point, so the pair (Domain, EventNo) is
            // unique exactly when EventNo is; for example, rows with EventNo 1 and 2 become
            // ("ACE", 1) and ("ACE", 2). After this, two events in different Domains may share an
            // EventNo only if nothing else prevents it.
            migrationBuilder.CreateIndex(
                name: "IX_events_Domain_EventNo",
                schema: "event",
                table: "events",
                columns: new[] { "Domain", "EventNo" },
                unique: true);
        }

        /// <summary>
        /// Undoes Up in reverse order, and the data held in Domain and EventGuid is lost when those
        /// columns go.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // SQL Server refuses to drop a column that an index or constraint still uses, so the
            // unique constraint and both indexes are removed before the columns.
            migrationBuilder.DropUniqueConstraint(
                name: "AK_events_EventGuid",
                schema: "event",
                table: "events");

            migrationBuilder.DropIndex(
                name: "IX_events_Domain",
                schema: "event",
                table: "events");

            migrationBuilder.DropIndex(
                name: "IX_events_Domain_EventNo",
                schema: "event",
                table: "events");

            migrationBuilder.DropColumn(
                name: "Domain",
                schema: "event",
                table: "events");

            migrationBuilder.DropColumn(
                name: "EventGuid",
                schema: "event",
                table: "events");

            // Converting back succeeds only if every EventTypeId holds integer text, such as "12"
            // becoming 12; any other text makes SQL Server reject the whole change.
            migrationBuilder.AlterColumn<int>(
                name: "EventTypeId",
                schema: "event",
                table: "events",
                type: "int",
                nullable: false,
                oldClrType: typeof(string),
                oldMaxLength: 32);
        }

        /// <summary>
        /// Describes the full schema after Up: EventTypeId as nvarchar(32), Domain with its "ACE"
        /// default, EventGuid from newid(), and EventNo under its old name.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // The identity-column default applies model-wide, while Id below overrides it with
            // HiLo values drawn from the event.eventseq sequence declared here.
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.0")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("Relational:Sequence:event.eventseq", "'eventseq', 'event', '1', '10', '', '', 'Int64', 'False'")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            modelBuilder.Entity("Ixdalin.Events.Domain.AggregatesModel.EventsAggregate.AmsEvent", b =>
                {
                    // HiLo lets EF Core hand out Ids from reserved blocks on the client, so
                    // several events can be added and keyed before one round trip saves them.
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

                    // ValueGeneratedOnAdd with a default means EF Core omits Domain from an INSERT
                    // that gives no value, and the database stores "ACE".
                    b.Property<string>("Domain")
                        .IsRequired()
                        .ValueGeneratedOnAdd()
                        .HasColumnType("nvarchar(8)")
                        .HasMaxLength(8)
                        .HasDefaultValue("ACE");

                    b.Property<Guid>("EventGuid")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier")
                        .HasDefaultValueSql("newid()");

                    // A required bigint with no default, so callers must set EventNo on every
                    // insert.
                    b.Property<long>("EventNo")
                        .HasColumnType("bigint");

                    // A required string of at most 32 characters.
                    b.Property<string>("EventTypeId")
                        .IsRequired()
                        .HasColumnType("nvarchar(32)")
                        .HasMaxLength(32);

                    b.Property<DateTimeOffset>("InsertTime")
                        .HasColumnType("datetimeoffset");

                    // The 65536 limit lies beyond nvarchar(n)'s 4000-character range, so the
                    // column is nvarchar(max) and the database does not enforce the limit.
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

                    // As a concurrency token, the rowversion value goes into the WHERE of each
                    // update and delete; if another write changed it first, no row matches and EF
                    // Core throws DbUpdateConcurrencyException.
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

                    // The alternate key is the model side of the AK_events_EventGuid constraint
                    // that Up creates.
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

                    // Unique on EventNo by itself, across all Domains.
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

                    // The model side of IX_events_Domain_EventNo; Up creates this index.
                    b.HasIndex("Domain", "EventNo")
                        .IsUnique();

                    b.ToTable("events","event");
                });

            // The requests table is unchanged by this migration and appears here only because the
            // target model lists every entity.
            modelBuilder.Entity("Ixdalin.Events.Infrastructure.Idempotency.ClientRequest", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime>("Time")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.ToTable("requests","event");
                });
#pragma warning restore 612, 618
        }
    }
}
