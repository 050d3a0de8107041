/*
 * Handles a queue's items for the API: adding an item with its uploaded files, reading items and
 * file contents, and the claim cycle. A client claims an item, either by id or as the queue's
 * oldest unclaimed item, and gets back a claim id with its expiry. It then releases the claim or
 * deletes the item using that claim id; claims left unreleased lapse when the background service
 * removes them. Methods that take a queue id first check it through QueueService. Missing queues,
 * items, files and claims surface as ResourceNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using PriraTor.Server.Api.Contracts.Models;
using PriraTor.Server.Api.Contracts.Responses;
using PriraTor.Server.DocumentQueues.Domain.Models;
using PriraTor.Server.DocumentQueues.Domain.Repositories;
using PriraTor.Server.DocumentQueues.Services.Exceptions;
using FileInfo = PriraTor.Server.Api.Contracts.Models.FileInfo;

namespace PriraTor.Server.DocumentQueues.Services
{
    public class QueueItemService
    {
        private readonly QueueService _queueService;
        private readonly IQueueItemRepository _queueItemRepository;
        private readonly IQueueFileRepository _queueFileRepository;
        private readonly DocumentQueuesConfiguration _configuration;

        public QueueItemService(QueueService queue_service, IQueueItemRepository queue_item_repository,
            IQueueFileRepository queue_file_repository, DocumentQueuesConfiguration configuration)
        {
            _queueService = queue_service;
            _queueItemRepository = queue_item_repository;
            _queueFileRepository = queue_file_repository;
            _configuration = configuration;
        }

        public async Task<DocumentQueueItem> AddAsync(Guid queue_id, DocumentQueueItem item, IEnumerable<IFormFile> files)
        {
            // An unknown queue throws here, before any file is written.
            await _queueService.GetByIdAsync(queue_id);
            // The ids are set before any file is saved because the item's folder is built from
            // item.QueueId and item.Id. Any Id or Files the client sent is replaced.
            item.Id = Guid.NewGuid();
            item.QueueId = queue_id;
            item.Files = new List<FileInfo>();
            // A null file list gives an item with no files.
            foreach (var file in files ?? Enumerable.Empty<IFormFile>())
            {
                // Path.GetFileName keeps only the last segment of the client's name, so
                // 'scans/p1.pdf' becomes 'p1.pdf'. Size is the upload's length in bytes.
                var info = new FileInfo() { Id = Guid.NewGuid(), Name = Path.GetFileName(file.FileName), Size = file.Length };
                using (var stream = file.OpenReadStream())
                {
                    // Each file's content reaches disk before the item and its file rows are saved
                    // together below.
                    await _queueFileRepository.SaveAsync(item, info, stream);
                }
                item.Files.Add(info);
            }

            await _queueItemRepository.AddAsync(item);
            return item;
        }

        public async Task<DocumentQueueItem> GetByIdAsync(Guid item_id)
        {
            return await _queueItemRepository.GetByIdAsync(item_id)
                ?? throw new ResourceNotFoundException($"Could not find Item: Id='{item_id}'");
        }

        /// <summary>
        /// Lists the queue's items that are not claimed.
        /// </summary>
        public async Task<ApiCollectionResponse<DocumentQueueItem>> ListAsync(Guid queue_id)
        {
            await _queueService.GetByIdAsync(queue_id);
            // The items come oldest first, ordered by the Created value stamped on insert.
            return new ApiCollectionResponse<DocumentQueueItem>() { Items = await _queueItemRepository.ListUnclaimedAsync(queue_id) };
        }

        public async Task<FileInfo> GetFileAsync(Guid item_id, Guid file_id)
        {
            return FindFile(await GetByIdAsync(item_id), file_id);
        }

        public async Task<Stream> GetFileContentAsync(Guid item_id, Guid file_id)
        {
            var item = await GetByIdAsync(item_id);
            // The returned stream is open on the stored file; nothing here disposes it, so its
            // reader must.
            return _queueFileRepository.Open(item, FindFile(item, file_id));
        }

        private static FileInfo FindFile(DocumentQueueItem item, Guid file_id)
        {
            // A file id that belongs to another item is reported as not found too.
            return item.Files.FirstOrDefault(f => f.Id == file_id)
                ?? throw new ResourceNotFoundException($"Could not find File: Id='{file_id}'");
        }

        public async Task<DocumentQueueItemAndClaim> ClaimItemByIdAsync(Guid item_id)
        {
            var item = await GetByIdAsync(item_id);
            // If another claim is added between this check and the insert, the unique index on the
            // claim's item id makes the insert fail.
            if (await _queueItemRepository.GetClaimByItemIdAsync(item_id) != null)
            {
                // An item that is already claimed is reported the same way as one that does not
                // exist.
                throw new ResourceNotFoundException($"Item is already claimed: Id='{item_id}'");
            }

            return await ClaimAsync(item);
        }

        /// <returns>the claim on the queue's oldest unclaimed item, or null when there is none</returns>
        public async Task<DocumentQueueItemAndClaim> ClaimNextItemAsync(Guid queue_id)
        {
            await _queueService.GetByIdAsync(queue_id);
            var item = await _queueItemRepository.GetNextUnclaimedAsync(queue_id);
            // An existing queue with no unclaimed item gives null, not an exception.
            return item == null ? null : await ClaimAsync(item);
        }

        public async Task ReleaseClaimAsync(Guid claim_id)
        {
            // DeleteClaimAsync reports whether a row was removed, so an unknown or already
            // released claim id throws.
            if (!await _queueItemRepository.DeleteClaimAsync(claim_id))
            {
                throw new ResourceNotFoundException($"Could not find Claim: Id='{claim_id}'");
            }
        }

        /// <summary>
        /// Deletes the item and its stored files; claim_id must be the item's current claim.
        /// </summary>
        public async Task DeleteAsync(Guid item_id, Guid claim_id)
        {
            var claim = await _queueItemRepository.GetClaimByItemIdAsync(item_id);
            // Only the holder of the current claim can delete. A wrong claim id and an unclaimed
            // item both throw before anything is deleted.
            if (claim == null || claim.Id != claim_id)
            {
                throw new ResourceNotFoundException($"Could not find Claim: Id='{claim_id}' on Item: Id='{item_id}'");
            }

            var item = await GetByIdAsync(item_id);
            // Removing the row also removes its file rows and the claim just checked.
            await _queueItemRepository.DeleteAsync(item);
            // The files are removed after the row, so a failed database delete leaves them in
            // place.
            _queueFileRepository.DeleteItemFiles(item);
        }

        private async Task<DocumentQueueItemAndClaim> ClaimAsync(DocumentQueueItem item)
        {
            // Expiry is UTC now plus ClaimDuration. For example, an item claimed at time t with a
            // 5-minute duration expires at t+5 min and is released on the first background tick at
            // or after that.
            var claim = new QueueItemClaim() { Id = Guid.NewGuid(), ItemId = item.Id, Expires = DateTime.UtcNow.Add(_configuration.ClaimDuration) };
            await _queueItemRepository.AddClaimAsync(claim);
            return new DocumentQueueItemAndClaim() { Item = item, ClaimId = claim.Id, Expires = claim.Expires };
        }
    }
}
