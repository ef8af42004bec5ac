/*
 * Uploads from a stream that need not seek; TotalBytes is nullable and may be left unset.
 */
using System.IO;

namespace Autodesk.Storage.Client.Entities
{
    public class UploadNonSeekableRequest
    {
        public CommonUploadRequest ObjectCreationData { get; set; }

        public Stream ContentStream { get; set; }

        public long? TotalBytes { get; set; }

        public bool Parallel { get; set; }

        public string UploadKey { get; set; }
    }
}
