/*
 * Returns upload URLs with their upload key and two expiration times; Urls is get-only and starts
 * as an empty list.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.Storage.Client.Entities
{
    public class GetUploadUrlsResponse
    {
        public string UploadKey { get; set; }
        
        public DateTimeOffset UploadExpiration { get; set; }

        public DateTimeOffset UrlExpiration { get; set; }
        
        public ICollection<string> Urls { get; } = new List<string>();
    }
}
