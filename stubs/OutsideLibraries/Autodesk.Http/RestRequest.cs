// Stand-in for the outside library Autodesk.Http: a request as the fluent calls describe it.
using System;
using System.Collections.Generic;
using System.Net.Http;
using Autodesk.Extensions;
using Autodesk.Http.Fluent;

namespace Autodesk.Http
{
    public class RestRequest
    {
        public RestRequest(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public HttpMethod Method { get; set; } = HttpMethod.Get;

        /// <summary>
        /// Appended to the base address as given, joined by '/'.
        /// </summary>
        public IList<string> PathFragments { get; } = new List<string>();

        public IList<KeyValuePair<string, string>> QueryItems { get; } = new List<KeyValuePair<string, string>>();

        public IList<KeyValuePair<string, string>> Headers { get; } = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Called again for each try, so that every try sends a fresh body.
        /// </summary>
        public Func<HttpContent> Body { get; set; }

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        internal Func<FluentResponse> CreateResponse { get; set; }

        public Maybe<T> GetPropertyObject<T>(string key)
        {
            return Properties.TryGetValue(key, out var value) && value is T typed ? typed : Maybe.Empty<T>();
        }
    }
}
