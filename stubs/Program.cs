// Stand-in for the route server program that embeds this web service: it reads the settings,
// creates the route server and route repository stand-ins, configures the service and runs it.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using PriraTor.Server.Web;
using PriraTor.WebServices.Hosting;

namespace PriraTor.Server.Stubs
{
    public static class Program
    {
        /// <summary>
        /// Settings come from appsettings.json beside the program, then from the command line
        /// (--AdminPassword, --urls, --DocumentQueues:SqliteDatabasePath and so on). Relative
        /// paths are resolved against the program's folder.
        /// </summary>
        public static void Main(string[] args)
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            var settings = new ConfigurationBuilder().AddJsonFile("appsettings.json").AddCommandLine(args).Build();
            var configuration = new ServiceConfiguration();
            settings.Bind(configuration);

            var start_options = new StartOptions();
            using (var service_context = new ServiceContext(new RouteServer(), new RouteRepository(settings["RoutesDirectory"]), configuration))
            {
                service_context.Configure(start_options);
                start_options.Build(args).Run();
            }
        }
    }
}
