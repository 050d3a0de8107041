/*
 * Holds the issuer, signing key text and token lifetime that JwtAuthenticationProvider reads
 * whenever it issues a token.
 */
using System;

namespace PriraTor.Server.Web.Authentication.Internal
{
    public class AuthenticationConfiguration
    {
        public string Issuer { get; set; }
        public string Key { get; set; }
        public TimeSpan Expiration { get; set; }
    }
}
