/*
 * Stores, opens and deletes the content streams of queue items' files, addressed by item and file,
 * and deletes them for a single item or for a whole queue.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PriraTor.Server.Api.Contracts.Models;
using FileInfo = PriraTor.Server.Api.Contracts.Models.FileInfo;

namespace PriraTor.Server.DocumentQueues.Domain.Repositories
{
    /// <summary>
    /// Keeps the contents of the files of queue items.
    /// </summary>
    public interface IQueueFileRepository
    {
        Task SaveAsync(DocumentQueueItem item, FileInfo file, Stream content);

        Stream Open(DocumentQueueItem item, FileInfo file);

        void DeleteItemFiles(DocumentQueueItem item);

        void DeleteQueueFiles(Guid queue_id);
    }
}
