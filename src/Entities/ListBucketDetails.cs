/*
 * Fields for one bucket in a listing, also the base of full bucket details. Null values are
 * skipped when writing, and policyKey uses the enum string converter.
 */
using System;
using Autodesk.Extensions.Json.Converters;
using Autodesk.Storage.Client.Internals;
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    public class ListBucketDetails
    {
        [JsonProperty("bucketKey", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string BucketKey { get; set; }

        [JsonConverter(typeof(JsonEnumStringConverter))]
        [JsonProperty("policyKey", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public PolicyKey PolicyKey { get; set; }

        /// <summary>
        /// createdDate goes through UnixMillisecondDateTimeConverter and is nullable, so an absent
        /// date stays null.
        /// </summary>
        [JsonConverter(typeof(UnixMillisecondDateTimeConverter))]
        [JsonProperty("createdDate", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? CreatedDate { get; set; }
    }
}
