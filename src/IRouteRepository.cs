/*
 * Abstracts route storage for RoutesController. It lists routes, fetches one by uid, which the
 * controller treats as not found when null, and queues uploaded files, reporting a status, file
 * info and error message in one tuple.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using PriraTor.Server.Api.Contracts.Models;
using Microsoft.AspNetCore.Http;
using FileInfo = PriraTor.Server.Api.Contracts.Models.FileInfo;

namespace PriraTor.Server.Web
{
    public interface IRouteRepository
    {
        Task<IEnumerable<Route>> GetRoutesAsync();

        Task<Route> GetRouteByUidAsync(string route_uid);

        Task<(HttpStatusCode, IEnumerable<FileInfo>, string)> AddFilesToImportQueueAsync(string route_uid, IEnumerable<IFormFile> files);
    }
}
