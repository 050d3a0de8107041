/*
 * Starts one copy of the web service for a test. StartAsync picks or creates a folder, builds the
 * test configuration and lets the caller change it. The constructor then wires the stub route
 * server and a route repository over the Routes sub-folder through ServiceContext into
 * StartOptions. Client is set only after the application has started, from the address it bound.
 * DisposeAsync disposes the client and then the application and leaves the folder on disk, so a
 * later StartAsync can be given the same folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using PriraTor.Server.Stubs;
using PriraTor.WebServices.Hosting;

namespace PriraTor.Server.Web.Tests
{
    /// <summary>
    /// The service as the start joins it, with the stand-ins, listening on a loopback port and
    /// keeping its database, queue files and routes in a folder of its own.
    /// </summary>
    public sealed class Service : IAsyncDisposable
    {
        public const string AdminPassword = "admin password";

        private readonly WebApplication _application;

        private Service(string directory, ServiceConfiguration configuration)
        {
            Directory = directory;
            RoutesDirectory = Path.Combine(directory, "Routes");
            var start_options = new StartOptions();
            new ServiceContext(new RouteServer(), new RouteRepository(RoutesDirectory), configuration).Configure(start_options);
            // Port 0 lets the system pick a free loopback port, so services started side by side
            // do not collide; StartAsync reads the real address back from Urls.
            _application = start_options.Build(new[] { "--urls", "http://127.0.0.1:0" });
        }

        public string Directory { get; }
        public string RoutesDirectory { get; }
        public HttpClient Client { get; private set; }

        public static ServiceConfiguration Configuration(string directory)
        {
            var configuration = new ServiceConfiguration() { AdminPassword = AdminPassword };
            configuration.Authentication.Issuer = "tests";
            configuration.Authentication.Key = "a signing key of at least thirty-two bytes";
            configuration.Authentication.Expiration = TimeSpan.FromMinutes(5);
            configuration.DocumentQueues.SqliteDatabasePath = Path.Combine(directory, "queues.db");
            configuration.DocumentQueues.FileStoreDirectory = Path.Combine(directory, "QueueFiles");
            configuration.DocumentQueues.ClaimDuration = TimeSpan.FromMinutes(5);
            // The sweep runs every 200 ms so that a short ClaimDuration set through configure is
            // released within a test's wait, while the 5-minute ClaimDuration keeps other tests'
            // claims alive.
            configuration.DocumentQueues.ReleaseExpiredClaimsInterval = TimeSpan.FromMilliseconds(200);
            return configuration;
        }

        public static async Task<Service> StartAsync(string directory = null, Action<ServiceConfiguration> configure = null)
        {
            // With no folder given, a new one named by a fresh GUID is made under the temp path;
            // configure runs after the defaults, so whatever it sets wins.
            directory = directory ?? System.IO.Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var configuration = Configuration(directory);
            configure?.Invoke(configuration);
            var service = new Service(directory, configuration);
            await service._application.StartAsync();
            service.Client = new HttpClient() { BaseAddress = new Uri(service._application.Urls.First()) };
            return service;
        }

        public async ValueTask DisposeAsync()
        {
            Client.Dispose();
            await _application.DisposeAsync();
        }
    }
}
