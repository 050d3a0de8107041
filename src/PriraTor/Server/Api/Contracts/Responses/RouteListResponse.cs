/*
 * Response listing routes; the constructor stores the given sequence reference as Items as it is.
 */
using System.Collections.Generic;
using PriraTor.Server.Api.Contracts.Models;

namespace PriraTor.Server.Api.Contracts.Responses
{
    public class RouteListResponse : ApiCollectionResponse<Route>
    {
        public RouteListResponse(IEnumerable<Route> routes)
        {
            Items = routes;
        }
    }
}
