/*
 * Request for a signed resource on one object. Bucket key, object key and AcmSession are
 * JsonIgnore and stay out of the body; the remaining properties form the JSON body.
 */
using System.Collections.Generic;
using Autodesk.Http.DevPortal;
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    public class CreateSignedResourcesRequest
    {
        [JsonIgnore]
        public string BucketKey { get; set; }

        [JsonIgnore]
        public string ObjectKey { get; set; }

        [JsonIgnore]
        public AcmSession AcmSession { get; set; }

        /// <summary>
        /// MinutesExpiration is unsigned and still written when zero, as is SingleUse when false.
        /// </summary>
        [JsonProperty("minutesExpiration", Required = Required.Default)]
        public uint MinutesExpiration { get; set; }

        [JsonProperty("singleUse", Required = Required.Default)]
        public bool SingleUse { get; set; }

        [JsonProperty("contentType", Required = Required.Default)]
        public string ContentType { get; set; }

        [JsonProperty("contentDisposition", Required = Required.Default)]
        public string ContentDisposition { get; set; }

        /// <summary>
        /// Null strings and a null address list are sent as JSON null, because nulls are not
        /// ignored here.
        /// </summary>
        [JsonProperty("allowedIpAddresses", Required = Required.Default)]
        public IEnumerable<string> AllowedIpAddresses { get; set; }
    }
}
