/*
 * These tests run uploads and downloads through the higher-level services resolved from a
 * provider. xUnit makes a new class instance for each test, so each test gets its own provider and
 * its own temp directory, both removed in Dispose. The number of parts sent is measured as the
 * change in the server's PartUploads counter before and after the call. This is reliable because
 * tests in the collection do not run in parallel. Stored content is checked by downloading it and
 * comparing SHA-1 hashes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Storage.Client.Entities;
using Autodesk.Storage.Client.Internals;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Autodesk.Storage.Client.Tests
{
    [Collection(StorageServerCollection.Name)]
    public class TransferTests : IDisposable
    {
        private const int MiB = 1024 * 1024;
        private readonly StorageServerFixture _server;
        private readonly ServiceProvider _provider;
        private readonly IStorageClient _client;
        /// <summary>
        /// Each test gets its own temp directory, deleted with its contents in Dispose.
        /// </summary>
        private readonly string _directory = Directory.CreateTempSubdirectory("storage-tests").FullName;

        public TransferTests(StorageServerFixture server)
        {
            _server = server;
            _provider = server.CreateProvider();
            _client = _provider.GetRequiredService<IStorageClient>();
        }

        public void Dispose()
        {
            _provider.Dispose();
            Directory.Delete(_directory, true);
        }

        [Fact]
        public async Task S3Client_SendsAPartToItsUrl_IsRefusedOnceTheUploadIsComplete_AndDownloadsWholeOrRanged()
        {
            var s3 = _provider.GetRequiredService<IS3Client>();
            var bucketKey = await StorageServerFixture.NewBucketAsync(_client);
            // The factory gives a URL provider for one object; its UploadKey is used to complete
            // below.
            var parts = _provider.GetRequiredService<IUploadPartsUrlProviderFactory>()
                .GetUploadPartsUrlProvider(new CommonUploadComponents { BucketKey = bucketKey, ObjectKey = "part" }, null);
            var data = TestData.Random(1000);

            // Part 1's ETag comes back in the response headers and is what completion needs.
            var sent = await s3.Upload(new S3UploadRequest { ContentStream = new MemoryStream(data), PartNumber = 1 }, parts, CancellationToken.None);
            await _client.CompleteUpload(new CompleteUploadRequest { BucketKey = bucketKey, ObjectKey = "part", UploadKey = parts.UploadKey, Size = data.Length, ETags = new[] { sent.Headers["ETag"] } });
            // Once the upload is complete its key is no longer valid, and a new PUT fails with the
            // S3 error code NoSuchUpload.
            var completed = await Assert.ThrowsAsync<S3Exception>(() => s3.Upload(new S3UploadRequest { ContentStream = new MemoryStream(data), PartNumber = 1 }, parts, CancellationToken.None));
            Assert.Equal("NoSuchUpload", completed.S3Error.Code);

            var request = new DownloadRequest { BucketKey = bucketKey, ObjectKey = "part" };
            var whole = await s3.Download(request, CancellationToken.None);
            Assert.Equal(data, await ReadAll(whole.Body));
            Assert.Equal(TestData.Sha1(data), whole.Sha1);

            // The range 10 to 19 is inclusive, so 10 bytes come back with a 206 status.
            var ranged = await s3.Download(request, new RangeHeaderValue(10, 19), CancellationToken.None);
            Assert.Equal(HttpStatusCode.PartialContent, ranged.StatusCode);
            Assert.Equal(data.Skip(10).Take(10), await ReadAll(ranged.Body));
        }

        [Fact]
        public async Task SeekableUploader_SmallFile_GoesUpInOnePart()
        {
            var uploader = _provider.GetRequiredService<ISeekableStorageUploader>();
            var bucketKey = await StorageServerFixture.NewBucketAsync(_client);
            var data = TestData.Random(3000);
            var path = WriteFile("notes.txt", data);
            var before = PartUploads();

            var uploaded = await uploader.UploadDiskFileAsync(new UploadFileRequest { Path = path, ObjectCreationData = new CommonUploadComponents { BucketKey = bucketKey, ObjectKey = "notes" } });

            // 3000 bytes fit in a single part.
            Assert.Equal(1, PartUploads() - before);
            Assert.Equal(data.Length, uploaded.ObjectUploaded.Size);
            // The content type follows the .txt extension, and the file name goes into the content
            // disposition.
            Assert.Equal("text/plain", uploaded.ObjectUploaded.ContentType);
            Assert.Equal("notes.txt", uploaded.ContentDispositionUploaded.FileName);
            Assert.Equal(TestData.Sha1(data), await Sha1Of(bucketKey, "notes"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task SeekableUploader_LargeFile_GoesUpInParts_ReportingProgressToTheWholeLength(bool parallel)
        {
            var uploader = _provider.GetRequiredService<ISeekableStorageUploader>();
            var bucketKey = await StorageServerFixture.NewBucketAsync(_client);
            // With 5 MiB parts, 12 MiB + 17 bytes splits into 5 MiB, 5 MiB and 2 MiB + 17, which
            // is three parts.
            var data = TestData.Random(12 * MiB + 17);
            var path = WriteFile("large.bin", data);
            var progress = new RecordingProgress<UploadProgress>();
            var before = PartUploads();

            var uploaded = await uploader.UploadDiskFileAsync(new UploadFileRequest { Path = path, Parallel = parallel, ObjectCreationData = new CommonUploadComponents { BucketKey = bucketKey, ObjectKey = "large" } }, progress);

            Assert.Equal(3, PartUploads() - before);
            Assert.Equal(data.Length, uploaded.ObjectUploaded.Size);
            Assert.Equal(TestData.Sha1(data), await Sha1Of(bucketKey, "large"));
            // Reports are grouped by part; the highest Position in each group is the number of
            // bytes that part sent.
            var sentPerPart = progress.Reports.GroupBy(p => p.Context.StreamOrder).OrderBy(g => g.Key).Select(g => g.Max(p => p.Position)).ToList();
            Assert.Equal(new long[] { 5 * MiB, 5 * MiB, 2 * MiB + 17 }, sentPerPart);
            // Every report carries the whole file's length, not the length of its part.
            Assert.All(progress.Reports, p => Assert.Equal(data.Length, p.Context.TotalLength));
        }

        [Fact]
        public async Task SeekableUploader_StoppedPartWay_ResumesByItsUploadKeyWithoutSendingStoredPartsAgain()
        {
            var uploader = _provider.GetRequiredService<ISeekableStorageUploader>();
            var bucketKey = await StorageServerFixture.NewBucketAsync(_client);
            // 11 MiB splits into parts of 5, 5 and 1 MiB.
            var data = TestData.Random(11 * MiB);
            var path = WriteFile("resumed.bin", data);
            using var stop = new CancellationTokenSource();
            // StreamOrder counts from 0, so this cancels on the first report for the second part.
            var stopAtSecondPart = new RecordingProgress<UploadProgress>(p =>
            {
                if (p.Context.StreamOrder == 1)
                {
                    stop.Cancel();
                }
            });
            UploadFileRequest Request(string uploadKey) => new UploadFileRequest { Path = path, UploadKey = uploadKey, ObjectCreationData = new CommonUploadComponents { BucketKey = bucketKey, ObjectKey = "resumed" } };

            // The cancellation surfaces as ResumableUploadException carrying the UploadKey needed
            // to resume.
            var stopped = await Assert.ThrowsAsync<ResumableUploadException>(() => uploader.UploadDiskFileAsync(Request(null), stopAtSecondPart, stop.Token));
            Assert.False(string.IsNullOrEmpty(stopped.UploadKey));
            var before = PartUploads();

            var resumed = await uploader.UploadDiskFileAsync(Request(stopped.UploadKey));

            // Only two of the three parts are sent on resume, so the part already stored is not
            // sent again.
            Assert.Equal(2, PartUploads() - before);
            Assert.Equal(data.Length, resumed.ObjectUploaded.Size);
            Assert.Equal(TestData.Sha1(data), await Sha1Of(bucketKey, "resumed"));
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public async Task NonSeekableUploader_StreamOfUnknownOrKnownLength_GoesUpInParts(bool parallel, bool lengthKnown)
        {
            var uploader = _provider.GetRequiredService<INonSeekableStorageUploader>();
            var bucketKey = await StorageServerFixture.NewBucketAsync(_client);
            // 11 MiB + 5 bytes splits into three parts whether or not the length is known.
            var data = TestData.Random(11 * MiB + 5);
            var before = PartUploads();

            var uploaded = await uploader.UploadAsync(new UploadNonSeekableRequest
            {
                ContentStream = new ForwardOnlyStream(data),
                TotalBytes = lengthKnown ? data.Length : null,
                Parallel = parallel,
                ObjectCreationData = new CommonUploadRequest { ObjectCreationData = new CommonUploadComponents { BucketKey = bucketKey, ObjectKey = "streamed" } }
            });

            Assert.Equal(3, PartUploads() - before);
            Assert.Equal(data.Length, uploaded.Size);
            Assert.Equal(TestData.Sha1(data), await Sha1Of(bucketKey, "streamed"));
        }

        [Fact]
        public async Task NonSeekableUploader_InParallel_APartThatFailsWhileTheStreamIsStillRead_IsTheErrorReported()
        {
            var uploader = _provider.GetRequiredService<INonSeekableStorageUploader>();

            // Reads stall after 5 MiB, which means the first part is read and sent while reading
            // the second waits. The bucket does not exist, so that first part fails. The test
            // expects this to end the upload with the part's StorageException as the inner
            // exception, not a hang or a cancellation.
            var failed = await Assert.ThrowsAsync<ResumableUploadException>(() => uploader.UploadAsync(new UploadNonSeekableRequest
            {
                ContentStream = new ForwardOnlyStream(TestData.Random(11 * MiB), stallAt: 5 * MiB),
                Parallel = true,
                ObjectCreationData = new CommonUploadRequest { ObjectCreationData = new CommonUploadComponents { BucketKey = StorageServerFixture.NewKey("missing"), ObjectKey = "streamed" } }
            }));

            Assert.IsAssignableFrom<StorageException>(failed.InnerException);
        }

        [Fact]
        public async Task NonSeekableUploader_EmptyStream_IsRefused()
        {
            var uploader = _provider.GetRequiredService<INonSeekableStorageUploader>();

            // A stream with no bytes must be refused with ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => uploader.UploadAsync(new UploadNonSeekableRequest
            {
                ContentStream = new ForwardOnlyStream(Array.Empty<byte>()),
                ObjectCreationData = new CommonUploadRequest { ObjectCreationData = new CommonUploadComponents { BucketKey = "b", ObjectKey = "empty" } }
            }));
        }

        [Fact]
        public async Task Downloader_WritesTheObject_ChecksItsSha1_AndReportsProgress()
        {
            var downloader = _provider.GetRequiredService<IStorageDownloader>();
            var bucketKey = await StorageServerFixture.NewBucketAsync(_client);
            var data = TestData.Random(300_000);
            await StorageServerFixture.PutObjectAsync(_client, bucketKey, "fetched", data);
            var progress = new RecordingProgress<DownloadProgress>();
            using var destination = new MemoryStream();

            var downloaded = await downloader.DownloadAsync(new DownloadRequest { BucketKey = bucketKey, ObjectKey = "fetched" }, destination, progress);

            Assert.Equal(data, destination.ToArray());
            Assert.Equal(TestData.Sha1(data), downloaded.DownloadedSha1);
            Assert.Equal(data.Length, downloaded.Object.Size);
            Assert.False(downloaded.NotModified);
            // The last report must show every byte transferred out of the whole length.
            Assert.Equal(new DownloadProgress(data.Length, data.Length), progress.Reports.Last());
        }

        [Fact]
        public async Task Downloader_ARange_OrNotModifiedForAMatchingETag()
        {
            var downloader = _provider.GetRequiredService<IStorageDownloader>();
            var bucketKey = await StorageServerFixture.NewBucketAsync(_client);
            var data = TestData.Random(5000);
            await StorageServerFixture.PutObjectAsync(_client, bucketKey, "ranged", data);
            using var destination = new MemoryStream();

            // The range 100 to 1099 is inclusive, 1000 bytes, and the SHA-1 reported is that of
            // the range, not of the object.
            var ranged = await downloader.DownloadAsync(new DownloadRequest { BucketKey = bucketKey, ObjectKey = "ranged", Range = new RangeHeaderValue(100, 1099) }, destination);
            Assert.Equal(data.Skip(100).Take(1000), destination.ToArray());
            Assert.Equal(TestData.Sha1(destination.ToArray()), ranged.DownloadedSha1);

            // An IfNoneMatch equal to the object's SHA-1 gives NotModified and no hash.
            var notModified = await downloader.DownloadAsync(new DownloadRequest { BucketKey = bucketKey, ObjectKey = "ranged", IfNoneMatch = TestData.Sha1(data) }, new MemoryStream());
            Assert.True(notModified.NotModified);
            Assert.Null(notModified.DownloadedSha1);
        }

        [Fact]
        public async Task Downloader_BytesThatDoNotMatchTheSha1_AreACorruptDownload()
        {
            var downloader = _provider.GetRequiredService<IStorageDownloader>();
            var bucketKey = await StorageServerFixture.NewBucketAsync(_client);
            await StorageServerFixture.PutObjectAsync(_client, bucketKey, "damaged", TestData.Random(2000));
            // The first stored byte is flipped under the store's lock; XOR with 0xFF always
            // changes it, so the bytes no longer match the recorded SHA-1 and the download must be
            // refused.
            lock (_server.Store.Lock)
            {
                _server.Store.Buckets[bucketKey].Objects["damaged"].Data[0] ^= 0xFF;
            }

            await Assert.ThrowsAsync<CorruptDownloadException>(() => downloader.DownloadAsync(new DownloadRequest { BucketKey = bucketKey, ObjectKey = "damaged" }, new MemoryStream()));
        }

        private string WriteFile(string name, byte[] data)
        {
            var path = Path.Combine(_directory, name);
            System.IO.File.WriteAllBytes(path, data);
            return path;
        }

        private int PartUploads()
        {
            // The server updates this counter on its own threads, so it is read under the same
            // lock.
            lock (_server.Store.Lock)
            {
                return _server.Store.PartUploads;
            }
        }

        /// <summary>
        /// The object is fetched through a download URL and hashed, which checks what was actually
        /// stored.
        /// </summary>
        private async Task<string> Sha1Of(string bucketKey, string objectKey)
        {
            var url = await _client.GetDownloadUrl(new GetDownloadUrlRequest { BucketKey = bucketKey, ObjectInformation = new ObjectInformation { ObjectKey = objectKey } });
            using var http = new System.Net.Http.HttpClient();
            return TestData.Sha1(await http.GetByteArrayAsync(url.Body.Url));
        }

        private static async Task<byte[]> ReadAll(Stream stream)
        {
            using var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer);
            return buffer.ToArray();
        }
    }
}
