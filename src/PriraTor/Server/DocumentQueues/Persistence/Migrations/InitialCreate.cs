/*
 * Creates the SQLite schema behind QueuesDbContext: Queues, Items, Files and Claims tables, each
 * keyed by a Guid Id. Items belong to a queue, and files and claims belong to an item. Every
 * foreign key cascades on delete, so removing a queue row removes its items and, through them,
 * their file rows and claims.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace PriraTor.Server.DocumentQueues.Persistence.Migrations
{
    [DbContext(typeof(QueuesDbContext))]
    [Migration("20261213000000_InitialCreate")]
    public class InitialCreate : Migration
    {
        protected override void Up(MigrationBuilder migration)
        {
            migration.CreateTable(
                name: "Queues",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Name = table.Column<string>(nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Queues", x => x.Id));

            // Created has no property on DocumentQueueItem; it backs the shadow property that
            // unclaimed items are ordered by, and it is stamped when an item is added.
            migration.CreateTable(
                name: "Items",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    QueueId = table.Column<Guid>(nullable: false),
                    Name = table.Column<string>(nullable: true),
                    Created = table.Column<DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Items", x => x.Id);
                    table.ForeignKey("FK_Items_Queues_QueueId", x => x.QueueId, "Queues", "Id", onDelete: ReferentialAction.Cascade);
                });

            // Files holds only each file's metadata; its content lives on disk under the item's
            // folder.
            migration.CreateTable(
                name: "Files",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Name = table.Column<string>(nullable: true),
                    Size = table.Column<long>(nullable: false),
                    ItemId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Files", x => x.Id);
                    table.ForeignKey("FK_Files_Items_ItemId", x => x.ItemId, "Items", "Id", onDelete: ReferentialAction.Cascade);
                });

            // Releasing a claim deletes its row; an item is unclaimed exactly when no row here
            // points to it.
            migration.CreateTable(
                name: "Claims",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    ItemId = table.Column<Guid>(nullable: false),
                    Expires = table.Column<DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Claims", x => x.Id);
                    table.ForeignKey("FK_Claims_Items_ItemId", x => x.ItemId, "Items", "Id", onDelete: ReferentialAction.Cascade);
                });

            // These two indexes serve the lookups of items by queue and files by item.
            migration.CreateIndex("IX_Items_QueueId", "Items", "QueueId");
            migration.CreateIndex("IX_Files_ItemId", "Files", "ItemId");
            // Unique: an item has at most one claim row, so inserting a second claim for a claimed
            // item fails.
            migration.CreateIndex("IX_Claims_ItemId", "Claims", "ItemId", unique: true);
        }
    }
}
