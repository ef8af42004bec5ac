using Autodesk.Extensions.Json;
using Autodesk.Extensions.Json.Converters;
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    /// <summary>
    /// The state of one part, as a failed completion reports it. Only an Ok part is kept.
    /// </summary>
    [JsonConverter(typeof(JsonEnumStringConverter))]
    public enum PartStatus
    {
        Pending,

        Unexpected,

        TooSmall,

        [JsonEnumString("Unexpected+TooSmall")]
        UnexpectedTooSmall,

        Ok
    }
}
