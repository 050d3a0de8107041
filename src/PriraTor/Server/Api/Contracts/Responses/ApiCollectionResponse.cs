/*
 * Wraps any sequence of results under a single Items property.
 */
using System.Collections.Generic;

namespace PriraTor.Server.Api.Contracts.Responses
{
    public class ApiCollectionResponse<T>
    {
        public IEnumerable<T> Items { get; set; }
    }
}
