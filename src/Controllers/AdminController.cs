/*
 * Exposes admin-only HTTP endpoints that report, start and stop a route server reached through an
 * injected IRouteServer. The class-level Authorize attribute applies the admin policy to every
 * action, so each request passes that policy before an action body runs. Status returns the
 * server's Status object as a 200 body, while start and stop forward to the server and reply 204
 * with no body. No action catches exceptions, so failures from the route server propagate to the
 * framework's error handling.
 */
using System;
using PriraTor.Server.Api.Contracts.Responses;
using PriraTor.Server.Web.Logging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace PriraTor.Server.Web.Controllers
{
    /// <summary>
    /// Controller for all actions requiring admin priviliges
    /// </summary>
    [Authorize(Policy = Authorisation.PolicyNames.ADMIN_ONLY)]
    public class AdminController : ControllerBase
    {
        private readonly IRouteServer _routeServer;

        private readonly ILog _logger = LogProvider.GetCurrentClassLogger();

        public AdminController(IRouteServer route_server)
        {
            // Throwing here means a missing route server surfaces when the controller is built,
            // not as a null reference inside an action.
            _routeServer = route_server ?? throw new ArgumentNullException(nameof(route_server));
        }

        /// <summary>
        /// Get current status of the server
        /// </summary>
        /// <response code="200"></response>
        [ProducesResponseType(200, Type = typeof(ServerStatus))]
        [ProducesResponseType(401, Type = typeof(ApiError))]
        [HttpGet("api/admin/server/status", Name = "ServerStatus", Order = 0)]
        public IActionResult ServerStatus()
        {
            return Ok(_routeServer.Status);
        }

        /// <summary>
        /// Start the server
        /// </summary>
        /// <response code="204"></response>
        [ProducesResponseType(204)]
        [ProducesResponseType(401, Type = typeof(ApiError))]
        [HttpPost("api/admin/server/start", Name = "StartServer", Order = 1)]
        public IActionResult StartServer()
        {
            _routeServer.Start();
            return NoContent();
        }

        /// <summary>
        /// Stop the server
        /// </summary>
        /// <response code="204"></response>
        [ProducesResponseType(204)]
        [ProducesResponseType(401, Type = typeof(ApiError))]
        [HttpPost("api/admin/server/stop", Name = "StopServer", Order = 2)]
        public IActionResult StopServer()
        {
            _routeServer.Stop();
            return NoContent();
        }
    }
}
