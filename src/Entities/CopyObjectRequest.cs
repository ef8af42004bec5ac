/*
 * Names a bucket, a source and a destination object key for a copy, plus an AcmSession.
 */
using Autodesk.Http.DevPortal;

namespace Autodesk.Storage.Client.Entities
{
    public class CopyObjectRequest
    {
        public string BucketKey { get; set; }

        public string SourceObjectKey { get; set; }

        public string DestinationObjectKey { get; set; }

        public AcmSession AcmSession { get; set; }
    }
}
