/*
 * Creates the first schema in the SQLite database: the agent's settings, package and deployment
 * tables, then the Quartz job store tables. Tables are created with parents before children and
 * dropped in the reverse order. The Quartz detail tables get their primary and foreign keys from
 * shared helpers, which keep the key naming the same. SQLite gives the NVARCHAR columns text
 * affinity and does not enforce their lengths.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

#nullable disable

namespace Selratia.Agent.Infrastructure.Data.Migrations;

/// <summary>
/// The agent's tables, and the tables of Quartz's persistent job store on SQLite.
/// </summary>
public partial class Init
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Holds the agent's single settings row. The initializer inserts it with Id 1 when the
        // table is empty.
        migrationBuilder.CreateTable(
            name: "AppSettings",
            columns: table => new
            {
                Id = table.Column<byte>(type: "INTEGER", nullable: false),
                AgentId = table.Column<int>(type: "INTEGER", nullable: false),
                AgentSecret = table.Column<string>(type: "TEXT", nullable: true),
                RegistrationStatus = table.Column<int>(type: "INTEGER", nullable: false),
                ConfigurationStatus = table.Column<int>(type: "INTEGER", nullable: false),
                ConfigurationDesc = table.Column<string>(type: "TEXT", nullable: true),
                LastEvaluationCycle = table.Column<DateTime>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                // The key is the byte Id set by the code, because the model marks it as never
                // generated.
                table.PrimaryKey("PK_AppSettings", x => x.Id);
            });

        // One table holds every package kind. Type is the discriminator; DetectionMethod,
        // DetectionStatus and the App columns are nullable because only some kinds fill them.
        migrationBuilder.CreateTable(
            name: "Packages",
            columns: table => new
            {
                Id = table.Column<int>(type: "INTEGER", nullable: false),
                Type = table.Column<int>(type: "INTEGER", nullable: false),
                Name = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                Commentary = table.Column<string>(type: "TEXT", nullable: true),
                DetectionMethod = table.Column<string>(type: "TEXT", nullable: true),
                DetectionStatus = table.Column<int>(type: "INTEGER", nullable: true),
                AppName = table.Column<string>(type: "TEXT", nullable: true),
                AppVendor = table.Column<string>(type: "TEXT", nullable: true),
                AppVersion = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                // Package ids come from the server, so this key is not generated by the database.
                table.PrimaryKey("PK_Packages", x => x.Id);
            });

        // Created after Packages because of its foreign key to that table. The DateTime columns
        // are stored as TEXT and the bool columns as INTEGER in SQLite.
        migrationBuilder.CreateTable(
            name: "Deployments",
            columns: table => new
            {
                Id = table.Column<int>(type: "INTEGER", nullable: false),
                StartAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                DeadlineAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                StopAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                Availability = table.Column<int>(type: "INTEGER", nullable: false),
                Action = table.Column<int>(type: "INTEGER", nullable: true),
                PackageId = table.Column<int>(type: "INTEGER", nullable: false),
                IgnoreMaintenanceWindows = table.Column<bool>(type: "INTEGER", nullable: false),
                InventoryRequired = table.Column<bool>(type: "INTEGER", nullable: false),
                Completed = table.Column<bool>(type: "INTEGER", nullable: false),
                LastStatus = table.Column<int>(type: "INTEGER", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Deployments", x => x.Id);
                // Cascade delete: removing a package also removes all of its deployments.
                table.ForeignKey(
                    name: "FK_Deployments_Packages_PackageId",
                    column: x => x.PackageId,
                    principalTable: "Packages",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Indexes the foreign key column, so a package's deployments can be found without scanning
        // the whole table.
        migrationBuilder.CreateIndex(
            name: "IX_Deployments_PackageId",
            table: "Deployments",
            column: "PackageId");

        // The parent table of the Quartz job store. Every Quartz key begins with SCHED_NAME, so
        // rows of schedulers with different names stay apart in the same tables.
        migrationBuilder.CreateTable(
            name: "QRTZ_JOB_DETAILS",
            columns: table => new
            {
                SCHED_NAME = table.Column<string>(type: "NVARCHAR(120)", nullable: false),
                JOB_NAME = table.Column<string>(type: "NVARCHAR(150)", nullable: false),
                JOB_GROUP = table.Column<string>(type: "NVARCHAR(150)", nullable: false),
                DESCRIPTION = table.Column<string>(type: "NVARCHAR(250)", nullable: true),
                JOB_CLASS_NAME = table.Column<string>(type: "NVARCHAR(250)", nullable: false),
                IS_DURABLE = table.Column<bool>(type: "BIT", nullable: false),
                IS_NONCONCURRENT = table.Column<bool>(type: "BIT", nullable: false),
                IS_UPDATE_DATA = table.Column<bool>(type: "BIT", nullable: false),
                REQUESTS_RECOVERY = table.Column<bool>(type: "BIT", nullable: false),
                JOB_DATA = table.Column<byte[]>(type: "BLOB", nullable: true)
            },
            constraints: table => table.PrimaryKey("PK_QRTZ_JOB_DETAILS", x => new { x.SCHED_NAME, x.JOB_NAME, x.JOB_GROUP }));

        // Each trigger belongs to one job, which the job's three-column key names.
        migrationBuilder.CreateTable(
            name: "QRTZ_TRIGGERS",
            columns: table => new
            {
                SCHED_NAME = table.Column<string>(type: "NVARCHAR(120)", nullable: false),
                TRIGGER_NAME = table.Column<string>(type: "NVARCHAR(150)", nullable: false),
                TRIGGER_GROUP = table.Column<string>(type: "NVARCHAR(150)", nullable: false),
                JOB_NAME = table.Column<string>(type: "NVARCHAR(150)", nullable: false),
                JOB_GROUP = table.Column<string>(type: "NVARCHAR(150)", nullable: false),
                DESCRIPTION = table.Column<string>(type: "NVARCHAR(250)", nullable: true),
                NEXT_FIRE_TIME = table.Column<long>(type: "BIGINT", nullable: true),
                PREV_FIRE_TIME = table.Column<long>(type: "BIGINT", nullable: true),
                PRIORITY = table.Column<int>(type: "INTEGER", nullable: true),
                TRIGGER_STATE = table.Column<string>(type: "NVARCHAR(16)", nullable: false),
                TRIGGER_TYPE = table.Column<string>(type: "NVARCHAR(8)", nullable: false),
                START_TIME = table.Column<long>(type: "BIGINT", nullable: false),
                END_TIME = table.Column<long>(type: "BIGINT", nullable: true),
                CALENDAR_NAME = table.Column<string>(type: "NVARCHAR(200)", nullable: true),
                MISFIRE_INSTR = table.Column<int>(type: "INTEGER", nullable: true),
                JOB_DATA = table.Column<byte[]>(type: "BLOB", nullable: true)
            },
            constraints: table =>
            {
                // The three-column trigger key is the one the per-type trigger tables refer to
                // through TriggerDetailConstraints.
                table.PrimaryKey("PK_QRTZ_TRIGGERS", x => new { x.SCHED_NAME, x.TRIGGER_NAME, x.TRIGGER_GROUP });
                // Cascade delete: removing a job's row also removes its triggers and, through the
                // detail tables' keys, their detail rows.
                table.ForeignKey(
                    name: "FK_QRTZ_TRIGGERS_QRTZ_JOB_DETAILS_SCHED_NAME_JOB_NAME_JOB_GROUP",
                    columns: x => new { x.SCHED_NAME, x.JOB_NAME, x.JOB_GROUP },
                    principalTable: "QRTZ_JOB_DETAILS",
                    principalColumns: new[] { "SCHED_NAME", "JOB_NAME", "JOB_GROUP" },
                    onDelete: ReferentialAction.Cascade);
            });

        // Holds the repeat settings of simple triggers: how many times they repeat, at what
        // interval, and how many times they have fired.
        migrationBuilder.CreateTable(
            name: "QRTZ_SIMPLE_TRIGGERS",
            columns: table => new
            {
                SCHED_NAME = table.Column<string>(type: "NVARCHAR(120)", nullable: false),
                TRIGGER_NAME = table.Column<string>(type: "NVARCHAR(150)", nullable: false),
                TRIGGER_GROUP = table.Column<string>(type: "NVARCHAR(150)", nullable: false),
                REPEAT_COUNT = table.Column<long>(type: "BIGINT", nullable: false),
                REPEAT_INTERVAL = table.Column<long>(type: "BIGINT", nullable: false),
                TIMES_TRIGGERED = table.Column<long>(type: "BIGINT", nullable: false)
            },
            constraints: SimpleTriggersConstraints);

        // Holds the generic string, number and flag properties of property-based triggers. Every
        // value column is nullable, so a trigger fills only the ones it uses.
        migrationBuilder.CreateTable(
            name: "QRTZ_SIMPROP_TRIGGERS",
            columns: table => new
            {
                SCHED_NAME = table.Column<string>(type: "NVARCHAR(120)", nullable: false),
                TRIGGER_NAME = table.Column<string>(type: "NVARCHAR(150)", nullable: false),
                TRIGGER_GROUP = table.Column<string>(type: "NVARCHAR(150)", nullable: false),
                STR_PROP_1 = table.Column<string>(type: "NVARCHAR(512)", nullable: true),
                STR_PROP_2 = table.Column<string>(type: "NVARCHAR(512)", nullable: true),
                STR_PROP_3 = table.Column<string>(type: "NVARCHAR(512)", nullable: true),
                INT_PROP_1 = table.Column<int>(type: "INT", nullable: true),
                INT_PROP_2 = table.Column<int>(type: "INT", nullable: true),
                LONG_PROP_1 = table.Column<long>(type: "BIGINT", nullable: true),
                LONG_PROP_2 = table.Column<long>(type: "BIGINT", nullable: true),
                DEC_PROP_1 = table.Column<decimal>(type: "NUMERIC", nullable: true),
                DEC_PROP_2 = table.Column<decimal>(type: "NUMERIC", nullable: true),
                BOOL_PROP_1 = table.Column<bool>(type: "BIT", nullable: true),
                BOOL_PROP_2 = table.Column<bool>(type: "BIT", nullable: true),
                TIME_ZONE_ID = table.Column<string>(type: "NVARCHAR(80)", nullable: true)
            },
            constraints: table => TriggerDetailConstraints(table, "QRTZ_SIMPROP_TRIGGERS"));

        // One row per cron trigger, holding its expression and an optional time zone.
        migrationBuilder.CreateTable(
            name: "QRTZ_CRON_TRIGGERS",
            columns: table => new
            {
                SCHED_NAME = table.Column<string>(type: "NVARCHAR(120)", nullable: false),
                TRIGGER_NAME = table.Column<string>(type: "NVARCHAR(150)", nullable: false),
                TRIGGER_GROUP = table.Column<string>(type: "NVARCHAR(150)", nullable: false),
                CRON_EXPRESSION = table.Column<string>(type: "NVARCHAR(250)", nullable: false),
                TIME_ZONE_ID = table.Column<string>(type: "NVARCHAR(80)", nullable: true)
            },
            constraints: table => TriggerDetailConstraints(table, "QRTZ_CRON_TRIGGERS"));

        // Holds triggers kept as serialized data.
        migrationBuilder.CreateTable(
            name: "QRTZ_BLOB_TRIGGERS",
            columns: table => new
            {
                SCHED_NAME = table.Column<string>(type: "NVARCHAR(120)", nullable: false),
                TRIGGER_NAME = table.Column<string>(type: "NVARCHAR(150)", nullable: false),
                TRIGGER_GROUP = table.Column<string>(type: "NVARCHAR(150)", nullable: false),
                BLOB_DATA = table.Column<byte[]>(type: "BLOB", nullable: true)
            },
            constraints: table => TriggerDetailConstraints(table, "QRTZ_BLOB_TRIGGERS"));

        // Calendars have no foreign key; triggers name them by CALENDAR_NAME only.
        migrationBuilder.CreateTable(
            name: "QRTZ_CALENDARS",
            columns: table => new
            {
                SCHED_NAME = table.Column<string>(type: "NVARCHAR(120)", nullable: false),
                CALENDAR_NAME = table.Column<string>(type: "NVARCHAR(200)", nullable: false),
                CALENDAR = table.Column<byte[]>(type: "BLOB", nullable: false)
            },
            constraints: table => table.PrimaryKey("PK_QRTZ_CALENDARS", x => new { x.SCHED_NAME, x.CALENDAR_NAME }));

        // One row per paused trigger group, keyed by scheduler name and group.
        migrationBuilder.CreateTable(
            name: "QRTZ_PAUSED_TRIGGER_GRPS",
            columns: table => new
            {
                SCHED_NAME = table.Column<string>(type: "NVARCHAR(120)", nullable: false),
                TRIGGER_GROUP = table.Column<string>(type: "NVARCHAR(150)", nullable: false)
            },
            constraints: table => table.PrimaryKey("PK_QRTZ_PAUSED_TRIGGER_GRPS", x => new { x.SCHED_NAME, x.TRIGGER_GROUP }));

        // Fired-trigger rows have no foreign key, so deleting a trigger or job does not remove
        // them. The job columns here are nullable.
        migrationBuilder.CreateTable(
            name: "QRTZ_FIRED_TRIGGERS",
            columns: table => new
            {
                SCHED_NAME = table.Column<string>(type: "NVARCHAR(120)", nullable: false),
                ENTRY_ID = table.Column<string>(type: "NVARCHAR(140)", nullable: false),
                TRIGGER_NAME = table.Column<string>(type: "NVARCHAR(150)", nullable: false),
                TRIGGER_GROUP = table.Column<string>(type: "NVARCHAR(150)", nullable: false),
                INSTANCE_NAME = table.Column<string>(type: "NVARCHAR(200)", nullable: false),
                FIRED_TIME = table.Column<long>(type: "BIGINT", nullable: false),
                SCHED_TIME = table.Column<long>(type: "BIGINT", nullable: false),
                PRIORITY = table.Column<int>(type: "INTEGER", nullable: false),
                STATE = table.Column<string>(type: "NVARCHAR(16)", nullable: false),
                JOB_NAME = table.Column<string>(type: "NVARCHAR(150)", nullable: true),
                JOB_GROUP = table.Column<string>(type: "NVARCHAR(150)", nullable: true),
                IS_NONCONCURRENT = table.Column<bool>(type: "BIT", nullable: true),
                REQUESTS_RECOVERY = table.Column<bool>(type: "BIT", nullable: true)
            },
            constraints: table => table.PrimaryKey("PK_QRTZ_FIRED_TRIGGERS", x => new { x.SCHED_NAME, x.ENTRY_ID }));

        // One row per scheduler instance, recording when it last checked in and its check-in
        // interval.
        migrationBuilder.CreateTable(
            name: "QRTZ_SCHEDULER_STATE",
            columns: table => new
            {
                SCHED_NAME = table.Column<string>(type: "NVARCHAR(120)", nullable: false),
                INSTANCE_NAME = table.Column<string>(type: "NVARCHAR(200)", nullable: false),
                LAST_CHECKIN_TIME = table.Column<long>(type: "BIGINT", nullable: false),
                CHECKIN_INTERVAL = table.Column<long>(type: "BIGINT", nullable: false)
            },
            constraints: table => table.PrimaryKey("PK_QRTZ_SCHEDULER_STATE", x => new { x.SCHED_NAME, x.INSTANCE_NAME }));

        // One row per named lock for each scheduler.
        migrationBuilder.CreateTable(
            name: "QRTZ_LOCKS",
            columns: table => new
            {
                SCHED_NAME = table.Column<string>(type: "NVARCHAR(120)", nullable: false),
                LOCK_NAME = table.Column<string>(type: "NVARCHAR(40)", nullable: false)
            },
            constraints: table => table.PrimaryKey("PK_QRTZ_LOCKS", x => new { x.SCHED_NAME, x.LOCK_NAME }));
    }

    /// <summary>
    /// Each child table is dropped before the table it refers to: Deployments before Packages, and
    /// the per-type trigger tables before QRTZ_TRIGGERS, which is dropped before QRTZ_JOB_DETAILS.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(name: "AppSettings");
        migrationBuilder.DropTable(name: "Deployments");
        migrationBuilder.DropTable(name: "Packages");
        migrationBuilder.DropTable(name: "QRTZ_FIRED_TRIGGERS");
        migrationBuilder.DropTable(name: "QRTZ_PAUSED_TRIGGER_GRPS");
        migrationBuilder.DropTable(name: "QRTZ_SCHEDULER_STATE");
        migrationBuilder.DropTable(name: "QRTZ_LOCKS");
        migrationBuilder.DropTable(name: "QRTZ_SIMPLE_TRIGGERS");
        migrationBuilder.DropTable(name: "QRTZ_SIMPROP_TRIGGERS");
        migrationBuilder.DropTable(name: "QRTZ_CRON_TRIGGERS");
        migrationBuilder.DropTable(name: "QRTZ_BLOB_TRIGGERS");
        migrationBuilder.DropTable(name: "QRTZ_TRIGGERS");
        migrationBuilder.DropTable(name: "QRTZ_JOB_DETAILS");
        migrationBuilder.DropTable(name: "QRTZ_CALENDARS");
    }

    /// <summary>
    /// Gives a per-type trigger table its primary key and a cascading foreign key, both built from
    /// the same TriggerKey columns, to the three-column key of QRTZ_TRIGGERS. Deleting a trigger
    /// therefore deletes its detail row. For example, the name QRTZ_CRON_TRIGGERS gives the key
    /// PK_QRTZ_CRON_TRIGGERS and the foreign key
    /// FK_QRTZ_CRON_TRIGGERS_QRTZ_TRIGGERS_SCHED_NAME_TRIGGER_NAME_TRIGGER_GROUP.
    /// </summary>
    private static void TriggerDetailConstraints<TColumns>(CreateTableBuilder<TColumns> table, string name)
    {
        table.PrimaryKey($"PK_{name}", TriggerKey<TColumns>());
        table.ForeignKey(
            name: $"FK_{name}_QRTZ_TRIGGERS_SCHED_NAME_TRIGGER_NAME_TRIGGER_GROUP",
            columns: TriggerKey<TColumns>(),
            principalTable: "QRTZ_TRIGGERS",
            principalColumns: new[] { "SCHED_NAME", "TRIGGER_NAME", "TRIGGER_GROUP" },
            onDelete: ReferentialAction.Cascade);
    }
}
