/*
 * Extends a stream response with the object's size and sha1.
 */
using Autodesk.Http.Fluent;

namespace Autodesk.Storage.Client.Entities
{
    public class S3DownloadStreamResponse : StreamResponse
    {
        public long Size { get; set; }

        public string Sha1 { get; set; }
    }
}
