/*
 * Per-object part of a download URL request, with JSON names taken from HTTP headers and response
 * overrides. objectKey is required; the rest are written as null when unset, since no null
 * handling is set.
 */
using System;
using System.Net.Http.Headers;
using Autodesk.Storage.Client.Internals;
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    public class ObjectInformation
    {
        [JsonProperty("objectKey", Required = Required.Always)]
        public string ObjectKey { get; set; }

        [JsonProperty("If-None-Match", Required = Required.Default)]
        public string IfNoneMatch { get; set; }

        /// <summary>
        /// If-Modified-Since is formatted by HttpHeaderStyleDateConverter instead of Json.NET's
        /// default date handling.
        /// </summary>
        [JsonProperty("If-Modified-Since", Required = Required.Default)]
        [JsonConverter(typeof(HttpHeaderStyleDateConverter))]
        public DateTimeOffset? IfModifiedSince { get; set; }
        
        /// <summary>
        /// The header-typed values use HeaderStringConverter instead of Json.NET's default object
        /// serialization.
        /// </summary>
        [JsonProperty("response-content-type", Required = Required.Default)]
        [JsonConverter(typeof(HeaderStringConverter))]
        public MediaTypeHeaderValue ResponseContentType { get; set; }

        [JsonProperty("response-content-disposition", Required = Required.Default)]
        [JsonConverter(typeof(HeaderStringConverter))]
        public ContentDispositionHeaderValue ResponseContentDisposition { get; set; }

        [JsonProperty("response-cache-control", Required = Required.Default)]
        [JsonConverter(typeof(HeaderStringConverter))]
        public CacheControlHeaderValue ResponseCacheControl { get; set; }
    }
}
