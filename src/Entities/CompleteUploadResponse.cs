/*
 * Reports the stored object once an upload completes: bucket, key, object id, size, content type
 * and location.
 */
namespace Autodesk.Storage.Client.Entities
{
    public class CompleteUploadResponse
    {
        public string BucketKey { get; set; }

        public string ObjectId { get; set; }

        public string ObjectKey { get; set; }

        public long Size { get; set; }

        public string ContentType { get; set; }

        public string Location { get; set; }
    }
}
