/*
 * Handles login and reports the current user's name and role. Login is the only action marked
 * AllowAnonymous. It passes the credentials to JwtAuthenticationProvider and returns the token
 * together with user info built from the principal the provider produced. The api/users/me action
 * builds the same info from the request's User principal instead.
 */
using System;
using System.Linq;
using PriraTor.Server.Api.Contracts.Models;
using PriraTor.Server.Api.Contracts.Requests;
using PriraTor.Server.Api.Contracts.Responses;
using PriraTor.Server.Web.Authentication.Internal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace PriraTor.Server.Web.Controllers
{
    /// <summary>
    /// Provides API to user sessions
    /// </summary>
    [Authorize]
    public class UsersController : ControllerBase
    {
        private readonly ILogger<UsersController> _logger;
        private readonly JwtAuthenticationProvider _authentication;

        public UsersController(ILogger<UsersController> logger, JwtAuthenticationProvider authentication)
        {
            _logger = logger;
            _authentication = authentication;
        }

        [HttpGet("api/users/me", Name = "GetCurrentUserInfo")]
        [ProducesResponseType(200, Type = (typeof(UserInfo)))]
        [ProducesResponseType(401, Type = typeof(ApiError))]
        public IActionResult GetCurrentUser()
        {
            // This relies on the caller's principal having a Name and a Role claim, as tokens from
            // JwtAuthenticationProvider do.
            return Ok(GetUserInfo(User));
        }

        // POST: api/users/login
        [AllowAnonymous]
        [HttpPost("api/users/login", Name = "Login")]
        [ProducesResponseType(200, Type = (typeof(LoginResponse)))]
        [ProducesResponseType(401, Type = typeof(ApiError))]
        public IActionResult Login([FromBody] LoginRequest login_request)
        {
            var token = _authentication.AuthenticateUser(login_request.Username, login_request.Password, out var user);
            // Every failure in the provider yields a null token, so an unknown user and a wrong
            // password both get the same 401 message.
            if (!String.IsNullOrEmpty(token))
            {
                return Ok(new LoginResponse() {User = GetUserInfo(user), Token = token});
            }

            return Unauthorized(new ApiError("Invalid username or password."));
        }

        /// <summary>
        /// First throws when the principal has no Role claim, and only the first Role claim is
        /// reported. Identities from CreateSubject carry exactly one.
        /// </summary>
        private static UserInfo GetUserInfo(System.Security.Claims.ClaimsPrincipal user)
        {
            return new UserInfo()
            {
                Username = user.Identity.Name,
                Role = user.Claims.First(c => c.Type == System.Security.Claims.ClaimTypes.Role).Value
            };
        }
    }
}
