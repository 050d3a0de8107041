/*
 * Persistence for queue items and their claims: items are added, fetched by id, listed or picked
 * while unclaimed, and deleted; claims are added, looked up by item, deleted by id, or purged by
 * expiry time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PriraTor.Server.Api.Contracts.Models;
using PriraTor.Server.DocumentQueues.Domain.Models;

namespace PriraTor.Server.DocumentQueues.Domain.Repositories
{
    public interface IQueueItemRepository
    {
        Task AddAsync(DocumentQueueItem item);

        Task<DocumentQueueItem> GetByIdAsync(Guid item_id);

        /// <summary>
        /// The queue's items that are not claimed, oldest first.
        /// </summary>
        Task<IEnumerable<DocumentQueueItem>> ListUnclaimedAsync(Guid queue_id);

        Task<DocumentQueueItem> GetNextUnclaimedAsync(Guid queue_id);

        Task DeleteAsync(DocumentQueueItem item);

        Task AddClaimAsync(QueueItemClaim claim);

        /// <summary>
        /// An item has at most one claim, since QueuesDbContext puts a unique index on ItemId.
        /// </summary>
        Task<QueueItemClaim> GetClaimByItemIdAsync(Guid item_id);

        /// <returns>false when there is no such claim</returns>
        Task<bool> DeleteClaimAsync(Guid claim_id);

        Task DeleteClaimsExpiredAtAsync(DateTime time);
    }
}
