/*
 * An item in a queue: its Guid, its owning queue's id, a name, and its uploaded files' metadata.
 */
using System;
using System.Collections.Generic;

namespace PriraTor.Server.Api.Contracts.Models
{
    public class DocumentQueueItem
    {
        public Guid Id { get; set; }
        public Guid QueueId { get; set; }
        public string Name { get; set; }
        public List<FileInfo> Files { get; set; }
    }
}
