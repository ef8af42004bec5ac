// Stand-in for the outside library Autodesk.Http: the headers of a download's response that a caller keeps.
using Autodesk.Http.Fluent;

namespace Autodesk.Http
{
    public class DownloadHeaderObjectDetails
    {
        public DownloadHeaderObjectDetails(ResponseHeaders headers)
        {
            ContentLength = long.TryParse(headers["Content-Length"], out var length) ? length : null;
        }

        public long? ContentLength { get; }
    }
}
