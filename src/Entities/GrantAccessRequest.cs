/*
 * Body for granting bucket access: the allow list must be set when serialized, and BucketKey stays
 * out of the JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    public class GrantAccessRequest
    {
        [JsonIgnore]
        public string BucketKey { get; set; }

        [JsonProperty("allow", Required = Required.Always)]
        public IEnumerable<Permission> Allow { get; set; }
    }
}
