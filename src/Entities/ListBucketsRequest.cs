namespace Autodesk.Storage.Client.Entities
{
    public class ListBucketsRequest
    {
        /// <summary>
        /// Each field may be null to leave that option unset.
        /// </summary>
        public BucketRegion? Region { get; set; }
        public int? Limit { get; set; }
        public string StartAt { get; set; }
    }
}
