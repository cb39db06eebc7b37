/*
 * Builds the app's local SQLite schema as an EF Core migration: Up creates twelve tables and Down
 * drops them again. Once Up has run, EF Core records the id from the Migration attribute in its
 * history table, so a database that already has that id does not run this migration again. Only
 * OrganizationWorkerKiosk references another table, through a foreign key to UserKiosk, and that
 * key fixes the order of creation and removal. Guid and DateTime columns are stored as TEXT and
 * bool as INTEGER, as the SQLite provider maps them.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CALTANOR.Data.SQLite.Migrations
{
    /// <summary>
    /// The schema: one table for each DbSet of CALTANORContext.
    /// </summary>
    [DbContext(typeof(CALTANORContext))]
    [Migration("20261214000000_Initial")]
    public class Initial : Migration
    {
        /// <summary>
        /// Each CreateTable emits one CREATE TABLE, with the primary key declared in its
        /// constraints lambda. A column marked nullable: false rejects NULL, so the entity's
        /// default value (0, false, Guid.Empty) is stored when code leaves it unset.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Id here is a non-null TEXT string key, unlike the Guid keys of most other tables.
            // Time is a DateTime kept as text. Longitude and Latitude are non-null REAL columns,
            // so every row stores a number for both.
            migrationBuilder.CreateTable(
                name: "Activities",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", nullable: true),
                    UserName = table.Column<string>(type: "TEXT", nullable: true),
                    Time = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Event = table.Column<int>(type: "INTEGER", nullable: false),
                    Synchronized = table.Column<bool>(type: "INTEGER", nullable: false),
                    Longitude = table.Column<double>(type: "REAL", nullable: false),
                    Latitude = table.Column<double>(type: "REAL", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Activities", x => x.Id);
                });

            // This table has the same time, event, sync flag and position columns as Activities.
            // It adds KioskId and ProfileManageId, which may be null, and a non-null 64-bit
            // OrganizationId.
            migrationBuilder.CreateTable(
                name: "ActivitiesKiosk",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Time = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Event = table.Column<int>(type: "INTEGER", nullable: false),
                    Synchronized = table.Column<bool>(type: "INTEGER", nullable: false),
                    Longitude = table.Column<double>(type: "REAL", nullable: false),
                    Latitude = table.Column<double>(type: "REAL", nullable: false),
                    KioskId = table.Column<string>(type: "TEXT", nullable: true),
                    ProfileManageId = table.Column<string>(type: "TEXT", nullable: true),
                    OrganizationId = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ActivitiesKiosk", x => x.Id);
                });

            // VendorForemanId is a plain non-null column with no foreign key to VendorForemans.
            // The database therefore accepts any Guid there, including one that has no foreman
            // row.
            migrationBuilder.CreateTable(
                name: "CrewMembers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "TEXT", nullable: false),
                    VendorForemanId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CrewMembers", x => x.Id);
                });

            // CrewMemberId and VendorForemanId also carry no foreign key. Both are non-null, so
            // every row holds a Guid for each, whatever IsCrewMemberSelected says.
            migrationBuilder.CreateTable(
                name: "DayCrews",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Details = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "TEXT", nullable: false),
                    LastUpdate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    VendorForemanId = table.Column<Guid>(type: "TEXT", nullable: false),
                    IsCrewMemberSelected = table.Column<bool>(type: "INTEGER", nullable: false),
                    CrewMemberId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DayCrews", x => x.Id);
                });

            // Logs and OrganizationWorkerKiosk are the only tables whose key SQLite generates. An
            // INTEGER primary key with the Autoincrement annotation becomes INTEGER PRIMARY KEY
            // AUTOINCREMENT, so ids only grow and are never reused after a row is deleted.
            // SessionId and DeviceId are non-null Guids stored as text.
            migrationBuilder.CreateTable(
                name: "Logs",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Message = table.Column<string>(type: "TEXT", nullable: true),
                    Synced = table.Column<bool>(type: "INTEGER", nullable: false),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    SessionId = table.Column<Guid>(type: "TEXT", nullable: false),
                    DeviceId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Endpoint = table.Column<string>(type: "TEXT", nullable: true),
                    Level = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Logs", x => x.Id);
                });

            // Pins and Tokens share one shape: a Guid key, one nullable text value and a non-null
            // ActivateDate.
            migrationBuilder.CreateTable(
                name: "Pins",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    PinCode = table.Column<string>(type: "TEXT", nullable: true),
                    ActivateDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Pins", x => x.Id);
                });

            // Id, not Key, is the primary key, and Key is nullable with no unique index. The
            // schema therefore allows several rows with the same Key, or rows with no Key at all.
            migrationBuilder.CreateTable(
                name: "Settings",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Key = table.Column<string>(type: "TEXT", nullable: true),
                    Value = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Settings", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Tokens",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Hash = table.Column<string>(type: "TEXT", nullable: true),
                    ActivateDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Tokens", x => x.Id);
                });

            // Rfid, FacilityCode and SyncId are non-null 64-bit INTEGER columns, and Active is
            // stored as 0 or 1.
            migrationBuilder.CreateTable(
                name: "UserKiosk",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    FirstName = table.Column<string>(type: "TEXT", nullable: true),
                    LastName = table.Column<string>(type: "TEXT", nullable: true),
                    Rfid = table.Column<long>(type: "INTEGER", nullable: false),
                    FacilityCode = table.Column<long>(type: "INTEGER", nullable: false),
                    FingerPrintIdentity = table.Column<string>(type: "TEXT", nullable: true),
                    SyncId = table.Column<long>(type: "INTEGER", nullable: false),
                    Active = table.Column<bool>(type: "INTEGER", nullable: false),
                    Message = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserKiosk", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Login = table.Column<string>(type: "TEXT", nullable: true),
                    Password = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Users", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "VendorForemans",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VendorForemans", x => x.Id);
                });

            // This table is created after UserKiosk because its foreign key points there.
            migrationBuilder.CreateTable(
                name: "OrganizationWorkerKiosk",
                columns: table => new
                {
                    id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    OrganizationId = table.Column<long>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    UserKioskId = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The key column here is spelled id in lowercase, while every other table uses
                    // Id.
                    table.PrimaryKey("PK_OrganizationWorkerKiosk", x => x.id);
                    // With no onDelete argument, the referential action is NoAction. While SQLite
                    // enforces foreign keys, a UserKiosk row that an OrganizationWorkerKiosk row
                    // still names cannot be deleted. UserKioskId is nullable, so a worker row may
                    // name no kiosk user.
                    table.ForeignKey(
                        name: "FK_OrganizationWorkerKiosk_UserKiosk_UserKioskId",
                        column: x => x.UserKioskId,
                        principalTable: "UserKiosk",
                        principalColumn: "Id");
                });

            // The index on the foreign key column lets lookups of one UserKiosk's workers, and the
            // check made when a UserKiosk row is deleted, avoid scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_OrganizationWorkerKiosk_UserKioskId",
                table: "OrganizationWorkerKiosk",
                column: "UserKioskId");
        }

        /// <summary>
        /// Undoes Up when the database is rolled back past this migration. The stored rows are lost
        /// along with the tables.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Activities");

            migrationBuilder.DropTable(
                name: "ActivitiesKiosk");

            migrationBuilder.DropTable(
                name: "CrewMembers");

            migrationBuilder.DropTable(
                name: "DayCrews");

            migrationBuilder.DropTable(
                name: "Logs");

            // OrganizationWorkerKiosk is dropped before UserKiosk, which goes last, because its
            // foreign key references UserKiosk. Dropping UserKiosk first could fail while enforced
            // foreign keys still point at its rows.
            migrationBuilder.DropTable(
                name: "OrganizationWorkerKiosk");

            migrationBuilder.DropTable(
                name: "Pins");

            migrationBuilder.DropTable(
                name: "Settings");

            migrationBuilder.DropTable(
                name: "Tokens");

            migrationBuilder.DropTable(
                name: "Users");

            migrationBuilder.DropTable(
                name: "VendorForemans");

            migrationBuilder.DropTable(
                name: "UserKiosk");
        }
    }
}
