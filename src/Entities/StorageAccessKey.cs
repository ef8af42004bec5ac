using Autodesk.Extensions.Json;

namespace Autodesk.Storage.Client.Entities
{
    /// <summary>
    /// The access that a permission grants to a bucket.
    /// </summary>
    public enum StorageAccessKey
    {
        [JsonEnumString("full")]
        Full,

        [JsonEnumString("read")]
        Read
    }
}
