/*
 * Result of a download: object details, download headers, the sha1 recorded for it, and a
 * not-modified flag.
 */
using Autodesk.Http;

namespace Autodesk.Storage.Client.Entities
{
    public class DownloadObjectDetails
    {
        public ObjectDetails Object { get; set; }

        public DownloadHeaderObjectDetails Headers { get; set; }

        public string DownloadedSha1 { get; set; }

        public bool NotModified { get; set; }
    }
}
