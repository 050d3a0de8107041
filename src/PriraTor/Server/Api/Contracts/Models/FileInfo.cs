/*
 * Metadata of an uploaded file: Guid id, client file name, size in bytes.
 */
using System;

namespace PriraTor.Server.Api.Contracts.Models
{
    public class FileInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
    }
}
