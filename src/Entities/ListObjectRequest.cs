/*
 * Options for listing a bucket's objects: optional limit, BeginsWith filter and start cursor.
 */
namespace Autodesk.Storage.Client.Entities
{
    public class ListObjectRequest
    {
        public string BucketKey { get; set; }

        public int? Limit { get; set; }

        public string BeginsWith { get; set; }

        public string StartAt { get; set; }
    }
}
