using Autodesk.Extensions.Json;

namespace Autodesk.Storage.Client.Entities
{
    /// <summary>
    /// The state of an object as its download URL reports it.
    /// </summary>
    public enum S3ObjectStatus
    {
        [JsonEnumString("complete")]
        Complete,

        [JsonEnumString("chunked")]
        Chunked,

        [JsonEnumString("fallback")]
        Fallback
    }
}
