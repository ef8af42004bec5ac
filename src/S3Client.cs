/*
 * Downloads objects from S3 and uploads single parts to it through a fluent REST client that this
 * class owns and disposes. Download turns the caller's bucket key, object key and conditional
 * values into a URL request and sends a GET with an optional Range header. Upload hashes the part
 * with MD5 first, then sends the stream as a PUT whose pipeline info carries that hash, the part
 * number and the caller's parts provider. On a failed response, both paths build an S3Exception
 * through HandleReasonErrorResponses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Autodesk.Extensions;
using Autodesk.Extensions.Logging;
using Autodesk.Extensions.Streams;
using Autodesk.Http.Fluent;
using Autodesk.Http.Fluent.Implementation;
using Autodesk.Http.Pipeline;
using Autodesk.Storage.Client.Entities;
using Autodesk.Storage.Client.Internals;
using Autodesk.Storage.Client.Logging;
using Autodesk.Storage.Client.Progress;
using Microsoft.Extensions.Logging;

namespace Autodesk.Storage.Client
{
    /// <summary>
    /// Generic S3 Client
    /// </summary>
    public sealed class S3Client : IS3Client
    {
        private readonly ILogger<S3Client> _logger;
        /// <summary>
        /// Owned by this instance: Dispose disposes it, so disposing the S3Client also ends any
        /// other use of the same REST client.
        /// </summary>
        private readonly IFluentRestClient _client;
        private readonly IUploadPartHasher _partHasher;

        /// <summary>
        /// C'tor
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="client"></param>
        /// <param name="partHasher"></param>
        public S3Client(ILogger<S3Client> logger, IFluentRestClient client, IUploadPartHasher partHasher)
        {
            Check.IsNotNull(logger, nameof(logger));
            Check.IsNotNull(client, nameof(client));
            Check.IsNotNull(partHasher, nameof(partHasher));

            _logger = logger;
            _client = client;
            _partHasher = partHasher;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            _client.Dispose();
        }

        /// <inheritdoc />
        public Task<S3DownloadStreamResponse> Download(DownloadRequest request, CancellationToken ct)
        {
            // Delegates with a null range, which reaches WithHeader as a null header value through
            // range?.ToString().
            return Download(request, null, ct);
        }

        /// <inheritdoc />
        public async Task<S3DownloadStreamResponse> Download(DownloadRequest request, RangeHeaderValue range,
            CancellationToken ct)
        {
            Check.IsNotNull(request, nameof(request));
            Check.IsNotNull(request.BucketKey, nameof(request.BucketKey));
            Check.IsNotNull(request.ObjectKey, nameof(request.ObjectKey));

            // Maps the caller's request into the URL-request shape, nesting the object key and the
            // conditional IfModifiedSince and IfNoneMatch values under ObjectInformation.
            var downloadRequest = new GetDownloadUrlRequest
            {
                BucketKey = request.BucketKey,
                UseCdn = request.UseCdn,
                UseFallback = request.UseFallback,
                ObjectInformation = new ObjectInformation
                {
                    ObjectKey = request.ObjectKey,
                    IfModifiedSince = request.IfModifiedSince,
                    IfNoneMatch = request.IfNoneMatch
                }
            };

            // Every log entry written while the request runs carries the bucket and object keys;
            // the scope ends when the method returns.
            using var scope = _logger.BeginScope(new Dictionary<string, object>
            {
                ["OssBucketKey"] = downloadRequest.BucketKey,
                ["OssObjectKey"] = downloadRequest.ObjectInformation.ObjectKey
            });

            // For a failed response, the delegate builds an S3Exception whose message names the
            // object key, with any parsed S3 error attached.
            var response = await _client.BuildRequest(new CallerLocation(), _logger, LogId.S3Download, "Downloading From S3")
                .GET
                .SendingNoBody
                .WithHeader("Range", range?.ToString())
                .WithDownloadUrlRequest(downloadRequest)
                .WithExceptionOnFailure(async http =>
                    await HandleReasonErrorResponses(
                            $"Cannot download {downloadRequest.ObjectInformation.ObjectKey} from S3",
                            http)
                        .ConfigureAwait(false))
                .SendAsync<S3DownloadStreamResponse>(new S3DownloadStreamResponseMarshaller(), ct);

            // Callers can read Body without a null check, because a response with no body is given
            // Stream.Null instead.
            if (response.Body == null)
                response.Body = Stream.Null;

            return response;
        }

        /// <inheritdoc />
        public async Task<EmptyResponse> Upload(S3UploadRequest request, IUploadPartsUrlProvider partsProvider,
            CancellationToken ct)
        {
            Check.IsNotNull(request, nameof(request));
            Check.IsNotNull(request.ContentStream, nameof(request.ContentStream));
            Check.IsPositive(request.PartNumber, nameof(request.PartNumber));

            // The hash is taken before the request is built because it travels in
            // PipelineUploadInfo; hashing reads the stream, which is why the body factory rewinds
            // it.
            var md5 = await GetStreamMd5(request.ContentStream, ct).ConfigureAwait(false);

            using var scope = _logger.BeginScope(new Dictionary<string, object>
            {
                ["OssUploadPart"] = request.PartNumber
            });

            // Carries the MD5, the part number and the caller's parts provider into the request
            // pipeline with the PUT.
            var pipeline = new PipelineUploadInfo
            {
                Md5Hash = md5,
                PartNumber = request.PartNumber,
                PartsProvider = partsProvider
            };

            return await _client.BuildRequest(new CallerLocation(), _logger, LogId.S3Upload, "Uploading To S3")
                .PUT
                .SendingBody(() =>
                {
                    // Rewound each time the body factory runs, so the part is sent from its start
                    // after the MD5 read, and again if the body is built more than once.
                    request.ContentStream.Position = 0;

                    return new StreamContent(new ReadOnlyStream(request.ContentStream));
                })
                .WithUploadInfo(pipeline)
                .WithExceptionOnFailure(async http =>
                    await HandleReasonErrorResponses(
                            $"Cannot complete upload part number {request.PartNumber} to S3",
                            http)
                        .ConfigureAwait(false))
                .SendAsync(ct)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// A ProgressReadingStream is unwrapped to its BaseStream before hashing; any other stream
        /// goes to the part hasher as given.
        /// </summary>
        private Task<string> GetStreamMd5(Stream input, CancellationToken ct)
        {
            //reading the buffer is destructive! Must use inner ProgressReadingStream instead
            if (input is ProgressReadingStream partStream)
                input = partStream.BaseStream;

            return _partHasher.GetStreamMd5(input, ct);
        }

        /// <summary>
        /// Never throws: it returns an S3Exception with the deserialized S3Error attached. If
        /// reading or parsing the body fails for any reason, such as an empty or non-XML body, it
        /// returns one that wraps that failure and adds a note to the message.
        /// </summary>
        private async Task<FluentRestException> HandleReasonErrorResponses(string message, HttpResponseMessage http)
        {
            try
            {
                var stream = await http.Content.ReadAsStreamAsync().ConfigureAwait(false);
                var s = new System.Xml.Serialization.XmlSerializer(typeof(S3Error));
                // Prohibiting DTDs and clearing the resolver stop the parser from expanding
                // declared entities or fetching external resources named in the response body.
                using var reader = XmlReader.Create(stream,
                    new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                var error = (S3Error)s.Deserialize(reader);

                return new S3Exception(http, message)
                {
                    S3Error = error
                };
            }
            catch (Exception e)
            {
                return new S3Exception(http, message + ": Failed to parse S3 response body in exception handling", e);
            }
        }
    }
}
