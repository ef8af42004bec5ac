/*
 * One auth id to revoke; it must be set when serialized.
 */
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    public class RevokeAuthId
    {
        [JsonProperty("authId", Required = Required.Always)]
        public string AuthId { get; set; }
    }
}
