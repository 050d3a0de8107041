/*
 * Checks a username and password against UserRepository and, when they match, issues an
 * HMAC-SHA256 signed JWT. The token's issuer and audience are both the configured Issuer, and it
 * expires after the configured Expiration. The identity placed in the token is also handed back as
 * a ClaimsPrincipal, so the caller gets the user's claims without parsing the token. Each failure
 * logs a warning and returns null.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;

namespace PriraTor.Server.Web.Authentication.Internal
{
    public class JwtAuthenticationProvider
    {
        private readonly ILogger<JwtAuthenticationProvider> _logger;
        private readonly UserRepository _userRepository;
        private readonly AuthenticationConfiguration _configuration;

        public JwtAuthenticationProvider(ILogger<JwtAuthenticationProvider> logger, UserRepository user_repository, AuthenticationConfiguration configuration)
        {
            _logger = logger;
            _userRepository = user_repository;
            _configuration = configuration;
        }

        /// <summary>
        /// Returns the serialized token, or null when the name is null or empty, the user is
        /// unknown or the password does not match; claims_principal stays null in each of those
        /// cases.
        /// </summary>
        public string AuthenticateUser(string username, string password, out ClaimsPrincipal claims_principal)
        {
            claims_principal = null;
            if (string.IsNullOrEmpty(username))
            {
                _logger.LogWarning("Username is null or empty");
                return null;
            }

            var user = _userRepository.FindUser(username);
            if (user == null)
            {
                _logger.LogWarning($"User {username} does not exist");
                return null;
            }

            if (!user.CheckPassword(password))
            {
                _logger.LogWarning($"User {username} password does not match");
                return null;
            }

            var tokenHandler = new JwtSecurityTokenHandler();
            // The key text is used as its UTF-8 bytes for the symmetric signing key, and a null
            // Key makes GetBytes throw.
            var key = Encoding.UTF8.GetBytes(_configuration.Key);
            var creds = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256);
            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Issuer = _configuration.Issuer,
                Audience = _configuration.Issuer,
                Subject = CreateSubject(user),
                Expires = DateTime.Now.Add(_configuration.Expiration),
                SigningCredentials = creds
            };

            _logger.LogInformation($"User logged in {username}");

            // The principal wraps the same identity that goes into the token, so its Name and Role
            // claims match those inside the token.
            claims_principal = new ClaimsPrincipal(tokenDescriptor.Subject);
            var token = tokenHandler.CreateToken(tokenDescriptor);
            return tokenHandler.WriteToken(token);
        }

        /// <summary>
        /// Sub and Name both carry the username, and Jti gets a fresh GUID, so two tokens issued to
        /// the same user still have different ids.
        /// </summary>
        private static ClaimsIdentity CreateSubject(User user)
        {
            return new ClaimsIdentity(new Claim[]
            {
                new Claim(JwtRegisteredClaimNames.Sub, user.Username),
                new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString()),
                new Claim(ClaimTypes.Name, user.Username),
                new Claim(ClaimTypes.Role, GetRoleName(user.Role))
            });
        }

        /// <summary>
        /// Any role other than Administrator maps to the plain user role name.
        /// </summary>
        private static string GetRoleName(UserRoles role)
        {
            return (role == UserRoles.Administrator)
                ? Authorisation.RoleNames.ADMINISTRATOR
                : Authorisation.RoleNames.USER;
        }
    }
}
