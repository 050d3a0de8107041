/*
 * A named document queue, identified by a Guid that QueueService assigns.
 */
using System;

namespace PriraTor.Server.Api.Contracts.Models
{
    public class DocumentQueue
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
