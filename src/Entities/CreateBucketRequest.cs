/*
 * JSON body for creating a bucket: bucketKey and policyKey are always written, policyKey as a
 * string through the enum string converter, and allow is omitted when null. Region stays out of
 * the body.
 */
using System.Collections.Generic;
using Autodesk.Extensions.Json.Converters;
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    public class CreateBucketRequest
    {
        [JsonProperty("bucketKey", Required = Required.Always)]
        public string BucketKey { get; set; }

        [JsonProperty("policyKey", Required = Required.Always)]
        [JsonConverter(typeof(JsonEnumStringConverter))]
        public PolicyKey PolicyKey { get; set; }

        [JsonProperty("allow", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<Permission> Allow { get; set; }

        [JsonIgnore]
        public BucketRegion Region { get; set; }
    }
}
