/*
 * Response listing the file metadata added to an import queue; the constructor stores the given
 * sequence reference as Items as it is.
 */
using System.Collections.Generic;
using PriraTor.Server.Api.Contracts.Models;

namespace PriraTor.Server.Api.Contracts.Responses
{
    public class AddFilesToImportQueueResponse : ApiCollectionResponse<FileInfo>
    {
        public AddFilesToImportQueueResponse(IEnumerable<FileInfo> files)
        {
            Items = files;
        }
    }
}
