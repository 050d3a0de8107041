// Stand-in for the route repository of the program that embeds this web service: the routes are
// the sub-folders of one folder, and a route's import queue is its folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using PriraTor.Server.Api.Contracts.Models;
using PriraTor.Server.Web;
using FileInfo = PriraTor.Server.Api.Contracts.Models.FileInfo;

namespace PriraTor.Server.Stubs
{
    public class RouteRepository : IRouteRepository
    {
        private readonly string _directory;

        public RouteRepository(string directory)
        {
            _directory = Directory.CreateDirectory(directory).FullName;
        }

        public Task<IEnumerable<Route>> GetRoutesAsync()
        {
            return Task.FromResult(RouteUids().Select(ToRoute));
        }

        public Task<Route> GetRouteByUidAsync(string route_uid)
        {
            return Task.FromResult(Exists(route_uid) ? ToRoute(route_uid) : null);
        }

        public async Task<(HttpStatusCode, IEnumerable<FileInfo>, string)> AddFilesToImportQueueAsync(string route_uid, IEnumerable<IFormFile> files)
        {
            if (!Exists(route_uid))
                return (HttpStatusCode.NotFound, null, $"Could not find Route: Uid='{route_uid}'");
            if (files == null || !files.Any())
                return (HttpStatusCode.BadRequest, null, "No files to add");

            var folder = Path.Combine(_directory, route_uid);
            var waiting = files.Select(file => Path.GetFileName(file.FileName)).FirstOrDefault(name => File.Exists(Path.Combine(folder, name)));
            if (waiting != null)
                return (HttpStatusCode.Conflict, null, $"File '{waiting}' already waits in the import queue of Route: Uid='{route_uid}'");

            var added = new List<FileInfo>();
            foreach (var file in files)
            {
                var name = Path.GetFileName(file.FileName);
                using (var stream = File.Create(Path.Combine(folder, name)))
                {
                    await file.CopyToAsync(stream);
                }
                added.Add(new FileInfo() { Id = Guid.NewGuid(), Name = name, Size = file.Length });
            }

            return (HttpStatusCode.OK, added, null);
        }

        private bool Exists(string route_uid)
        {
            return RouteUids().Contains(route_uid);
        }

        private IEnumerable<string> RouteUids()
        {
            return Directory.GetDirectories(_directory).Select(Path.GetFileName);
        }

        private static Route ToRoute(string folder_name)
        {
            return new Route() { Uid = folder_name, Name = folder_name };
        }
    }
}
