/*
 * Converts ExternId in event.events from a bigint to a required nvarchar(64) string, and Down
 * converts it back. The target model records the schema once Up has run, with the domain column
 * still named Domain and both ExternId indexes in place. The DomainId migration builds on exactly
 * this model when it renames that column.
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
    /// The id sorts before DomainId's, so EF Core applies this migration first.
    /// </summary>
    [DbContext(typeof(EventsContext))]
    [Migration("20191217152139_ExternIdType")]
    public class ExternIdType : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing numbers convert to their decimal text, e.g. 12345 becomes "12345"; the
            // longest bigint, -9223372036854775808, is 20 characters, well within the 64 allowed.
            migrationBuilder.AlterColumn<string>(
                name: "ExternId",
                schema: "event",
                table: "events",
                maxLength: 64,
                nullable: false,
                oldClrType: typeof(long),
                oldType: "bigint");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Converting back succeeds only if every ExternId is the text of an integer within
            // bigint range; a value such as "A-17" makes the statement fail, and the migration's
            // transaction rolls back.
            migrationBuilder.AlterColumn<long>(
                name: "ExternId",
                schema: "event",
                table: "events",
                type: "bigint",
                nullable: false,
                oldClrType: typeof(string),
                oldMaxLength: 64);
        }

        /// <summary>
        /// Records the model after Up only; it alters no table and is the state the DomainId
        /// migration starts from.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Model-wide settings: identity columns by default, identifiers up to 128 characters,
            // and the Int64 sequence eventseq in schema event.
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.0")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("Relational:Sequence:event.eventseq", "'eventseq', 'event', '1', '10', '', '', 'Int64', 'False'")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

            modelBuilder.Entity("Ixdalin.Events.Domain.AggregatesModel.EventsAggregate.AmsEvent", b =>
                {
                    // HiLo over event.eventseq lets EF Core assign Id on the client from sequence
                    // values, overriding the identity default set above.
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

                    // At this point the column is still Domain; a null value on insert is left out
                    // so the database default "ACE" applies.
                    b.Property<string>("Domain")
                        .IsRequired()
                        .ValueGeneratedOnAdd()
                        .HasColumnType("nvarchar(8)")
                        .HasMaxLength(8)
                        .HasDefaultValue("ACE");

                    // Filled by newid() when left as Guid.Empty, and unique because it is the
                    // alternate key.
                    b.Property<Guid>("EventGuid")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier")
                        .HasDefaultValueSql("newid()");

                    b.Property<string>("EventTypeId")
                        .IsRequired()
                        .HasColumnType("nvarchar(32)")
                        .HasMaxLength(32);

                    // Matches what Up produces: required, nvarchar(64), max length 64.
                    b.Property<string>("ExternId")
                        .IsRequired()
                        .HasColumnType("nvarchar(64)")
                        .HasMaxLength(64);

                    b.Property<DateTimeOffset>("InsertTime")
                        .HasColumnType("datetimeoffset");

                    // The explicit nvarchar(max) type keeps the database column uncapped; 65536 is
                    // a model-level limit only.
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

                    // Any update or delete whose stored rowversion no longer matches the value
                    // read affects no rows, and EF Core reports a concurrency conflict.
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

                    b.HasIndex("Domain");

                    b.HasIndex("EventTypeId");

                    // ExternId stays unique on its own after the type change, now compared as text
                    // rather than as numbers.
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

                    // DomainId later drops and recreates this composite index under the new column
                    // name.
                    b.HasIndex("Domain", "ExternId")
                        .IsUnique();

                    b.ToTable("events","event");
                });

            // The requests table has a client-generated Guid key, a required Name and a datetime2
            // Time, and this migration leaves it unchanged.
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
