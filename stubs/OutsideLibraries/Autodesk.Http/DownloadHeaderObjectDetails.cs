// Stand-in for the outside library Autodesk.Http: the headers of a download's response that a caller keeps.
using Autodesk.Http.Fluent;

namespace Autodesk.Http
{
    public class DownloadHeaderObjectDetails
    {
        public DownloadHeaderObjectDetails(ResponseHeaders headers)
        {
            ETag = headers["ETag"];
            ContentType = headers["Content-Type"];
            ContentRange = headers["Content-Range"];
            LastModified = headers["Last-Modified"];
            ContentLength = long.TryParse(headers["Content-Length"], out var length) ? length : null;
        }

        public string ETag { get; }

        public string ContentType { get; }

        public string ContentRange { get; }

        public string LastModified { get; }

        public long? ContentLength { get; }
    }
}
