/*
 * Uploads objects to storage in numbered parts through the S3 client, then completes the upload
 * through the storage client with the collected ETags and total size. A single seekable stream
 * goes up as part 1. Part enumerations go either in series, awaiting each part before reading the
 * next, or in parallel, starting each part as a task and awaiting them all at the end.
 * GeneratePartTasksAsync drives both multi-part paths: when an upload key is given, it asks the
 * session checker which parts already exist and reuses the stored ETag of any part whose local MD5
 * matches. Failures surface as ResumableUploadException carrying the upload key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions;
using Autodesk.Storage.Client.Entities;
using Autodesk.Storage.Client.Logging;
using Microsoft.Extensions.Logging;

namespace Autodesk.Storage.Client.Internals
{
    public class StorageUploader : IStorageUploader
    {
        private readonly ILogger<StorageUploader> _logger;
        private readonly IStorageClient _client;
        private readonly IUploadPartHasher _partHasher;
        private readonly IUploadSessionChecker _uploadSessionChecker;
        private readonly IUploadPartsUrlProviderFactory _urlProviderFactory;
        private readonly IS3Client _s3Client;

        public StorageUploader(
            [NotNull] ILogger<StorageUploader> logger,
            [NotNull] IStorageClient client,
            [NotNull] IS3Client s3Client,
            [NotNull] IUploadPartsUrlProviderFactory urlProviderFactory,
            [NotNull] IUploadPartHasher partHasher,
            [NotNull] IUploadSessionChecker uploadSessionChecker)
        {
            Check.IsNotNull(logger, nameof(logger));
            Check.IsNotNull(client, nameof(client));
            Check.IsNotNull(urlProviderFactory, nameof(urlProviderFactory));
            Check.IsNotNull(partHasher, nameof(partHasher));
            Check.IsNotNull(uploadSessionChecker, nameof(uploadSessionChecker));
            Check.IsNotNull(s3Client, nameof(s3Client));

            _logger = logger;
            _client = client;
            _partHasher = partHasher;
            _uploadSessionChecker = uploadSessionChecker;
            _urlProviderFactory = urlProviderFactory;
            _s3Client = s3Client;
        }

        public async Task<CompleteUploadResponse> UploadSingleSeekableStreamAsync([NotNull] CommonUploadRequest uploadInfo,
            [NotNull] Stream stream,
            CancellationToken ct)
        {
            Check.IsNotNull(uploadInfo, nameof(uploadInfo));
            Check.IsNotNull(stream, nameof(stream));

            // No upload key is passed, so nothing is resumed; the completion step uses whatever
            // key the provider exposes as UploadKey.
            var urlProvider = _urlProviderFactory.GetUploadPartsUrlProvider(uploadInfo.ObjectCreationData, null);
            var s3 = new S3UploadRequest
            {
                ContentStream = stream,
                PartNumber = 1
            };
            var response = await _s3Client.Upload(s3, urlProvider, ct).ConfigureAwait(false);
            // The ETag returned for the one part becomes the only entry in the completion list.
            var etag = response.Headers["ETag"];

            // stream.Length is reported as the object size, so the stream must support Length.
            return await CompleteUpload(uploadInfo, urlProvider.UploadKey, new[] { etag }, stream.Length, ct).ConfigureAwait(false);
        }

        public async Task<CompleteUploadResponse> UploadSeekablePartsInSeriesAsync([NotNull] CommonUploadRequest uploadInfo,
            [CanBeNull] string uploadKey,
            [NotNull] IStorageAsyncEnumerator<Stream> partEnumerator,
            CancellationToken ct)
        {
            Check.IsNotNull(uploadInfo, nameof(uploadInfo));
            Check.IsNotNull(partEnumerator, nameof(partEnumerator));

            var urlProvider = _urlProviderFactory.GetUploadPartsUrlProvider(uploadInfo.ObjectCreationData, uploadKey);
            var etags = new List<string>();
            // The functor awaits each part's upload before returning, so the next part is not read
            // until the previous one has finished, and etags fills in part order. No cancel source
            // is given, so a failure only propagates.
            var fileLength = await GeneratePartTasksAsync(uploadInfo, uploadKey, partEnumerator,
                async (normalUploadPartTask, partCount) =>
                {
                    var etag = await normalUploadPartTask.ConfigureAwait(false);
                    etags.Add(etag);
                }, urlProvider, Maybe.Empty<CancellationTokenSource>(), ct).ConfigureAwait(false);

            return await CompleteUpload(uploadInfo, urlProvider.UploadKey, etags, fileLength, ct).ConfigureAwait(false);
        }

        public async Task<CompleteUploadResponse> UploadSeekablePartsInParallelAsync([NotNull] CommonUploadRequest uploadInfo,
            [CanBeNull] string uploadKey,
            [NotNull] IStorageAsyncEnumerator<Stream> partEnumerator,
            CancellationToken ct)
        {
            Check.IsNotNull(uploadInfo, nameof(uploadInfo));
            Check.IsNotNull(partEnumerator, nameof(partEnumerator));

            // groupCancel lets a failing part stop the rest of the work; mergedCancel fires when
            // either the caller's token or groupCancel is cancelled.
            using (var groupCancel = new CancellationTokenSource())
            using (var mergedCancel = CancellationTokenSource.CreateLinkedTokenSource(ct, groupCancel.Token))
            {
                var urlProvider = _urlProviderFactory.GetUploadPartsUrlProvider(uploadInfo.ObjectCreationData, uploadKey);
                var tasks = new List<Task<string>>();
                long fileLength = 0;
                try
                {
                    fileLength = await GeneratePartTasksAsync(uploadInfo, uploadKey, partEnumerator,
                        (normalUploadPartTask, partCount) =>
                        {
                            // The part's upload has already started by the time it reaches the
                            // functor; returning at once lets the next part be read while this one
                            // is in flight.
                            tasks.Add(Task.Run(() => normalUploadPartTask, mergedCancel.Token));
                            return Task.CompletedTask;
                        }, urlProvider, groupCancel, mergedCancel.Token).ConfigureAwait(false);
                }
                catch (ResumableUploadException) when (groupCancel.IsCancellationRequested)
                {
                    // A failed part cancelled the group and so the reading of further parts. The
                    // parts started are awaited below, and the failed part's own error is thrown.
                }

                try
                {
                    // WhenAll returns results in the order tasks were added, which is part order,
                    // whatever order they finish in. It throws a failed part's error; a part that was
                    // cancelled adds none.
                    var etags = await Task.WhenAll(tasks).ConfigureAwait(false);

                    // Completion uses the caller's token alone, so it is not affected by
                    // groupCancel.
                    return await CompleteUpload(uploadInfo, urlProvider.UploadKey, etags, fileLength, ct).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Every failure here, whether from a part or from completion, is wrapped once
                    // more with the upload key.
                    throw new ResumableUploadException("Upload failed. See inner exception for details.", urlProvider.UploadKey, ex);
                }
            }
        }

        /// <summary>
        /// Walks the parts, passes each part's ETag task and its 1-based number to partsFunctor,
        /// and returns the sum of the part lengths. An empty enumeration throws ArgumentException
        /// before the try, so that error is not wrapped.
        /// </summary>
        public async Task<long> GeneratePartTasksAsync([NotNull] CommonUploadRequest uploadInfo,
            [CanBeNull] string uploadKey,
            [NotNull] IStorageAsyncEnumerator<Stream> partEnumerator,
            [NotNull] Func<Task<string>, long, Task> partsFunctor,
            [NotNull] IUploadPartsUrlProvider urlProvider,
            Maybe<CancellationTokenSource> cancelOnFailure,
            CancellationToken ct)
        {
            Check.IsNotNull(uploadInfo, nameof(uploadInfo));
            Check.IsNotNull(partEnumerator, nameof(partEnumerator));
            Check.IsNotNull(partsFunctor, nameof(partsFunctor));
            Check.IsNotNull(urlProvider, nameof(urlProvider));

            if (!await partEnumerator.MoveNextAsync(ct).ConfigureAwait(false))
                throw new ArgumentException("Supplied stream parts are empty; nothing to upload", nameof(partEnumerator));

            try
            {
                // Want to find uploaded part dictionary so we can re-use the etags
                IDictionary<int, string> uploadedParts = new Dictionary<int, string>();

                if (!string.IsNullOrWhiteSpace(uploadKey))
                {
                    // Maps each 1-based part number already stored under this upload key to its
                    // ETag.
                    uploadedParts = await _uploadSessionChecker.GetExistingSessionStatus(uploadInfo.ObjectCreationData, uploadKey, ct)
                                                               .ConfigureAwait(false);
                }

                var count = 0;
                long positionSoFar = 0;

                do
                {
                    var currentStream = partEnumerator.Current;
                    if (currentStream == null) throw new ArgumentException("Supplied stream parts contain null streams", nameof(partEnumerator));

                    // Each part stream must report Length. For parts of 5 MB, 5 MB and 2 MB, this
                    // reaches 12 MB, which becomes the completion size.
                    positionSoFar += currentStream.Length;

                    // Parts are numbered from 1 in enumeration order, matching the keys of
                    // uploadedParts.
                    var partNumber = ++count;
                    var uploaded = false;
                    var localEtag = string.Empty;

                    if (uploadedParts.TryGetValue(partNumber, out var eTag))
                    {
                        // just need to compare hashes now
                        localEtag = await _partHasher.GetStreamMd5(currentStream, ct).ConfigureAwait(false);
                        // The part counts as uploaded only if its local MD5 equals the stored
                        // ETag, compared ignoring case; otherwise it is uploaded again.
                        uploaded = string.Equals(localEtag, eTag, StringComparison.OrdinalIgnoreCase);
                    }

                    if (uploaded)
                    {
                        // The skipped part is left fully read, and its stored ETag goes to the
                        // functor as an already completed task.
                        currentStream.Position = currentStream.Length;
                        await partsFunctor(Task.FromResult(eTag), count);
                    }
                    else
                    {
                        await partsFunctor(RunPartUploadTaskAsync(currentStream, count, urlProvider, cancelOnFailure, ct), count)
                           .ConfigureAwait(false);
                    }
                }
                while (await partEnumerator.MoveNextAsync(ct).ConfigureAwait(false));

                return positionSoFar;
            }
            catch (Exception ex)
            {
                // Wraps failures from the session check, hashing, the functor and enumeration. In
                // parallel mode, the caller swallows this exception when groupCancel is set and
                // then awaits the parts already started.
                throw new ResumableUploadException("Upload failed. See inner exception for details.", urlProvider.UploadKey, ex);
            }
        }

        [ItemCanBeNull]
        private async Task<string> RunPartUploadTaskAsync([NotNull] Stream part,
            int partNumber,
            [NotNull] IUploadPartsUrlProvider urlProvider,
            Maybe<CancellationTokenSource> cancelOnFailure,
            CancellationToken ct)
        {
            // The log scope tags messages from this part's upload with its number, and with the
            // upload key when one is known.
            var scope = new PartRangeLogScope(partNumber);
            if (!string.IsNullOrWhiteSpace(urlProvider.UploadKey))
            {
                scope.UploadKey = urlProvider.UploadKey;
            }

            using (_logger.BeginScope(scope))
            {
                try
                {
                    var s3 = new S3UploadRequest
                    {
                        ContentStream = part,
                        PartNumber = partNumber
                    };
                    var response = await _s3Client.Upload(s3, urlProvider, ct).ConfigureAwait(false);
                    var etag = response.Headers["ETag"];
                    return etag;
                }
                catch (Exception ex)
                {
                    // Tags the exception with the upload key and part number before rethrowing it
                    // unchanged.
                    ExceptionMarkup.AddOssUploadUploadKeyIdAndPart(ex, urlProvider.UploadKey, partNumber);
                    if (cancelOnFailure.HasValue)
                    {
                        // Only the parallel path supplies a source; cancelling it stops the
                        // enumeration and the parts not yet started through the merged token.
                        cancelOnFailure.Value.Cancel();
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// Sends the completion request, with the bucket, object, content headers and properties
        /// taken from uploadInfo, and returns the response body.
        /// </summary>
        private async Task<CompleteUploadResponse> CompleteUpload([NotNull] CommonUploadRequest uploadInfo,
            [NotNull] string uploadKey,
            [NotNull] IReadOnlyCollection<string> etags,
            long size,
            CancellationToken ct)
        {
            var completeRequest = new CompleteUploadRequest
            {
                BucketKey = uploadInfo.ObjectCreationData.BucketKey,
                ObjectKey = uploadInfo.ObjectCreationData.ObjectKey,
                Size = size,
                UploadKey = uploadKey,
                ETags = etags,
                UploadContentDisposition = uploadInfo.ContentDisposition,
                UploadCacheControl = uploadInfo.ObjectCreationData.CacheControl,
                UploadContentType = uploadInfo.ObjectCreationData.ContentType
            };
            var completeResponse = await _client.CompleteUpload(completeRequest, uploadInfo.ObjectCreationData.Properties, ct).ConfigureAwait(false);
            return completeResponse.Body;
        }
    }
}
