/*
 * Pairs the shared upload settings with a content disposition header for the upload.
 */
using System.Net.Http.Headers;

namespace Autodesk.Storage.Client.Entities
{
    public class CommonUploadRequest
    {
        public CommonUploadComponents ObjectCreationData { get; set; }
        public ContentDispositionHeaderValue ContentDisposition { get; set; }
    }
}
