/*
 * Login result: the user's details and a token string.
 */
using PriraTor.Server.Api.Contracts.Models;

namespace PriraTor.Server.Api.Contracts.Responses
{
    public class LoginResponse
    {
        public UserInfo User { get; set; }
        public string Token { get; set; }
    }
}
