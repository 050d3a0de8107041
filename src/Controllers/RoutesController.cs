/*
 * Exposes routes and their file import queues over HTTP. The class-level Authorize attribute
 * requires an authenticated caller for every action. Each action logs at trace level, delegates to
 * the injected IRouteRepository and maps its result onto a response. A missing route becomes a 404
 * with an ApiError. The upload action turns the repository's status tuple into either a 200
 * listing the queued files or an ApiError sent with the repository's status code.
 */
using System.Net;
using System.Threading.Tasks;
using PriraTor.Server.Api.Contracts.Requests;
using PriraTor.Server.Api.Contracts.Responses;
using PriraTor.Server.Web.Authorisation;
using PriraTor.Server.Web.Logging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace PriraTor.Server.Web.Controllers
{
    /// <summary>
    /// Provides API to routes and their import queues
    /// </summary>
    [Authorize]
    public class RoutesController : ControllerBase
    {
        private readonly ILog _logger = LogProvider.GetCurrentClassLogger();

        private readonly IRouteRepository _routeRepository;

        public RoutesController(IRouteRepository route_repository)
        {
            // A null repository fails when the controller is constructed rather than on the first
            // request.
            _routeRepository = route_repository ?? throw new System.ArgumentNullException(nameof(route_repository));
        }

        /// <summary>
        /// Order sets attribute-route precedence, and lower values are tried first.
        /// </summary>
        [HttpGet("api/routes", Name = "RoutesList", Order = 1)]
        public async Task<RouteListResponse> GetRoutes()
        {
            _logger.Trace("Getting routes list");
            var routes = await _routeRepository.GetRoutesAsync();
            return new RouteListResponse(routes);
        }

        [HttpGet("api/routes/{route_uid}", Name = "GetRouteByUid", Order = 2)]
        [ProducesResponseType(200, Type = typeof(Api.Contracts.Models.Route))]
        [ProducesResponseType(404, Type = typeof(ApiError))]
        public async Task<IActionResult> GetRouteByUid(string route_uid)
        {
            _logger.Trace($"Getting route by uid: {route_uid}");
            var route = await _routeRepository.GetRouteByUidAsync(route_uid);
            if (route == null)
                return NotFound(new ApiError($"Could not find Route: Uid='{route_uid}'"));

            return Ok(route);
        }

        [HttpPost("api/routes/{route_uid}/queue/files", Name = "AddFilesToImportQueue", Order = 2)]
        [ProducesResponseType(200, Type = typeof(AddFilesToImportQueueResponse))]
        [ProducesResponseType(400, Type = typeof(ApiError))]
        [ProducesResponseType(404, Type = typeof(ApiError))]
        [ProducesResponseType(409, Type = typeof(ApiError))]
        [DisableRequestSizeLimit]
        public async Task<IActionResult> AddFilesToImportQueue(string route_uid, System.Collections.Generic.IEnumerable<IFormFile> files)
        {
            _logger.Trace($"Adding files to route import queue: Uid={route_uid}");
            var response = await _routeRepository.AddFilesToImportQueueAsync(route_uid, files);
            
            // The first tuple item is the status, the second is the queued file info used only on
            // OK, and the third is the message used otherwise. For example, a 409 from the
            // repository is returned as 409 with that message.
            if (response.Item1 == HttpStatusCode.OK)
                return Ok(new AddFilesToImportQueueResponse(response.Item2));

            return StatusCode((int)response.Item1, new ApiError(response.Item3));
        }
    }
}
