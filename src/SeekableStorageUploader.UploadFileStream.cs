/*
 * Uploads a seekable file stream that the caller has already opened and measured, using the common
 * request it built and a running stopwatch. It chooses a one-part or a multi-part upload, then
 * hands either the stream or the part sequence to the inner IStorageUploader. It logs the size and
 * elapsed time, and returns the completion together with the content disposition sent. Parts come
 * lazily from an iterator, so a part's stream is opened only when the uploader pulls it. Every
 * part pulled is disposed after the upload, whether it completes or fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions.OpenTracing;
using Autodesk.Storage.Client.Entities;
using Autodesk.Storage.Client.Internals;
using Microsoft.Extensions.Logging;

namespace Autodesk.Storage.Client
{
    public partial class SeekableStorageUploader
    {
        /// <summary>
        /// A file under the minimum single size goes up in one part; a larger one in parts of the part
        /// size, in series or in parallel. Parallel parts each read their own stream of the file, since
        /// one file stream cannot serve concurrent reads.
        /// </summary>
        private async Task<SeekableUploadResponse> UploadFileStream(UploadFileRequest uploadInfo,
            CommonUploadRequest commonRequest,
            IProgress<UploadProgress> progress,
            IOpenTracingScope tracingScope,
            Stream firstStream,
            long length,
            Stopwatch watch,
            CancellationToken ct)
        {
            CompleteUploadResponse uploaded;
            // The test is strictly below, so a file exactly _minimumSingleSize bytes long takes
            // the parts path.
            if (length < _minimumSingleSize)
            {
                using var single = WrapProgressStream(progress, firstStream, 0, length);
                uploaded = await _uploader.UploadSingleSeekableStreamAsync(commonRequest, single, ct).ConfigureAwait(false);
            }
            else
            {
                // Only the parts already pulled are in this list, so the finally block disposes
                // those even when the upload throws midway.
                var partStreams = new List<Stream>();
                try
                {
                    // SplitIntoParts is an iterator, so it opens nothing until the enumerator
                    // advances.
                    using var parts = new DirectAsyncEnumerator<Stream>(SplitIntoParts(uploadInfo, firstStream, length, progress, partStreams));
                    uploaded = uploadInfo.Parallel
                        ? await _uploader.UploadSeekablePartsInParallelAsync(commonRequest, uploadInfo.UploadKey, parts, ct).ConfigureAwait(false)
                        : await _uploader.UploadSeekablePartsInSeriesAsync(commonRequest, uploadInfo.UploadKey, parts, ct).ConfigureAwait(false);
                }
                finally
                {
                    // Parallel parts were built over their own file handles with disposeOriginal
                    // true; series parts were built over firstStream with false.
                    partStreams.ForEach(part => part.Dispose());
                }
            }

            _logger.LogDebug("Uploaded {StorageObjectSize} bytes in {ElapsedMilliseconds} ms", length, watch.ElapsedMilliseconds);

            return new SeekableUploadResponse
            {
                ObjectUploaded = uploaded,
                ContentDispositionUploaded = commonRequest.ContentDisposition
            };
        }

        /// <summary>
        /// The file's parts in order, each kept in <paramref name="partStreams"/> for disposal once the upload ends.
        /// </summary>
        private IEnumerable<Stream> SplitIntoParts(UploadFileRequest uploadInfo, Stream firstStream, long length,
            IProgress<UploadProgress> progress, List<Stream> partStreams)
        {
            var partIndex = 0;
            // With a part size of 100 and a length of 250, offsets 0, 100 and 200 give parts of
            // 100, 100 and 50 bytes, with indexes 0 to 2.
            for (long offset = 0; offset < length; offset += _partSize, partIndex++)
            {
                // Parallel mode opens one handle per part with the request's sharing mode, so that
                // concurrent parts never move one shared position. Series mode reads each part
                // from firstStream in turn.
                var source = uploadInfo.Parallel
                    ? _file.OpenOverlapped(uploadInfo.Path, FileMode.Open, FileAccess.Read, uploadInfo.SharingAccess)
                    : firstStream;
                // Math.Min clips the last part to the bytes that remain; partIndex is the stream
                // order reported with progress, against the whole length.
                var part = WrapProgressStream(progress,
                    _subStreamFactory.WrapToSubset(source, offset, Math.Min(_partSize, length - offset), uploadInfo.Parallel),
                    partIndex,
                    length);
                // The part is added before the yield, so it is disposed even if the consumer stops
                // or fails before reading it.
                partStreams.Add(part);
                yield return part;
            }
        }
    }
}
