/*
 * Creates, reads, renames and deletes document queues, backed by the queue repository and, for
 * deletion, the file store. GetByIdAsync also serves as the existence check that QueueItemService
 * runs before touching a queue's items.
 */
using System;
using System.Threading.Tasks;
using PriraTor.Server.Api.Contracts.Models;
using PriraTor.Server.Api.Contracts.Responses;
using PriraTor.Server.DocumentQueues.Domain.Repositories;
using PriraTor.Server.DocumentQueues.Services.Exceptions;

namespace PriraTor.Server.DocumentQueues.Services
{
    public class QueueService
    {
        private readonly IQueueRepository _queueRepository;
        private readonly IQueueFileRepository _queueFileRepository;

        public QueueService(IQueueRepository queue_repository, IQueueFileRepository queue_file_repository)
        {
            _queueRepository = queue_repository;
            _queueFileRepository = queue_file_repository;
        }

        public async Task<DocumentQueue> AddAsync(DocumentQueue data)
        {
            // A new Guid is always assigned; only Name is taken from the input.
            var queue = new DocumentQueue() { Id = Guid.NewGuid(), Name = data.Name };
            await _queueRepository.AddAsync(queue);
            return queue;
        }

        public async Task<DocumentQueue> GetByIdAsync(Guid queue_id)
        {
            // A missing queue throws instead of returning null.
            return await _queueRepository.GetByIdAsync(queue_id)
                ?? throw new ResourceNotFoundException($"Could not find Queue: Id='{queue_id}'");
        }

        public async Task<ApiCollectionResponse<DocumentQueue>> ListAsync()
        {
            return new ApiCollectionResponse<DocumentQueue>() { Items = await _queueRepository.ListAsync() };
        }

        public async Task<DocumentQueue> UpdateAsync(Guid queue_id, DocumentQueue data)
        {
            var queue = await GetByIdAsync(queue_id);
            // Only the name changes; any Id in data is ignored.
            queue.Name = data.Name;
            await _queueRepository.UpdateAsync(queue);
            return queue;
        }

        /// <summary>
        /// Deletes the queue with its items, their claims and their stored files.
        /// </summary>
        public async Task DeleteAsync(Guid queue_id)
        {
            await _queueRepository.DeleteAsync(await GetByIdAsync(queue_id));
            // Stored files are removed only after the database delete succeeds; that delete
            // cascades to items, file rows and claims.
            _queueFileRepository.DeleteQueueFiles(queue_id);
        }
    }
}
