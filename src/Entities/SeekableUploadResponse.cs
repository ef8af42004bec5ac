using System.Net.Http.Headers;

namespace Autodesk.Storage.Client.Entities
{
    /// <summary>
    /// The upload result plus the content disposition that went with it.
    /// </summary>
    public class SeekableUploadResponse
    {
        public CompleteUploadResponse ObjectUploaded { get; set; }

        // The content disposition of the content uploaded.
        // Useful when file name can't be deduced from object key
        // or further actions require it.
        public ContentDispositionHeaderValue ContentDispositionUploaded { get; set; }
    }
}
