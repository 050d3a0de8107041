/*
 * A user's name and role as strings, returned with a login response.
 */
namespace PriraTor.Server.Api.Contracts.Models
{
    public class UserInfo
    {
        public string Username { get; set; }
        public string Role { get; set; }
    }
}
