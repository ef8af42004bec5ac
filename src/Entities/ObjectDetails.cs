/*
 * Full details of a stored object, extending the created-object fields with block sizes, deltas
 * and three optional timestamps.
 */
using System;
using Autodesk.Storage.Client.Internals;
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    public class ObjectDetails : CreatedObjectDetails
    {
        /// <summary>
        /// BlockSizes and Deltas stay null when the response leaves them out, and are then omitted
        /// when written.
        /// </summary>
        [JsonProperty("blockSizes", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public long[] BlockSizes { get; set; }

        [JsonProperty("deltas", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ObjectDeltas[] Deltas { get; set; }

        /// <summary>
        /// Each date goes through UnixMillisecondDateTimeConverter and is nullable, so an omitted
        /// date stays null and is not written back out.
        /// </summary>
        [JsonConverter(typeof(UnixMillisecondDateTimeConverter))]
        [JsonProperty(
            "createdDate",
            Required = Required.Default,
            NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? CreatedDate { get; set; }

        [JsonConverter(typeof(UnixMillisecondDateTimeConverter))]
        [JsonProperty(
            "lastAccessedDate",
            Required = Required.Default,
            NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? LastAccessedDate { get; set; }

        [JsonConverter(typeof(UnixMillisecondDateTimeConverter))]
        [JsonProperty(
            "lastModifiedDate",
            Required = Required.Default,
            NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? LastModifiedDate { get; set; }
    }
}
