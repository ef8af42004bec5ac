/*
 * Describes a created signed resource. When read, singleUse and expiration must be present or
 * Json.NET throws, while signedUrl and allowedIpAddresses may be absent; singleUse is read as a
 * string.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    public class CreateSignedResourcesDetails
    {
        [JsonProperty("singleUse", Required = Required.Always)]
        public string SingleUse { get; set; }

        [JsonProperty("signedUrl", Required = Required.Default)]
        public Uri SignedUrl { get; set; }

        [JsonProperty("expiration", Required = Required.Always)]
        public long Expiration { get; set; }

        [JsonProperty("allowedIpAddresses")]
        public IEnumerable<string> AllowedIpAddresses { get; set; }
    }
}
