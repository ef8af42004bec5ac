using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Storage.Client.Entities;

namespace Autodesk.Storage.Client.Internals
{
    /// <summary>
    /// Sends a stream in one part, or parts in series or in parallel, then completes the upload.
    /// </summary>
    public interface IStorageUploader
    {
        Task<CompleteUploadResponse> UploadSingleSeekableStreamAsync(CommonUploadRequest uploadInfo, Stream stream, CancellationToken ct);

        /// <param name="uploadKey">An earlier upload to resume, or null for a new one.</param>
        Task<CompleteUploadResponse> UploadSeekablePartsInSeriesAsync(CommonUploadRequest uploadInfo, string uploadKey, IStorageAsyncEnumerator<Stream> partEnumerator, CancellationToken ct);

        /// <param name="uploadKey">An earlier upload to resume, or null for a new one.</param>
        Task<CompleteUploadResponse> UploadSeekablePartsInParallelAsync(CommonUploadRequest uploadInfo, string uploadKey, IStorageAsyncEnumerator<Stream> partEnumerator, CancellationToken ct);
    }
}
