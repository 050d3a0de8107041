using System;

namespace PriraTor.Server.DocumentQueues
{
    public class DocumentQueuesConfiguration
    {
        public string SqliteDatabasePath { get; set; }
        public string FileStoreDirectory { get; set; }

        /// <summary>
        /// How long a claim on an item lasts before it is released.
        /// </summary>
        public TimeSpan ClaimDuration { get; set; }

        /// <summary>
        /// How often the claims whose time is over are released.
        /// </summary>
        public TimeSpan ReleaseExpiredClaimsInterval { get; set; }
    }
}
