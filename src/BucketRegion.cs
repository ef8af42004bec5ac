/*
 * Lists the regions a bucket can live in; Europe is written and read as the JSON string EMEA.
 */
using Autodesk.Extensions.Json;

namespace Autodesk.Storage.Client
{
    public enum BucketRegion
    {
        [JsonEnumString("US")]
        US,

        [JsonEnumString("EMEA")]
        Europe
    }
}
