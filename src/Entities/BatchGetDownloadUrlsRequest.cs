/*
 * Describes a batch request for download URLs: only the list of objects is written to JSON, while
 * the bucket key and both optional flags are kept out of the body.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    public class BatchGetDownloadUrlsRequest
    {
        /// <summary>
        /// Specifies the bucket key
        /// </summary>
        [JsonIgnore]
        public string BucketKey { get; set; }

        [JsonIgnore]
        public bool? UseCdn { get; set; }

        [JsonIgnore]
        public bool? UsePublicResourceFallback { get; set; }

        /// <summary>
        /// Required.Always makes Json.NET reject a null list when writing the body.
        /// </summary>
        [JsonProperty("requests", Required = Required.Always)]
        public IReadOnlyCollection<ObjectInformation> Requests { get; set; }
    }
}
