/*
 * Pairs one part number with the stream holding that part's content.
 */
using System.IO;

namespace Autodesk.Storage.Client.Entities
{
    public class S3UploadRequest
    {
        public Stream ContentStream { get; set; }

        public int PartNumber { get; set; }
    }
}
