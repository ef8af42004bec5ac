/*
 * Identifies the object to delete by bucket and object key, plus an AcmSession.
 */
using Autodesk.Http.DevPortal;

namespace Autodesk.Storage.Client.Entities
{
    public class DeleteObjectRequest
    {
        public string BucketKey { get; set; }

        public string ObjectKey { get; set; }

        public AcmSession AcmSession { get; set; }
    }
}
