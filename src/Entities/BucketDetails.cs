/*
 * Adds the owner and the permission list to the fields inherited from ListBucketDetails; both are
 * skipped when serialized as null.
 */
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    public class BucketDetails : ListBucketDetails
    {
        [JsonProperty("bucketOwner", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string BucketOwner { get; set; }

        [JsonProperty("permissions", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public Permission[] Permissions { get; set; }
    }
}
