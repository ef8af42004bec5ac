/*
 * Holds a download URL answer: the object status, converted from a string through the enum string
 * converter, plus URL, size, sha1 and reason.
 */
using System.Collections.Generic;
using Autodesk.Extensions.Json.Converters;
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    public class GetDownloadUrlResponse
    {
        [JsonConverter(typeof(JsonEnumStringConverter))]
        public S3ObjectStatus Status { get; set; }

        public string Url { get; set; }

        public long Size { get; set; }

        public string Sha1 { get; set; }

        public string Reason { get; set; }

        /// <summary>
        /// Params is get-only and starts empty.
        /// </summary>
        public IDictionary<string, string> Params { get; } = new Dictionary<string, string>();
    }
}
