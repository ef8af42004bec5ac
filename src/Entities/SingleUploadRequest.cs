/*
 * Content stream for a single upload, with its sha1 string.
 */
using System.IO;

namespace Autodesk.Storage.Client.Entities
{
    public class SingleUploadRequest
    {
        public Stream ContentStream { get; set; }

        public string ContentSha1 { get; set; }
    }
}
