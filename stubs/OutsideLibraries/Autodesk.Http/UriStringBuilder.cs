// Stand-in for the outside library Autodesk.Http: a URI's query, read by name.
using System;
using System.Collections.Generic;

namespace Autodesk.Http
{
    public class UriStringBuilder
    {
        public UriStringBuilder(Uri uri)
        {
            foreach (var pair in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=', 2);
                var name = Uri.UnescapeDataString(parts[0]);
                if (!QueryComponents.TryGetValue(name, out var values))
                {
                    QueryComponents[name] = values = new List<string>();
                }

                values.Add(parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : string.Empty);
            }
        }

        public IDictionary<string, List<string>> QueryComponents { get; } = new Dictionary<string, List<string>>();
    }
}
