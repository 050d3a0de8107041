/*
 * Thrown by the queue services when a queue, item, file or claim is missing, or an item cannot be
 * claimed.
 */
using System;

namespace PriraTor.Server.DocumentQueues.Services.Exceptions
{
    public class ResourceNotFoundException : Exception
    {
        public ResourceNotFoundException(string message) : base(message)
        {
        }
    }
}
