/*
 * Reads and writes queue items, their file rows and their claims through QueuesDbContext. Listing
 * a queue and picking its next item share one query for unclaimed items, oldest first, so both see
 * the same order. Claims are inserted through the change tracker but deleted by direct DELETE
 * statements, which need no loaded entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using PriraTor.Server.Api.Contracts.Models;
using PriraTor.Server.DocumentQueues.Domain.Models;
using PriraTor.Server.DocumentQueues.Domain.Repositories;

namespace PriraTor.Server.DocumentQueues.Persistence.Repositories
{
    public class QueueItemRepository : IQueueItemRepository
    {
        private readonly QueuesDbContext _context;

        public QueueItemRepository(QueuesDbContext context)
        {
            _context = context;
        }

        public async Task AddAsync(DocumentQueueItem item)
        {
            // Add also tracks the item's Files, so their rows are inserted with the item. Created
            // is stamped with UTC now because Unclaimed sorts on it.
            _context.Items.Add(item).Property("Created").CurrentValue = DateTime.UtcNow;
            await _context.SaveChangesAsync();
        }

        public async Task<DocumentQueueItem> GetByIdAsync(Guid item_id)
        {
            return await _context.Items.Include(i => i.Files).FirstOrDefaultAsync(i => i.Id == item_id);
        }

        public async Task<IEnumerable<DocumentQueueItem>> ListUnclaimedAsync(Guid queue_id)
        {
            return await Unclaimed(queue_id).ToListAsync();
        }

        public async Task<DocumentQueueItem> GetNextUnclaimedAsync(Guid queue_id)
        {
            return await Unclaimed(queue_id).FirstOrDefaultAsync();
        }

        private IQueryable<DocumentQueueItem> Unclaimed(Guid queue_id)
        {
            // An item counts as unclaimed when no claim row points to it. Example: items A, B and
            // C are created in that order and B is claimed; the list is A, C and the next item is
            // A.
            return _context.Items.Include(i => i.Files)
                .Where(i => i.QueueId == queue_id && !_context.Claims.Any(c => c.ItemId == i.Id))
                .OrderBy(i => EF.Property<DateTime>(i, "Created"));
        }

        public async Task DeleteAsync(DocumentQueueItem item)
        {
            _context.Items.Remove(item);
            await _context.SaveChangesAsync();
        }

        public async Task AddClaimAsync(QueueItemClaim claim)
        {
            // The unique index on ItemId makes SaveChanges fail if the item already has a claim.
            _context.Claims.Add(claim);
            await _context.SaveChangesAsync();
        }

        public async Task<QueueItemClaim> GetClaimByItemIdAsync(Guid item_id)
        {
            return await _context.Claims.FirstOrDefaultAsync(c => c.ItemId == item_id);
        }

        public async Task<bool> DeleteClaimAsync(Guid claim_id)
        {
            // An unknown id deletes 0 rows, which yields false.
            return await _context.Claims.Where(c => c.Id == claim_id).ExecuteDeleteAsync() > 0;
        }

        public async Task DeleteClaimsExpiredAtAsync(DateTime time)
        {
            // The comparison is <=, so a claim expiring exactly at time is deleted too.
            await _context.Claims.Where(c => c.Expires <= time).ExecuteDeleteAsync();
        }
    }
}
