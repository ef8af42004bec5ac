using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    /// <summary>
    /// Object metadata as the storage service returns it in JSON.
    /// </summary>
    public class BaseObjectDetails
    {
        /// <summary>
        /// Gets or sets the bucketKey.
        /// </summary>
        [JsonProperty("bucketKey", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string BucketKey { get; set; }

        /// <summary>
        /// Gets or sets the objectId.
        /// </summary>
        [JsonProperty("objectId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ObjectId { get; set; }

        /// <summary>
        /// Gets or sets the objectKey.
        /// </summary>
        [JsonProperty("objectKey", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ObjectKey { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        [JsonProperty("size", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets the contentType.
        /// </summary>
        [JsonProperty("contentType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ContentType { get; set; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        [JsonProperty("location", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets the quarantined.
        /// </summary>
        [JsonProperty("quarantined", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool Quarantined { get; set; }
    }
}
