using Autodesk.Extensions.Json;

namespace Autodesk.Storage.Client.Entities
{
    /// <summary>
    /// How long the service keeps a bucket's objects.
    /// </summary>
    public enum PolicyKey
    {
        [JsonEnumString("transient")]
        Transient,

        [JsonEnumString("temporary")]
        Temporary,

        [JsonEnumString("persistent")]
        Persistent
    }
}
