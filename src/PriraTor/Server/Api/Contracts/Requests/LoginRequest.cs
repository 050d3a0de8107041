/*
 * The username and password pair that a login request carries.
 */
namespace PriraTor.Server.Api.Contracts.Requests
{
    public class LoginRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
