/*
 * These tests check the transfer building blocks directly rather than through the uploaders. The
 * URL-provider test wraps the real client in a DispatchProxy that records every upload-URL
 * request, so the batches it fetched can be inspected. The SubStream, part-enumerator,
 * hash-handler and retry-strategy tests need no server; they run on memory streams or on
 * RestClientContext objects built by hand by UploadContext and StatusContext.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http;
using Autodesk.Http.Fluent;
using Autodesk.Storage.Client.Entities;
using Autodesk.Storage.Client.Internals;
using Autodesk.Storage.Client.Progress;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Autodesk.Storage.Client.Tests
{
    [Collection(StorageServerCollection.Name)]
    public class TransferRuleTests
    {
        private readonly StorageServerFixture _server;

        public TransferRuleTests(StorageServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task UploadPartsUrlProvider_FetchesConsecutiveBatches_TrimsTheLast_AndRefetchesNearExpiry()
        {
            using var provider = _server.CreateProvider();
            var client = RecordingStorageClient.Wrap(provider.GetRequiredService<IStorageClient>(), out var requests);
            var bucketKey = await StorageServerFixture.NewBucketAsync(client);
            // Clearing the list leaves only the requests the provider makes itself.
            requests.Clear();
            // 12 parts in batches of 5 means batches starting at parts 1, 6 and 11, the last one
            // trimmed to 2 parts.
            var parts = new UploadPartsUrlProvider(client, new CommonUploadComponents { BucketKey = bucketKey, ObjectKey = "batched", PartCount = 12 }, null) { BatchSize = 5 };

            var twelfth = await parts.GetPart(12, CancellationToken.None);
            var third = await parts.GetPart(3, CancellationToken.None);

            // Asking for part 12 fetched every batch in order up to it, so part 3 then came from
            // the cache and made no new request.
            Assert.Equal(new[] { (1, 5), (6, 5), (11, 2) }, requests.Select(r => (r.FirstPart.Value, r.Parts.Value)));
            // The first request has no UploadKey; the later ones reuse the key returned by the
            // first reply.
            Assert.Equal(new string[] { null, parts.UploadKey, parts.UploadKey }, requests.Select(r => r.UploadKey));
            Assert.NotEqual(twelfth, third);
            // Part 13 is beyond PartCount and is refused without a request.
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => parts.GetPart(13, CancellationToken.None));

            // A refresh time of one day makes every cached URL count as near expiry, so the next
            // GetPart refetches batch 1 to 5 and returns a new URL.
            parts.RefreshTime = TimeSpan.FromDays(1);
            var refreshed = await parts.GetPart(3, CancellationToken.None);
            Assert.Equal((1, 5), (requests.Last().FirstPart.Value, requests.Last().Parts.Value));
            Assert.NotEqual(third, refreshed);
        }

        [Fact]
        public void SubStream_ReadsAndSeeksOnlyWithinItsWindow()
        {
            var data = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
            // The window covers bytes 10 to 29 of the source: offset 10, length 20.
            using var window = new SubStream(new MemoryStream(data), 10, 20);

            var read = new byte[50];
            // Asking for 50 bytes returns only the window's 20, and after that reads hit the end.
            Assert.Equal(20, window.Read(read, 0, 50));
            Assert.Equal(data.Skip(10).Take(20), read.Take(20));
            Assert.Equal(-1, window.ReadByte());

            // Seeking 5 back from the end gives position 15, which reads source byte 10 + 15 = 25.
            Assert.Equal(15, window.Seek(-5, SeekOrigin.End));
            Assert.Equal(25, window.ReadByte());
            window.Position = 0;
            Assert.Equal(10, window.ReadByte());

            // Positions past the window's length of 20 are refused, as are negative seeks.
            Assert.Throws<NotSupportedException>(() => window.Position = 21);
            Assert.Throws<ArgumentException>(() => window.Seek(-1, SeekOrigin.Begin));

            window.Position = 20;
            var calledBack = false;
            // A read started at the end completes at once: the callback has already run and the
            // wait handle is already set, with 0 bytes read.
            var atEnd = window.BeginRead(read, 0, 10, _ => calledBack = true, null);
            Assert.True(calledBack);
            Assert.True(atEnd.AsyncWaitHandle.WaitOne(0));
            Assert.Equal(0, window.EndRead(atEnd));
        }

        [Fact]
        public async Task NonSeekablePartsEnumerator_CutsFullPartsFromShortReads_AndEndsWithoutAnEmptyPart()
        {
            var enumerator = new NonSeekablePartsEnumeratorFactory(new UploadProgressWrapper());

            // 201 bytes read at most 7 at a time are cut into parts of 100: 100, 100 and 1, with
            // no empty part after the last one.
            Assert.Equal(new long[] { 100, 100, 1 }, await PartLengths(enumerator.Create(new ForwardOnlyStream(TestData.Random(201), 7), null, 100, null)));
        }

        [Fact]
        public async Task UploadHashHandler_RefusesAnETagThatIsNotThePartsMd5()
        {
            var handler = new UploadHashHandler();

            // A local MD5 of ABCDEF matches the quoted ETag abcdef, so case and quotes are
            // ignored; a different ETag or no ETag at all throws.
            await handler.PostInvokeAsync(UploadContext("ABCDEF", "\"abcdef\""), CancellationToken.None);
            await Assert.ThrowsAsync<MismatchedChecksumsException>(() => handler.PostInvokeAsync(UploadContext("abcdef", "\"012345\""), CancellationToken.None));
            await Assert.ThrowsAsync<MismatchedChecksumsException>(() => handler.PostInvokeAsync(UploadContext("abcdef", null), CancellationToken.None));
        }

        [Fact]
        public void S3RetryDetectionStrategy_RetriesForbiddenAndChecksumMismatches()
        {
            var strategy = new S3RetryDetectionStrategy();
            var mismatch = new MismatchedChecksumsException("mismatch", string.Empty, new HttpResponseMessage(HttpStatusCode.OK));

            // A 403 from the part URL is retried, and so is a 200 response that came with a
            // checksum mismatch.
            Assert.True(strategy.ShouldRetry(StatusContext(HttpStatusCode.Forbidden), null, CancellationToken.None));
            Assert.True(strategy.ShouldRetry(StatusContext(HttpStatusCode.OK), mismatch, CancellationToken.None));
        }

        private static RestClientContext UploadContext(string localMd5, string eTag)
        {
            var context = new RestClientContext(new RestRequest("S3Upload"));
            // The handler reads the expected MD5 and part number from this request property.
            context.RequestContext.Request.Properties["PipelineUploadInfo"] = new PipelineUploadInfo { Md5Hash = localMd5, PartNumber = 1 };
            context.ResponseContext.Response = new EmptyResponse { StatusCode = HttpStatusCode.OK };
            context.ResponseContext.HttpResponse = new HttpResponseMessage(HttpStatusCode.OK);
            if (eTag != null)
            {
                // EntityTagHeaderValue.Parse needs the quotes included in the ETag string.
                context.ResponseContext.HttpResponse.Headers.ETag = System.Net.Http.Headers.EntityTagHeaderValue.Parse(eTag);
            }

            return context;
        }

        private static RestClientContext StatusContext(HttpStatusCode status)
        {
            var context = new RestClientContext(new RestRequest("S3Upload"));
            context.ResponseContext.HttpResponse = new HttpResponseMessage(status);
            return context;
        }

        private static async Task<List<long>> PartLengths(IStorageAsyncEnumerator<Stream> parts)
        {
            // The enumerator is disposed even if a read fails.
            using (parts)
            {
                var lengths = new List<long>();
                while (await parts.MoveNextAsync(CancellationToken.None))
                {
                    // Each part is a stream, and its Length is the size of that part.
                    lengths.Add(parts.Current.Length);
                }

                return lengths;
            }
        }
    }

    /// <summary>
    /// Passes every call on to a real client, recording the upload URL requests.
    /// </summary>
    public class RecordingStorageClient : DispatchProxy
    {
        private IStorageClient _inner;
        private List<GetUploadUrlsRequest> _requests;

        public static IStorageClient Wrap(IStorageClient inner, out List<GetUploadUrlsRequest> requests)
        {
            var proxy = Create<IStorageClient, RecordingStorageClient>();
            var recorder = (RecordingStorageClient)(object)proxy;
            recorder._inner = inner;
            recorder._requests = requests = new List<GetUploadUrlsRequest>();
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            if (args.FirstOrDefault() is GetUploadUrlsRequest request)
            {
                _requests.Add(request);
            }

            return targetMethod.Invoke(_inner, args);
        }
    }
}
