/*
 * Holds the settings shared by upload requests: bucket and object keys, content headers, an
 * optional timeout and part count, and extra properties. Acceleration stays on unless cleared.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;

namespace Autodesk.Storage.Client.Entities
{
    public class CommonUploadComponents
    {
        public bool UseAcceleration { get; set; } = true;

        public CommonUploadComponents()
        {
            // Properties has only a getter, so callers add entries to this dictionary instead of
            // replacing it.
            Properties = new Dictionary<string, object>(0);
        }

        public string BucketKey { get; set; }

        public string ObjectKey { get; set; }

        public MediaTypeHeaderValue ContentType { get; set; }

        public CacheControlHeaderValue CacheControl { get; set; }

        public IDictionary<string, object> Properties { get; }

        public TimeSpan? Timeout { get; set; }

        public int? PartCount { get; set; }
    }
}
