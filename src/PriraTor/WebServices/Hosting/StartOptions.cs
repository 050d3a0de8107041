/*
 * Gathers controller types, service registrations, migrations and file-server middleware as
 * deferred actions, then applies them in Build. Services are applied before the container is
 * built, migrations right after it, and middleware and controller routes last. Only controllers
 * passed to RegisterController are exposed, because Build clears the application parts MVC would
 * otherwise scan. Each list keeps its call order, so registrations, migrations and middleware run
 * in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;

namespace PriraTor.WebServices.Hosting
{
    /// <summary>
    /// Collects the controllers, services, migrations and middleware of a web service, and builds
    /// the ASP.NET Core web application from them.
    /// </summary>
    public class StartOptions
    {
        private readonly List<Type> _controllers = new List<Type>();
        /// <summary>
        /// Registrations are kept as actions because the IServiceCollection only exists once Build
        /// creates the builder.
        /// </summary>
        private readonly List<Action<IServiceCollection>> _services = new List<Action<IServiceCollection>>();
        private readonly List<Action<IServiceScope>> _migrations = new List<Action<IServiceScope>>();
        private readonly List<Action<WebApplication>> _middleware = new List<Action<WebApplication>>();

        public void RegisterController<T>() where T : ControllerBase
        {
            _controllers.Add(typeof(T));
        }

        /// <summary>
        /// The container hands out this same instance everywhere and, since it did not create it,
        /// does not dispose it.
        /// </summary>
        public void AddSingleton<T>(T instance) where T : class
        {
            _services.Add(services => services.AddSingleton(instance));
        }

        public void AddScoped<TService, TImplementation>(Func<IServiceProvider, TImplementation> factory)
            where TService : class where TImplementation : class, TService
        {
            // The factory runs once per scope. Only TService is registered, so TImplementation
            // itself cannot be resolved.
            _services.Add(services => services.AddScoped<TService>(factory));
        }

        public void AddScoped<TService, TImplementation>() where TService : class where TImplementation : class, TService
        {
            _services.Add(services => services.AddScoped<TService, TImplementation>());
        }

        public void AddScoped<T>() where T : class
        {
            _services.Add(services => services.AddScoped<T>());
        }

        public void AddHostedService<T>() where T : class, IHostedService
        {
            // Hosted services start when the built application runs, not during Build.
            _services.Add(services => services.AddHostedService<T>());
        }

        /// <summary>
        /// Runs once, in its own scope, when the application is built and before it serves a request.
        /// </summary>
        public void AddMigration(Action<IServiceScope> migration)
        {
            _migrations.Add(migration);
        }

        public void AddAuthentication(string default_scheme, string default_challenge_scheme, Action<AuthenticationBuilder> configure)
        {
            // configure receives the authentication builder, which must add the schemes that
            // default_scheme and default_challenge_scheme name.
            _services.Add(services => configure(services.AddAuthentication(options =>
            {
                options.DefaultScheme = default_scheme;
                options.DefaultChallengeScheme = default_challenge_scheme;
            })));
        }

        public void AddAuthorisation(Action<AuthorizationOptions> configure)
        {
            _services.Add(services => services.AddAuthorization(configure));
        }

        /// <summary>
        /// Serves the folder at physical_path, resolved against the working directory when the
        /// application is built, under request_path; a backslash in the path separates folders.
        /// </summary>
        public void AddFileServerPath(string request_path, string physical_path, string[] default_files)
        {
            _middleware.Add(application =>
            {
                // For example, with working directory /app, '..\site' becomes '../site' and then
                // the full path '/site'.
                var path = Path.GetFullPath(physical_path.Replace('\\', Path.DirectorySeparatorChar));
                var options = new FileServerOptions { RequestPath = request_path, FileProvider = new PhysicalFileProvider(path) };
                // Assigning the list replaces the built-in default file names, so only these names
                // are tried for a folder request.
                options.DefaultFilesOptions.DefaultFileNames = default_files;
                application.UseFileServer(options);
            });
        }

        /// <summary>
        /// Builds the web application, reading its host settings (such as --urls) from args, and
        /// runs the migrations.
        /// </summary>
        public WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddControllers().ConfigureApplicationPartManager(manager =>
            {
                // Clearing the parts stops MVC from discovering controllers in the application's
                // assemblies; RegisteredControllers then supplies exactly the registered types.
                manager.ApplicationParts.Clear();
                manager.FeatureProviders.Add(new RegisteredControllers(_controllers));
            });
            // Services added to StartOptions after Build never reach the container, because the
            // list is read only here.
            _services.ForEach(add => add(builder.Services));

            var application = builder.Build();
            // Each migration gets its own scope, which is disposed right after it runs, so scoped
            // services such as a DbContext are neither shared between migrations nor kept alive.
            foreach (var migration in _migrations)
            {
                using (var scope = application.Services.CreateScope())
                {
                    migration(scope);
                }
            }

            // File-server middleware joins the pipeline in the order AddFileServerPath was called,
            // before the controller endpoints are mapped.
            _middleware.ForEach(use => use(application));
            application.MapControllers();
            return application;
        }

        private class RegisteredControllers : IApplicationFeatureProvider<ControllerFeature>
        {
            private readonly List<Type> _controllers;

            public RegisteredControllers(List<Type> controllers)
            {
                _controllers = controllers;
            }

            public void PopulateFeature(IEnumerable<ApplicationPart> parts, ControllerFeature feature)
            {
                // MVC calls this when it builds its controller list, and each registered type is
                // added to that list.
                _controllers.ForEach(controller => feature.Controllers.Add(controller.GetTypeInfo()));
            }
        }
    }
}
