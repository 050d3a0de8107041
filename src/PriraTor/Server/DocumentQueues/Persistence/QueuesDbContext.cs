using System;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using PriraTor.Server.Api.Contracts.Models;
using PriraTor.Server.DocumentQueues.Domain.Models;

namespace PriraTor.Server.DocumentQueues.Persistence
{
    /// <summary>
    /// The queues, their items with their files, and the claims on items, in a SQLite database.
    /// An item's shadow property Created orders the items; deleting a queue or an item deletes
    /// what belongs to it.
    /// </summary>
    public class QueuesDbContext : DbContext
    {
        private readonly string _databasePath;
        private readonly ILoggerFactory _loggerFactory;

        public QueuesDbContext(string database_path, ILoggerFactory logger_factory)
        {
            _databasePath = database_path;
            _loggerFactory = logger_factory;
        }

        public DbSet<DocumentQueue> Queues { get; set; }
        public DbSet<DocumentQueueItem> Items { get; set; }
        public DbSet<QueueItemClaim> Claims { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder options)
        {
            options.UseSqlite(new SqliteConnectionStringBuilder { DataSource = _databasePath }.ToString())
                .UseLoggerFactory(_loggerFactory);
        }

        protected override void OnModelCreating(ModelBuilder model)
        {
            model.Entity<DocumentQueueItem>(item =>
            {
                item.Property<DateTime>("Created");
                item.HasOne<DocumentQueue>().WithMany().HasForeignKey(i => i.QueueId);
                item.HasMany(i => i.Files).WithOne().HasForeignKey("ItemId").IsRequired();
            });
            model.Entity<FileInfo>().ToTable("Files");
            model.Entity<QueueItemClaim>(claim =>
            {
                claim.HasOne<DocumentQueueItem>().WithMany().HasForeignKey(c => c.ItemId);
                claim.HasIndex(c => c.ItemId).IsUnique();
            });
        }
    }
}
