/*
 * Asks for a download URL for one object; nullable CDN and fallback flags let callers leave either
 * unset.
 */
using Autodesk.Http.DevPortal;

namespace Autodesk.Storage.Client.Entities
{
    public class GetDownloadUrlRequest
    {
        public string BucketKey { get; set; }

        public bool? UseCdn { get; set; }

        public ObjectInformation ObjectInformation { get; set; }

        public AcmSession AcmSession { get; set; }

        public bool? UseFallback { get; set; }
    }
}
