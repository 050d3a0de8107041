/*
 * Carries the outcome of an authentication attempt. The setters are private, so values come only
 * from the two factories: Success records the principal and token with Authenticated true, and
 * Error returns an instance whose Authenticated is false.
 */
using System.Security.Claims;

namespace PriraTor.Server.Web.Authentication.Internal
{
    internal class AuthenticateResult
    {
        public bool Authenticated { get; private set; }
        public ClaimsPrincipal ClaimsPrincipal { get; private set; }
        public string Token { get; private set; }

        /// <summary>
        /// Both values are stored as given, so a caller that passes a null principal or token gets
        /// those nulls back.
        /// </summary>
        public static AuthenticateResult Success(ClaimsPrincipal claims_principal, string token)
        {
            return new AuthenticateResult()
            {
                Authenticated = true,
                ClaimsPrincipal = claims_principal,
                Token = token
            };
        }

        public static AuthenticateResult Error(ClaimsPrincipal claims_principal, string token)
        {
            return new AuthenticateResult()
            {
                Authenticated= false
            };
        }
    }
}
