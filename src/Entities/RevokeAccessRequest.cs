/*
 * Body for revoking bucket access: a required revoke list of auth ids, with BucketKey kept out of
 * JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    public class RevokeAccessRequest
    {
        [JsonIgnore]
        public string BucketKey { get; set; }

        [JsonProperty("revoke", Required = Required.Always)]
        public IEnumerable<RevokeAuthId> Revoke { get; set; }
    }
}
