/*
 * Identifies an object by bucket and key, with four Include flags that default to false and an
 * AcmSession.
 */
using Autodesk.Http.DevPortal;

namespace Autodesk.Storage.Client.Entities
{
    public class GetObjectDetailsRequest
    {
        public string BucketKey { get; set; }

        public string ObjectKey { get; set; }

        public bool IncludeCreatedDate { get; set; }

        public bool IncludeLastAccessedDate { get; set; }

        public bool IncludeLastModifiedDate { get; set; }

        public bool IncludeQuarantined { get; set; }

        public AcmSession AcmSession { get; set; }
    }
}
