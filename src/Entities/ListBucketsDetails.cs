/*
 * One page of a bucket listing: items plus a next-page URL, from which NextStartAt pulls the
 * startAt value for the following request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Http;
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    public class ListBucketsDetails
    {
        [JsonProperty("items", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<ListBucketDetails> Items { get; set; }

        [JsonProperty("next", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string NextPage { get; set; }

        [JsonIgnore]
        public string NextStartAt
        {
            get
            {
                if (NextPage == null)
                {
                    return null;
                }

                // NextPage must be an absolute URI; a relative or malformed value makes the Uri
                // constructor throw.
                var uriBuilder = new UriStringBuilder(new Uri(NextPage, UriKind.Absolute));
                // A value is returned only when startAt occurs exactly once; a missing or repeated
                // key yields null. For a next URL ending in ?startAt=abc the result is abc.
                if (uriBuilder.QueryComponents.TryGetValue("startAt", out var parts) && parts.Count == 1)
                {
                    return parts.Single();
                }

                return null;
            }
        }
    }
}
