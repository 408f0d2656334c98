/*
 * Builds the bot's SQLite schema in Up: six tables, one per entity set in BotDbContext, followed
 * by their indexes. Down drops the same six tables. Each table is created before the index on it,
 * because CreateIndex needs the table and column to exist. No foreign keys are declared, so
 * ServerId, GuildId and AccountId link rows by value only. Column types follow SQLite's storage
 * classes: int and long become INTEGER, while string and DateTime become TEXT.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace TorleLix.Utilities.Migrations
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Sqlite:Autoincrement makes SQLite assign Id on insert using AUTOINCREMENT, so ids of
            // deleted rows are not handed out again. DateTo is the only nullable column, matching
            // DateTime? on the entity. Xp, Attributes and Honor are longs but share INTEGER with
            // the ints, since that type holds 64-bit values.
            migrationBuilder.CreateTable(
                name: "AccountHistories",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AccountId = table.Column<int>(type: "INTEGER", nullable: false),
                    DateFrom = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DateTo = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Xp = table.Column<long>(type: "INTEGER", nullable: false),
                    Level = table.Column<int>(type: "INTEGER", nullable: false),
                    PetLevel = table.Column<int>(type: "INTEGER", nullable: false),
                    DungeonLevel = table.Column<int>(type: "INTEGER", nullable: false),
                    Attributes = table.Column<long>(type: "INTEGER", nullable: false),
                    Honor = table.Column<long>(type: "INTEGER", nullable: false),
                    FortressHonor = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // An INTEGER primary key is SQLite's row id, so lookups by Id need no separate
                    // index.
                    table.PrimaryKey("PK_AccountHistories", x => x.Id);
                });

            // IdleCycleRunes is TEXT although the property is BigInteger. The converter writes
            // decimal digits, so a value such as 123456789012345678901234 survives, where INTEGER
            // stops at 9223372036854775807. GuildId is nullable to match int? on DbAccount.
            migrationBuilder.CreateTable(
                name: "Accounts",
                columns: table => new
                {
                    AccountId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AccountName = table.Column<string>(type: "TEXT", nullable: false),
                    ServerId = table.Column<int>(type: "INTEGER", nullable: false),
                    GuildId = table.Column<int>(type: "INTEGER", nullable: true),
                    GemLevel = table.Column<int>(type: "INTEGER", nullable: false),
                    GemCount = table.Column<int>(type: "INTEGER", nullable: false),
                    GemMineLevel = table.Column<int>(type: "INTEGER", nullable: false),
                    DismantleCount = table.Column<int>(type: "INTEGER", nullable: false),
                    DismantleDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    LastBrowsed = table.Column<DateTime>(type: "TEXT", nullable: false),
                    BrowsingMoneyLeft = table.Column<int>(type: "INTEGER", nullable: false),
                    IdleCycleRunes = table.Column<string>(type: "TEXT", nullable: false),
                    IdleCycleEnd = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Accounts", x => x.AccountId);
                });

            // Date and Time are TEXT because the entity holds them as strings, so SQLite neither
            // parses nor orders them as dates. MessageType is written as its integer value.
            migrationBuilder.CreateTable(
                name: "GuildMessages",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    GuildId = table.Column<int>(type: "INTEGER", nullable: false),
                    Author = table.Column<string>(type: "TEXT", nullable: false),
                    Message = table.Column<string>(type: "TEXT", nullable: false),
                    Receiver = table.Column<string>(type: "TEXT", nullable: false),
                    Date = table.Column<string>(type: "TEXT", nullable: false),
                    Time = table.Column<string>(type: "TEXT", nullable: false),
                    MessageType = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GuildMessages", x => x.Id);
                });

            // Guilds keeps only the name and its server. Membership is recorded from the account
            // side, in Accounts.GuildId.
            migrationBuilder.CreateTable(
                name: "Guilds",
                columns: table => new
                {
                    GuildId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    GuildName = table.Column<string>(type: "TEXT", nullable: false),
                    ServerId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Guilds", x => x.GuildId);
                });

            // RuntimeInfos is the one table keyed by a string and without autoincrement. Inserting
            // a SettingName that already exists violates the primary key rather than adding a
            // second row.
            migrationBuilder.CreateTable(
                name: "RuntimeInfos",
                columns: table => new
                {
                    SettingName = table.Column<string>(type: "TEXT", nullable: false),
                    SettingValue = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RuntimeInfos", x => x.SettingName);
                });

            // Servers gives each URL a numeric ServerId, which the Accounts and Guilds rows store.
            migrationBuilder.CreateTable(
                name: "Servers",
                columns: table => new
                {
                    ServerId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ServerUrl = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Servers", x => x.ServerId);
                });

            // Not unique, because many history spans share one AccountId.
            migrationBuilder.CreateIndex(
                name: "IX_AccountHistories_AccountId",
                table: "AccountHistories",
                column: "AccountId");

            // Unique on the pair. For example, the name "a" may exist on servers 1 and 2, but a
            // second "a" on server 1 fails the insert. Since ServerId comes first, a lookup by
            // ServerId alone can use this index.
            migrationBuilder.CreateIndex(
                name: "IX_Accounts_ServerId_AccountName",
                table: "Accounts",
                columns: new[] { "ServerId", "AccountName" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_GuildMessages_GuildId",
                table: "GuildMessages",
                column: "GuildId");

            // Same rule as the account index: a guild name may repeat across servers but not
            // within one.
            migrationBuilder.CreateIndex(
                name: "IX_Guilds_ServerId_GuildName",
                table: "Guilds",
                columns: new[] { "ServerId", "GuildName" },
                unique: true);

            // SQLite compares TEXT with BINARY collation by default, so two URLs differing only in
            // letter case count as different values here.
            migrationBuilder.CreateIndex(
                name: "IX_Servers_ServerUrl",
                table: "Servers",
                column: "ServerUrl",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // With no foreign keys between the tables, the drop order does not matter, and
            // dropping a table also removes every index on it.
            migrationBuilder.DropTable(
                name: "AccountHistories");

            migrationBuilder.DropTable(
                name: "Accounts");

            migrationBuilder.DropTable(
                name: "GuildMessages");

            migrationBuilder.DropTable(
                name: "Guilds");

            migrationBuilder.DropTable(
                name: "RuntimeInfos");

            migrationBuilder.DropTable(
                name: "Servers");
        }
    }
}
