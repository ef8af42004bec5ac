/*
 * Contract for uploading a disk file, returning the completed object and the content disposition
 * used; progress and cancellation are optional.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Storage.Client.Entities;

namespace Autodesk.Storage.Client
{
    public interface ISeekableStorageUploader
    {
        Task<SeekableUploadResponse> UploadDiskFileAsync(
            UploadFileRequest uploadInfo,
            IProgress<UploadProgress> progress = null,
            CancellationToken ct = default);
    }
}
