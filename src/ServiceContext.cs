/*
 * Wires the web service onto a StartOptions instance: it registers the controllers, the route
 * server and repository passed in from outside, the document-queue database, repositories and
 * services, a hosted background service, JWT bearer authentication, an administrator-only policy
 * and a static file path. Configure must be called after construction. The factory and options
 * lambdas read Configuration's values when they run rather than when Configure is called. A single
 * UserRepository created in Configure is shared as a singleton.
 */
using System;
using System.Text;
using PriraTor.Server.DocumentQueues;
using PriraTor.Server.DocumentQueues.Domain.Repositories;
using PriraTor.Server.DocumentQueues.Persistence;
using PriraTor.Server.DocumentQueues.Persistence.Repositories;
using PriraTor.Server.DocumentQueues.Services;
using PriraTor.Server.Web.Authentication;
using PriraTor.Server.Web.Authentication.Internal;
using PriraTor.Server.Web.Controllers;
using PriraTor.WebServices.Hosting;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;

namespace PriraTor.Server.Web
{
    public sealed class ServiceContext : IDisposable
    {
        private readonly IRouteServer _routeServer;
        private readonly IRouteRepository _routeRepository;
        public ServiceConfiguration Configuration { get; }

        /// <summary>
        /// Throws ArgumentNullException for any null argument, so Configure can use the fields and
        /// Configuration without further checks.
        /// </summary>
        public ServiceContext(IRouteServer route_server, IRouteRepository route_repository, ServiceConfiguration configuration)
        {
            _routeServer = route_server ?? throw new ArgumentNullException(nameof(route_server));
            _routeRepository = route_repository ?? throw new ArgumentNullException(nameof(route_repository));

            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public void Configure(StartOptions start_options)
        {
            // A new repository is made on each Configure call and seeded with one Administrator
            // account using AdminPassword; the same instance is then registered as the singleton,
            // so every resolution of UserRepository sees that account.
            var user_repository = new UserRepository();
            user_repository.AddUser("Administrator", UserRoles.Administrator, Configuration.AdminPassword);

            start_options.RegisterController<AdminController>();
            start_options.RegisterController<ServerController>();
            start_options.RegisterController<RoutesController>();
            start_options.RegisterController<QueuesController>();
            start_options.RegisterController<UsersController>();

            // The caller owns these two objects; the container is given the existing instances
            // rather than constructing its own.
            start_options.AddSingleton<IRouteServer>(_routeServer);
            start_options.AddSingleton<IRouteRepository>(_routeRepository);

            start_options.AddSingleton<UserRepository>(user_repository);
            // Scoped, so each service scope gets its own context; the factory reads
            // SqliteDatabasePath from the configuration when the scope first resolves it.
            start_options.AddScoped<QueuesDbContext, QueuesDbContext>(service_provider => 
                new QueuesDbContext(Configuration.DocumentQueues.SqliteDatabasePath, service_provider.GetService<ILoggerFactory>())
            );
            start_options.AddScoped<IQueueFileRepository, QueueFileRepository>(service_provider =>
                new QueueFileRepository(Configuration.DocumentQueues.FileStoreDirectory)
            );
            // Registered as scoped, matching the QueuesDbContext and file repository lifetimes
            // above.
            start_options.AddScoped<IQueueRepository, QueueRepository>();
            start_options.AddScoped<IQueueItemRepository, QueueItemRepository>();
            start_options.AddScoped<QueueService>();
            start_options.AddScoped<QueueItemService>();
            
            
            // Registered as a singleton so the settings object can be injected into
            // singleton-lifetime consumers such as hosted services.
            start_options.AddSingleton<DocumentQueuesConfiguration>(Configuration.DocumentQueues);
            start_options.AddHostedService<ReleaseExpiredClaimsService>();
            
            
            
            // Auth
            start_options.AddSingleton<UserRepository>(user_repository);
            start_options.AddSingleton<AuthenticationConfiguration>(Configuration.Authentication);
            start_options.AddScoped<JwtAuthenticationProvider>();
            
            // A service scope is supplied because QueuesDbContext is scoped; Migrate applies any
            // pending Entity Framework Core migrations to the SQLite database.
            start_options.AddMigration(service_scope =>
            {
                service_scope.ServiceProvider.GetRequiredService<QueuesDbContext>().Database.Migrate();
            });
            
            // The signing key is the UTF-8 bytes of the configured Key, and Issuer serves as both
            // the valid issuer and the valid audience, so a token must carry that same value in
            // both claims.
            start_options.AddAuthentication("Bearer", "Bearer", builder =>
            {
                builder.AddJwtBearer(options =>
                {
                    options.RequireHttpsMetadata = false;
                    options.SaveToken = true;
                    options.TokenValidationParameters = new TokenValidationParameters
                    {
                        ValidateIssuerSigningKey = true,
                        IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Configuration.Authentication.Key)),
                        ValidIssuer = Configuration.Authentication.Issuer,
                        ValidAudience = Configuration.Authentication.Issuer
                    };
                });
            });
            
            start_options.AddAuthorisation(options =>
            {
                // The ADMIN_ONLY policy passes only for a user holding the ADMINISTRATOR role.
                options.AddPolicy(Authorisation.PolicyNames.ADMIN_ONLY, policy =>
                {
                    policy.RequireRole(Authorisation.RoleNames.ADMINISTRATOR);
                });
            });

            // Serves static files from the Content\Server folder, with index.html as the default
            // document.
            start_options.AddFileServerPath("", @".\Content\Server\", new[] { "index.html" });
        }

        public void Dispose()
        {
        }
    }
}
