/*
 * Collects download URL results per string key in a dictionary that starts empty and can't be
 * replaced.
 */
using System.Collections.Generic;

namespace Autodesk.Storage.Client.Entities
{
    public class BatchGetDownloadUrlsResponse
    {
        public IDictionary<string, GetDownloadUrlResponse> Results { get; } = new Dictionary<string, GetDownloadUrlResponse>();
    }
}
