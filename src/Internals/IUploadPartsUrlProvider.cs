using System;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Storage.Client.Internals
{
    /// <summary>
    /// The signed URL of each part of one upload.
    /// </summary>
    public interface IUploadPartsUrlProvider
    {
        /// <summary>
        /// The upload's key; null for a new upload until its first URLs are fetched.
        /// </summary>
        string UploadKey { get; }

        Task<Uri> GetPart(int partNumber, CancellationToken ct);
    }
}
