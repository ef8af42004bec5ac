/*
 * Carries what is needed to finish an upload. Properties marked JsonIgnore stay on the client side
 * and never reach the JSON body; only uploadKey, size and eTags are serialized, and uploadKey must
 * be non-null or serialization throws.
 */
using System.Collections.Generic;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    public class CompleteUploadRequest
    {
        // Client parameters
        [JsonIgnore]
        public string BucketKey { get; set; }

        [JsonIgnore]
        public string ObjectKey { get; set; }

        [JsonIgnore]
        public MediaTypeHeaderValue UploadContentType { get; set; }

        [JsonIgnore]
        public ContentDispositionHeaderValue UploadContentDisposition { get; set; }

        [JsonIgnore]
        public string UploadContentEncoding { get; set; }

        [JsonIgnore]
        public CacheControlHeaderValue UploadCacheControl { get; set; }

        // API parameters
        [JsonProperty("uploadKey", Required = Required.Always)]
        public string UploadKey { get; set; }

        [JsonProperty("size", Required = Required.Default)]
        public long Size { get; set; }

        /// <summary>
        /// A null ETags collection is written as JSON null, since no NullValueHandling is set here.
        /// </summary>
        [JsonProperty("eTags", Required = Required.Default)]
        public IReadOnlyCollection<string> ETags { get; set; }
    }
}
