using System;

namespace PriraTor.Server.DocumentQueues.Domain.Models
{
    /// <summary>
    /// A client's claim on a queue item: while it stands, the item is neither listed nor claimable.
    /// </summary>
    public class QueueItemClaim
    {
        public Guid Id { get; set; }
        public Guid ItemId { get; set; }
        public DateTime Expires { get; set; }
    }
}
