/*
 * Contract for uploading from a non-seekable stream and returning completion details; progress
 * reporting and cancellation are optional parameters.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Storage.Client.Entities;

namespace Autodesk.Storage.Client
{
    public interface INonSeekableStorageUploader
    {
        Task<CompleteUploadResponse> UploadAsync(
            UploadNonSeekableRequest uploadInfo,
            IProgress<UploadProgress> progress = null,
            CancellationToken ct = default);
    }
}
