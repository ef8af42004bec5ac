/*
 * Describes a download: target keys, optional If-None-Match and If-Modified-Since conditions and a
 * range header. CDN use defaults to on, fallback to off.
 */
using System.Collections.Generic;
using System.Net.Http.Headers;
using System;

namespace Autodesk.Storage.Client.Entities
{
    public class DownloadRequest
    {
        public bool UseCdn { get; set; } = true;

        public DownloadRequest()
        {
            // Properties is get-only and starts empty, so callers fill it in place.
            Properties = new Dictionary<string, object>(0);
        }
        public string BucketKey { get; set; }

        public string ObjectKey { get; set; }

        public string IfNoneMatch { get; set; }

        public DateTimeOffset? IfModifiedSince { get; set; }

        public RangeHeaderValue Range { get; set; }

        public IDictionary<string, object> Properties { get; }

        public bool UseFallback { get; set; }
    }
}
