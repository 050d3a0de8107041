/*
 * Asynchronous storage operations on document queues: add, find by id, list all, update and
 * delete. QueueRepository implements them over QueuesDbContext.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PriraTor.Server.Api.Contracts.Models;

namespace PriraTor.Server.DocumentQueues.Domain.Repositories
{
    public interface IQueueRepository
    {
        Task AddAsync(DocumentQueue queue);

        Task<DocumentQueue> GetByIdAsync(Guid queue_id);

        Task<IEnumerable<DocumentQueue>> ListAsync();

        Task UpdateAsync(DocumentQueue queue);

        Task DeleteAsync(DocumentQueue queue);
    }
}
