/*
 * Grants one auth id an access level; Access is written through the enum string converter, and a
 * null AuthId is omitted.
 */
using Autodesk.Extensions.Json.Converters;
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    public class Permission
    {
        [JsonProperty("authId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string AuthId { get; set; }

        [JsonProperty("access", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(JsonEnumStringConverter))]
        public StorageAccessKey Access { get; set; }
    }
}
