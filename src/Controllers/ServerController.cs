/*
 * Returns the version of the assembly containing this controller as text at api/version. Unlike
 * the other controllers shown here, the class has no Authorize attribute of its own.
 */
using System.Net.NetworkInformation;
using PriraTor.Server.Api.Contracts.Responses;
using PriraTor.Server.Web.Logging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace PriraTor.Server.Web.Controllers
{
    /// <summary>
    /// Provides API to server
    /// </summary>
    public class ServerController : ControllerBase
    {
        private readonly ILog _logger = LogProvider.GetCurrentClassLogger();

        // GET: api/version
        [HttpGet("api/version", Name = "GetVersion")]
        [ProducesResponseType(200, Type = (typeof(string)))]
        public string GetVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
