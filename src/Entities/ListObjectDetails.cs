/*
 * One page of an object listing; StartAt reads the startAt query value from the Next URL.
 */
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;
using System;

namespace Autodesk.Storage.Client.Entities
{
    public class ListObjectDetails
    {
        [JsonProperty("items", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<CreatedObjectDetails> Items { get; private set; }

        [JsonProperty("next", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Next { get; set; }

        public string StartAt
        {
            get
            {
                // Null, empty or whitespace Next yields an empty string, whereas a Next URL
                // without startAt yields null.
                if (string.IsNullOrEmpty(Next) || string.IsNullOrWhiteSpace(Next))
                {
                    return string.Empty;
                }

                // Next must parse as an absolute URI, or the Uri constructor throws.
                Uri url = new Uri(Next);
                var startAt = HttpUtility.ParseQueryString(url.Query).Get("startAt");
                return startAt;
            }
        }
    }
}
