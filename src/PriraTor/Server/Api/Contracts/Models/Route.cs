/*
 * A route, carried as a Uid string and a Name, for route listings.
 */
namespace PriraTor.Server.Api.Contracts.Models
{
    public class Route
    {
        public string Uid { get; set; }
        public string Name { get; set; }
    }
}
