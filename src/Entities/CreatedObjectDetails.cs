/*
 * Adds the object's sha1 to the base object details; sha1 is skipped when null.
 */
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    public class CreatedObjectDetails : BaseObjectDetails
    {
        [JsonProperty("sha1", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Sha1 { get; set; }
    }
}
