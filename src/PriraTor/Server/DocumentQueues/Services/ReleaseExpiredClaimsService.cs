/*
 * Runs as a hosted background loop that deletes every claim whose expiry has passed, once per
 * ReleaseExpiredClaimsInterval. This makes the claimed items listable and claimable again. Each
 * pass resolves the scoped item repository from a fresh scope, so its DbContext lives only for
 * that pass.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using PriraTor.Server.DocumentQueues.Domain.Repositories;

namespace PriraTor.Server.DocumentQueues.Services
{
    /// <summary>
    /// Releases, at the configured interval and each time in a scope of its own, every claim whose
    /// time is over.
    /// </summary>
    public class ReleaseExpiredClaimsService : BackgroundService
    {
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly DocumentQueuesConfiguration _configuration;

        public ReleaseExpiredClaimsService(IServiceScopeFactory scope_factory, DocumentQueuesConfiguration configuration)
        {
            _scopeFactory = scope_factory;
            _configuration = configuration;
        }

        protected override async Task ExecuteAsync(CancellationToken stopping_token)
        {
            using (var timer = new PeriodicTimer(_configuration.ReleaseExpiredClaimsInterval))
            {
                // The first pass comes one interval after start, not at start. Ticks missed during
                // a slow pass are merged into one, and cancelling stopping_token ends the wait
                // with OperationCanceledException, which ends the loop.
                while (await timer.WaitForNextTickAsync(stopping_token))
                {
                    using (var scope = _scopeFactory.CreateScope())
                    {
                        // The cutoff is taken in UTC, matching the UTC expiry times that claims
                        // are written with.
                        await scope.ServiceProvider.GetRequiredService<IQueueItemRepository>().DeleteClaimsExpiredAtAsync(DateTime.UtcNow);
                    }
                }
            }
        }
    }
}
