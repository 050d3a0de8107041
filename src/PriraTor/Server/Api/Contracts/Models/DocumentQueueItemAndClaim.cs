/*
 * A claimed item together with its claim's id and UTC expiry time.
 */
using System;

namespace PriraTor.Server.Api.Contracts.Models
{
    public class DocumentQueueItemAndClaim
    {
        public DocumentQueueItem Item { get; set; }
        public Guid ClaimId { get; set; }
        public DateTime Expires { get; set; }
    }
}
