// Stand-in for the outside library Autodesk.Http.Fluent: the responses that the fluent sends return.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace Autodesk.Http.Fluent
{
    public abstract class FluentResponse
    {
        public HttpStatusCode StatusCode { get; set; }

        public bool IsSuccessStatusCode => (int)StatusCode >= 200 && (int)StatusCode <= 299;

        public ResponseHeaders Headers { get; set; } = new ResponseHeaders(null);
    }

    public class EmptyResponse : FluentResponse
    {
    }

    public class JsonResponse<T> : FluentResponse
    {
        public T Body { get; set; }
    }

    public class StreamResponse : FluentResponse
    {
        public Stream Body { get; set; }

        /// <summary>
        /// Whether the whole body was read into memory before it was handed on.
        /// </summary>
        public bool IsBuffered { get; set; }
    }

    /// <summary>
    /// A response's headers and content headers, read by name; null for a header the response lacks.
    /// </summary>
    public class ResponseHeaders
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ResponseHeaders(HttpResponseMessage response)
        {
            if (response == null)
            {
                return;
            }

            var headers = response.Content == null ? response.Headers : response.Headers.Concat(response.Content.Headers);
            foreach (var header in headers)
            {
                _values[header.Key] = string.Join(", ", header.Value);
            }
        }

        public string this[string name] => _values.TryGetValue(name, out var value) ? value : null;
    }
}
