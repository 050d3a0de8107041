/*
 * Stores, opens and deletes the contents of uploaded item files on the local disk. There is one
 * folder per queue, holding one folder per item, and each file is named by its Guid. The services
 * call it alongside the database repositories, and it works from the queue, item and file ids
 * alone.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PriraTor.Server.Api.Contracts.Models;
using PriraTor.Server.DocumentQueues.Domain.Repositories;
using FileInfo = PriraTor.Server.Api.Contracts.Models.FileInfo;

namespace PriraTor.Server.DocumentQueues.Persistence.Repositories
{
    /// <summary>
    /// Keeps each file's contents on disk at {directory}/{queue id}/{item id}/{file id}.
    /// </summary>
    public class QueueFileRepository : IQueueFileRepository
    {
        private readonly string _directory;

        public QueueFileRepository(string directory)
        {
            _directory = directory;
        }

        public async Task SaveAsync(DocumentQueueItem item, FileInfo file, Stream content)
        {
            // CreateDirectory creates any missing parent folders and does nothing when the folder
            // exists, so an item's first file creates both its queue folder and its item folder.
            var folder = Directory.CreateDirectory(ItemFolder(item)).FullName;
            // File.Create overwrites any existing file with the same id.
            using (var stream = File.Create(Path.Combine(folder, file.Id.ToString())))
            {
                await content.CopyToAsync(stream);
            }
        }

        public Stream Open(DocumentQueueItem item, FileInfo file)
        {
            return File.OpenRead(Path.Combine(ItemFolder(item), file.Id.ToString()));
        }

        public void DeleteItemFiles(DocumentQueueItem item)
        {
            Delete(ItemFolder(item));
        }

        public void DeleteQueueFiles(Guid queue_id)
        {
            Delete(Path.Combine(_directory, queue_id.ToString()));
        }

        private string ItemFolder(DocumentQueueItem item)
        {
            return Path.Combine(_directory, item.QueueId.ToString(), item.Id.ToString());
        }

        /// <summary>
        /// A folder that is already gone is skipped; the recursive delete removes everything
        /// beneath one that exists.
        /// </summary>
        private static void Delete(string folder)
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
