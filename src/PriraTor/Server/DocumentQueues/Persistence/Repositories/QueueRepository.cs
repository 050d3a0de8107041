/*
 * Persists queues through QueuesDbContext and saves right after every add, update or delete, so
 * each call is its own database write.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using PriraTor.Server.Api.Contracts.Models;
using PriraTor.Server.DocumentQueues.Domain.Repositories;

namespace PriraTor.Server.DocumentQueues.Persistence.Repositories
{
    public class QueueRepository : IQueueRepository
    {
        private readonly QueuesDbContext _context;

        public QueueRepository(QueuesDbContext context)
        {
            _context = context;
        }

        public async Task AddAsync(DocumentQueue queue)
        {
            _context.Queues.Add(queue);
            await _context.SaveChangesAsync();
        }

        public async Task<DocumentQueue> GetByIdAsync(Guid queue_id)
        {
            // FindAsync looks among already tracked queues before querying and yields null for an
            // unknown id.
            return await _context.Queues.FindAsync(queue_id);
        }

        public async Task<IEnumerable<DocumentQueue>> ListAsync()
        {
            return await _context.Queues.ToListAsync();
        }

        public async Task UpdateAsync(DocumentQueue queue)
        {
            _context.Queues.Update(queue);
            await _context.SaveChangesAsync();
        }

        public async Task DeleteAsync(DocumentQueue queue)
        {
            // The cascading foreign keys also delete the queue's items, their file rows and their
            // claims; files on disk are left to the caller.
            _context.Queues.Remove(queue);
            await _context.SaveChangesAsync();
        }
    }
}
