/*
 * Uploads a file from disk as a storage object. The public entry opens a tracing span that covers
 * the whole upload and hands off to the implementation. The implementation opens the file, reads
 * its length, name and extension, fills in a MIME type if none was given, and tags the span and
 * the log scope. It then passes the open stream to UploadFileStream along with a running
 * stopwatch. The constructor stores the collaborators and the two part sizes. WrapProgressStream
 * adds progress reporting to a part stream and cleans up the stream if the wrapping fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions;
using Autodesk.Extensions.OpenTracing;
using Autodesk.Storage.Client.Entities;
using Autodesk.Storage.Client.Internals;
using Autodesk.Storage.Client.Progress;
using Microsoft.Extensions.Logging;

namespace Autodesk.Storage.Client
{
    /// <inheritdoc />
    public partial class SeekableStorageUploader : ISeekableStorageUploader
    {
        /// <summary>
        /// Uploads files to resumable storage
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="uploader"></param>
        /// <param name="file"></param>
        /// <param name="mimeTypes"></param>
        /// <param name="progressFactory"></param>
        /// <param name="subStreamFactory"></param>
        /// <param name="contentDispositionCreator"></param>
        /// <param name="tracer"></param>
        /// <param name="partSize"></param>
        /// <param name="minimumSingleSize"></param>
        public SeekableStorageUploader(ILogger<SeekableStorageUploader> logger,
            IStorageUploader uploader,
            IFile file,
            IMimeTypes mimeTypes,
            IUploadProgressWrapper progressFactory,
            ISubStreamWrapper subStreamFactory,
            IFileContentDispositionCreator contentDispositionCreator,
            IOpenInternalTracer tracer,
            int partSize,
            int minimumSingleSize)
        {
            Check.IsNotNull(logger, nameof(logger));
            Check.IsNotNull(uploader, nameof(uploader));
            Check.IsNotNull(file, nameof(file));
            Check.IsNotNull(mimeTypes, nameof(mimeTypes));
            Check.IsNotNull(progressFactory, nameof(progressFactory));
            Check.IsNotNull(subStreamFactory, nameof(subStreamFactory));
            Check.IsNotNull(contentDispositionCreator, nameof(contentDispositionCreator));
            Check.IsNotNull(tracer, nameof(tracer));
            // Both sizes must be positive; they are kept as given for the upload steps that split
            // and send the file.
            Check.IsPositive(partSize, nameof(partSize));
            Check.IsPositive(minimumSingleSize, nameof(minimumSingleSize));

            _logger = logger;
            _uploader = uploader;
            _file = file;
            _mimeTypes = mimeTypes;
            _progressFactory = progressFactory;
            _subStreamFactory = subStreamFactory;
            _contentDispositionCreator = contentDispositionCreator;
            _tracer = tracer;
            _partSize = partSize;
            _minimumSingleSize = minimumSingleSize;
        }

        private readonly ILogger<SeekableStorageUploader> _logger;
        private readonly IStorageUploader _uploader;
        private readonly IFile _file;
        private readonly IMimeTypes _mimeTypes;
        private readonly IUploadProgressWrapper _progressFactory;
        private readonly ISubStreamWrapper _subStreamFactory;
        private readonly IFileContentDispositionCreator _contentDispositionCreator;
        private readonly IOpenInternalTracer _tracer;

        private readonly int _partSize;
        private readonly int _minimumSingleSize;

        /// <inheritdoc />
        public async Task<SeekableUploadResponse> UploadDiskFileAsync(UploadFileRequest uploadInfo,
            IProgress<UploadProgress> progress = null,
            CancellationToken ct = default)
        {
            Check.IsNotNull(uploadInfo, nameof(uploadInfo));

            // The span covers the whole upload, and disposing it at method exit ends it whether
            // the upload succeeded or threw.
            using var tracingScope = _tracer.CreateActiveInternalSpan(TracingConstants.SpanNameUpload);

            try
            {
                // Awaited inside the try so that exceptions from the async upload reach the filter
                // below and get tagged on the span.
                return await UploadDiskFileImpl(uploadInfo, progress, tracingScope, ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (tracingScope.IgnoreAndTag(ex))
            {
                //a means to catch and immediately stop opentracking without actually handling anything
                throw;
            }
        }

        private async Task<SeekableUploadResponse> UploadDiskFileImpl(UploadFileRequest uploadInfo,
            IProgress<UploadProgress> progress,
            IOpenTracingScope tracingScope,
            CancellationToken ct)
        {
            //start a timer to see how long the full upload takes.
            var watch = System.Diagnostics.Stopwatch.StartNew();

            tracingScope.TagWith(TracingConstants.TagKeyBucket, uploadInfo.ObjectCreationData.BucketKey);
            tracingScope.TagWith(TracingConstants.TagKeyObject, uploadInfo.ObjectCreationData.ObjectKey);

            // The stream stays open until this method returns, which is after UploadFileStream
            // completes. The request's SharingAccess is passed as the share mode for the open.
            using var firstStream = _file.OpenOverlapped(uploadInfo.Path, FileMode.Open, FileAccess.Read,
                uploadInfo.SharingAccess);

            // Length is read once here, so the size that is tagged, logged and passed on to the
            // upload all come from this one value.
            var length = firstStream.Length;
            var fileName = Path.GetFileName(uploadInfo.Path);
            // The extension keeps its leading dot, e.g. "report.pdf" gives ".pdf", and a name
            // without an extension gives an empty string.
            var fileType = Path.GetExtension(fileName);

            tracingScope.TagWith(TracingConstants.TagKeyFileExtension, fileType);
            tracingScope.TagWith(TracingConstants.TagKeyFileSize, length);

            // Fills ContentType only when the caller left it null, looking the MIME type up from
            // the file name. This writes back into the caller's ObjectCreationData.
            uploadInfo.ObjectCreationData.ContentType ??= new(_mimeTypes.GetMimeType(fileName));

            var commonRequest = new CommonUploadRequest
            {
                ContentDisposition = _contentDispositionCreator.GetFileContentDisposition(uploadInfo.Path),
                ObjectCreationData = uploadInfo.ObjectCreationData
            };

            // Every log entry during the upload carries the path, size, disposition, content type
            // and object and bucket keys.
            using var scope = _logger.BeginScope(new Dictionary<string, object>
            {
                ["StorageFilePath"] = uploadInfo.Path,
                ["StorageObjectSize"] = length,
                ["StorageContentDisposition"] = commonRequest.ContentDisposition,
                ["StorageContentType"] = commonRequest.ObjectCreationData.ContentType,
                ["OssObjectKey"] = commonRequest.ObjectCreationData.ObjectKey,
                ["OssBucketKey"] = commonRequest.ObjectCreationData.BucketKey
            });

            return await UploadFileStream(uploadInfo, commonRequest, progress, tracingScope,
                firstStream, length, watch, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// If the wrapper factory throws, the exception filter hands the stream to
        /// IgnoreCatch.AndDispose while the exception propagates. On success, callers use the
        /// returned wrapper in place of the stream.
        /// </summary>
        private Stream WrapProgressStream(IProgress<UploadProgress> progress, Stream stream, int part, long totalLength)
        {
            try
            {
                return _progressFactory.WrapStreamWithReporting(stream, progress, part, totalLength);
            }
            catch (Exception) when (IgnoreCatch.AndDispose(stream))
            {
                throw;
            }
        }
    }
}
