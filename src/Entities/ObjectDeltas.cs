/*
 * One delta entry of an object: position, sha1 and a numeric process type. Position and
 * ProcessType are value types, so they are always written; a JSON null read into them is skipped.
 */
using Autodesk.Storage.Client.Internals;
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    public class ObjectDeltas
    {
        [JsonProperty("position", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public long Position { get; set; }
        
        [JsonProperty("sha1", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Sha1 { get; set; }
        
        [JsonProperty("processType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int ProcessType { get; set; }
    }
}
