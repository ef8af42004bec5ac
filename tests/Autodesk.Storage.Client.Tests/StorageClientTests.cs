/*
 * These tests drive the storage client end to end against the in-process server that the
 * collection fixture shares. Each test builds its own service provider and resolves IStorageClient
 * from it. It then makes buckets or keys with random suffixes, calls the bucket, object,
 * signed-URL, permission, upload, download and error paths, and checks the typed replies and
 * exceptions. The server's state is shared and never cleaned between tests, so isolation rests
 * entirely on unique keys. Objects are stored through the fixture's PutObjectAsync, which performs
 * the get-URLs, PUT, complete sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Storage.Client.Entities;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Autodesk.Storage.Client.Tests
{
    /// <summary>
    /// Every class tagged with this collection receives the single StorageServerFixture instance,
    /// and xUnit does not run tests of one collection in parallel with each other.
    /// </summary>
    [Collection(StorageServerCollection.Name)]
    public class StorageClientTests
    {
        private readonly StorageServerFixture _server;

        public StorageClientTests(StorageServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task Buckets_AreCreatedListedInPagesReadAndDeleted()
        {
            // Each test gets its own provider, disposed when the test ends, so options changed in
            // one test never reach another.
            using var provider = _server.CreateProvider();
            var client = provider.GetRequiredService<IStorageClient>();
            // The random suffix keeps these keys apart from buckets other tests leave on the
            // shared server, and the common prefix is what the listing below filters on.
            var prefix = StorageServerFixture.NewKey("pages");
            // The suffixes a, b, c sort in that order, which the final comparison of listed keys
            // relies on.
            var keys = new[] { prefix + "a", prefix + "b", prefix + "c" };
            foreach (var key in keys)
            {
                var created = await client.CreateBucketAsync(new CreateBucketRequest { BucketKey = key, PolicyKey = PolicyKey.Persistent, Region = BucketRegion.Europe });
                Assert.Equal(key, created.Body.BucketKey);
                Assert.Equal(PolicyKey.Persistent, created.Body.PolicyKey);
            }

            // This depends on the loop above having already created keys[0]; the duplicate must
            // surface as the typed exception carrying the bucket's name.
            var again = await Assert.ThrowsAsync<BucketAlreadyExistsException>(() => client.CreateBucketAsync(new CreateBucketRequest { BucketKey = keys[0] }));
            Assert.Equal(keys[0], again.BucketName);

            var seen = new List<string>();
            // Paging starts at the prefix so earlier buckets are skipped, and a limit of 2 forces
            // the three keys across at least two pages.
            var request = new ListBucketsRequest { Region = BucketRegion.Europe, Limit = 2, StartAt = prefix };
            var pages = 0;
            do
            {
                var page = await client.ListBucketsAsync(request);
                // The page size bound is checked on every page, not just the first.
                Assert.True(page.Body.Items.Count() <= 2);
                // A page can also hold keys sorting after ours, so only keys with the prefix are
                // collected.
                seen.AddRange(page.Body.Items.Select(b => b.BucketKey).Where(k => k.StartsWith(prefix)));
                // NextStartAt is the cursor for the next page; the loop ends when it is null, has
                // moved past the prefix, or after five pages so a cursor that never advances
                // cannot loop forever.
                request.StartAt = page.Body.NextStartAt;
            }
            while (request.StartAt != null && request.StartAt.StartsWith(prefix) && ++pages < 5);
            // Order is compared too: the three keys must come back in ascending order across the
            // pages.
            Assert.Equal(keys, seen);

            var details = await client.GetBucketDetailsAsync(keys[1]);
            Assert.Equal(keys[1], details.Body.BucketKey);
            Assert.NotNull(details.Body.CreatedDate);

            // Deleting the middle key and reading it again must give a 404, exposed as
            // StorageException.StatusCode rather than a null body.
            await client.DeleteBucketAsync(keys[1]);
            var gone = await Assert.ThrowsAsync<StorageException>(() => client.GetBucketDetailsAsync(keys[1]));
            Assert.Equal(HttpStatusCode.NotFound, gone.StatusCode);
        }

        [Fact]
        public async Task Objects_AreListedByPrefixAndInPagesDetailedCopiedAndDeleted()
        {
            using var provider = _server.CreateProvider();
            var client = provider.GetRequiredService<IStorageClient>();
            var bucketKey = await StorageServerFixture.NewBucketAsync(client);
            // Three keys sit under docs/ and one under img/, so the prefix filter should yield
            // exactly three, split by the limit of 2 into two pages.
            foreach (var key in new[] { "docs/1", "docs/2", "docs/3", "img/1" })
            {
                await StorageServerFixture.PutObjectAsync(client, bucketKey, key, new byte[] { 1, 2, 3 });
            }

            var seen = new List<string>();
            var request = new ListObjectRequest { BucketKey = bucketKey, BeginsWith = "docs/", Limit = 2 };
            var pages = 0;
            do
            {
                var page = await client.ListObjectsAsync(request);
                seen.AddRange(page.Body.Items.Select(o => o.ObjectKey));
                // Unlike bucket listing, the cursor here comes back in Body.StartAt and the last
                // page is marked by an empty string rather than null.
                request.StartAt = page.Body.StartAt;
            }
            while (request.StartAt != string.Empty && ++pages < 5);
            Assert.Equal(new[] { "docs/1", "docs/2", "docs/3" }, seen);

            // Created and modified dates are requested explicitly; the last-accessed date is not,
            // so it is expected to stay null.
            var details = await client.GetObjectDetailsAsync(new GetObjectDetailsRequest { BucketKey = bucketKey, ObjectKey = "img/1", IncludeCreatedDate = true, IncludeLastModifiedDate = true });
            Assert.Equal(3, details.Body.Size);
            // The created date is only checked to be recent, since its exact value is set by the
            // server.
            Assert.True(details.Body.CreatedDate > DateTimeOffset.UtcNow.AddMinutes(-5));
            Assert.NotNull(details.Body.LastModifiedDate);
            Assert.Null(details.Body.LastAccessedDate);

            // The destination key contains a space and must come back unchanged in the reply.
            var copy = await client.CopyObjectAsync(new CopyObjectRequest { BucketKey = bucketKey, SourceObjectKey = "img/1", DestinationObjectKey = "img/copy 1" });
            Assert.Equal("img/copy 1", copy.Body.ObjectKey);
            // A matching SHA-1 shows the copy holds the same bytes as the source.
            Assert.Equal(details.Body.Sha1, copy.Body.Sha1);

            await client.DeleteObjectAsync(new DeleteObjectRequest { BucketKey = bucketKey, ObjectKey = "img/1" });
            // No limit is given here; after the delete only the copy should remain under img/.
            var left = await client.ListObjectsAsync(new ListObjectRequest { BucketKey = bucketKey, BeginsWith = "img/" });
            Assert.Equal(new[] { "img/copy 1" }, left.Body.Items.Select(o => o.ObjectKey));
        }

        [Fact]
        public async Task SignedResource_UrlReturnsTheObjectsBytes_AndReplacesThem()
        {
            using var provider = _server.CreateProvider();
            var client = provider.GetRequiredService<IStorageClient>();
            var bucketKey = await StorageServerFixture.NewBucketAsync(client);
            await StorageServerFixture.PutObjectAsync(client, bucketKey, "shared", new byte[] { 7, 8, 9 });

            // The signed URL is valid for 10 minutes; the reply's Expiration is a Unix time in
            // milliseconds, as the comparison below treats it.
            var signed = await client.CreateSignedResourcesAsync(new CreateSignedResourcesRequest { BucketKey = bucketKey, ObjectKey = "shared", MinutesExpiration = 10 });

            // A plain HttpClient with no credentials is used, so the signed URL alone must grant
            // access.
            using var http = new HttpClient();
            // Reading through the URL must return exactly the stored bytes.
            Assert.Equal(new byte[] { 7, 8, 9 }, await http.GetByteArrayAsync(signed.Body.SignedUrl));
            Assert.True(signed.Body.Expiration > DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

            (await http.PutAsync(signed.Body.SignedUrl, new ByteArrayContent(new byte[] { 1, 2 }))).EnsureSuccessStatusCode();
            // The earlier PUT through the same URL replaced the object, so a read now returns the
            // two new bytes.
            Assert.Equal(new byte[] { 1, 2 }, await http.GetByteArrayAsync(signed.Body.SignedUrl));
        }

        [Fact]
        public async Task Access_GrantedThenRevoked_ShowsInBucketDetails()
        {
            using var provider = _server.CreateProvider();
            var client = provider.GetRequiredService<IStorageClient>();
            var bucketKey = await StorageServerFixture.NewBucketAsync(client);

            // Read access is granted to a named auth id; the reply already lists the permissions
            // after the change.
            var granted = await client.GrantAccessAsync(new GrantAccessRequest { BucketKey = bucketKey, Allow = new[] { new Permission { AuthId = "partner-app", Access = StorageAccessKey.Read } } });
            Assert.Contains(granted.Body.Permissions, p => p.AuthId == "partner-app" && p.Access == StorageAccessKey.Read);
            // Reading the bucket details again confirms the grant was stored, not merely echoed
            // back in the reply.
            var details = await client.GetBucketDetailsAsync(bucketKey);
            Assert.Contains(details.Body.Permissions, p => p.AuthId == "partner-app" && p.Access == StorageAccessKey.Read);

            // Revoking names only the auth id, not an access level, and the whole entry must then
            // disappear from the bucket details.
            await client.RevokeAccessAsync(new RevokeAccessRequest { BucketKey = bucketKey, Revoke = new[] { new RevokeAuthId { AuthId = "partner-app" } } });
            details = await client.GetBucketDetailsAsync(bucketKey);
            Assert.DoesNotContain(details.Body.Permissions, p => p.AuthId == "partner-app");
        }

        [Fact]
        public async Task Upload_PartsSentToTheirUrls_CompleteIntoOneObject_AndAWrongETagIsReportedWithTheParts()
        {
            using var provider = _server.CreateProvider();
            var client = provider.GetRequiredService<IStorageClient>();
            var bucketKey = await StorageServerFixture.NewBucketAsync(client);
            // Asking for 2 parts yields two URLs under one UploadKey, which every later completion
            // call has to quote.
            var urls = await client.GetUploadUrls(new GetUploadUrlsRequest { BucketKey = bucketKey, ObjectKey = "joined", Parts = 2 });
            Assert.Equal(2, urls.Body.Urls.Count);
            Assert.True(urls.Body.UrlExpiration > DateTimeOffset.UtcNow);

            using var http = new HttpClient();
            var eTags = new List<string>();
            // Zip pairs each URL with its bytes: part 1 gets two bytes and part 2 gets one,
            // totalling the Size of 3 used below.
            foreach (var (url, bytes) in urls.Body.Urls.Zip(new[] { new byte[] { 1, 2 }, new byte[] { 3 } }))
            {
                using var sent = await http.PutAsync(url, new ByteArrayContent(bytes));
                // The ETag from each PUT is kept in part order, because completion matches ETags
                // to parts by position.
                eTags.Add(sent.Headers.ETag.Tag);
            }

            // The second ETag is replaced by one the server never issued, so completion must fail
            // and report every part: part 1 Ok, part 2 Unexpected, with the 3 bytes it detected.
            var wrong = await Assert.ThrowsAsync<MissingOrInvalidPartsException>(() => client.CompleteUpload(new CompleteUploadRequest
            {
                BucketKey = bucketKey, ObjectKey = "joined", UploadKey = urls.Body.UploadKey, Size = 3, ETags = new[] { eTags[0], "\"0123\"" }
            }));
            Assert.Equal(new[] { 1, 2 }, wrong.ErrorResponse.Parts.Select(p => p.Part));
            Assert.Equal(new[] { PartStatus.Ok, PartStatus.Unexpected }, wrong.ErrorResponse.Parts.Select(p => p.Status));
            Assert.Equal(3, wrong.ErrorResponse.Size.Detected);

            // The same UploadKey still works after the failed completion; with the real ETags it
            // completes, and the content type given here becomes the object's ContentType.
            var completed = await client.CompleteUpload(new CompleteUploadRequest
            {
                BucketKey = bucketKey, ObjectKey = "joined", UploadKey = urls.Body.UploadKey, Size = 3, ETags = eTags,
                UploadContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain")
            });
            Assert.Equal(3, completed.Body.Size);
            Assert.Equal("text/plain", completed.Body.ContentType);
        }

        [Fact]
        public async Task SessionStatus_OfAnOpenUpload_IsAcceptedWithTheBytesReceived()
        {
            using var provider = _server.CreateProvider();
            var client = provider.GetRequiredService<IStorageClient>();
            var bucketKey = await StorageServerFixture.NewBucketAsync(client);
            // Without Parts a single URL comes back, which Single below relies on.
            var urls = await client.GetUploadUrls(new GetUploadUrlsRequest { BucketKey = bucketKey, ObjectKey = "open" });
            using var http = new HttpClient();
            (await http.PutAsync(urls.Body.Urls.Single(), new ByteArrayContent(new byte[5]))).Dispose();

            // The session id is the UploadKey from the URL request.
            var status = await client.GetSessionStatusAsync(new GetSessionStatusRequest { BucketKey = bucketKey, ObjectKey = "open", SessionId = urls.Body.UploadKey });

            // While the upload is still open, the status is 202 Accepted and the x-ads-upload-size
            // header counts the 5 bytes received so far.
            Assert.Equal(HttpStatusCode.Accepted, status.StatusCode);
            Assert.Equal("5", status.Headers["x-ads-upload-size"]);
        }

        [Fact]
        public async Task DownloadUrls_OneObject_NotModifiedForItsOwnETag_AndABatch()
        {
            using var provider = _server.CreateProvider();
            var client = provider.GetRequiredService<IStorageClient>();
            var bucketKey = await StorageServerFixture.NewBucketAsync(client);
            var data = new byte[] { 4, 5, 6, 7 };
            await StorageServerFixture.PutObjectAsync(client, bucketKey, "docs/first", data);
            await StorageServerFixture.PutObjectAsync(client, bucketKey, "docs/second", new byte[] { 1 });

            // ResponseContentType asks for the download URL to serve the bytes as text/csv, which
            // is checked on the fetched response below.
            var url = await client.GetDownloadUrl(new GetDownloadUrlRequest { BucketKey = bucketKey, ObjectInformation = new ObjectInformation { ObjectKey = "docs/first", ResponseContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/csv") } });
            Assert.Equal(S3ObjectStatus.Complete, url.Body.Status);
            Assert.Equal(4, url.Body.Size);
            using var http = new HttpClient();
            using var served = await http.GetAsync(url.Body.Url);
            Assert.Equal(data, await served.Content.ReadAsByteArrayAsync());
            Assert.Equal("text/csv", served.Content.Headers.ContentType.MediaType);

            // Passing the object's own SHA-1 as IfNoneMatch must give 304 with a null body rather
            // than an exception.
            var unchanged = await client.GetDownloadUrl(new GetDownloadUrlRequest { BucketKey = bucketKey, ObjectInformation = new ObjectInformation { ObjectKey = "docs/first", IfNoneMatch = url.Body.Sha1 } });
            Assert.Equal(HttpStatusCode.NotModified, unchanged.StatusCode);
            Assert.Null(unchanged.Body);

            // A batch request returns its results keyed by object key, each with its own size and
            // URL.
            var batch = await client.BatchGetDownloadUrls(new BatchGetDownloadUrlsRequest
            {
                BucketKey = bucketKey,
                Requests = new[] { new ObjectInformation { ObjectKey = "docs/first" }, new ObjectInformation { ObjectKey = "docs/second" } }
            });
            // The sizes follow from the bytes stored above: 4 for docs/first and 1 for
            // docs/second.
            Assert.Equal(new[] { 4L, 1L }, new[] { batch.Body.Results["docs/first"].Size, batch.Body.Results["docs/second"].Size });
            Assert.Equal(new byte[] { 1 }, await http.GetByteArrayAsync(batch.Body.Results["docs/second"].Url));
        }

        [Fact]
        public async Task RequestsOutsideTheLimits_AreRefusedBeforeSending()
        {
            using var provider = _server.CreateProvider();
            var client = provider.GetRequiredService<IStorageClient>();

            // The keys used here do not exist on the server, and argument exceptions rather than
            // StorageException are expected: a limit of 0 and a limit of 101 are both refused.
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => client.ListBucketsAsync(new ListBucketsRequest { Limit = 0 }));
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => client.ListBucketsAsync(new ListBucketsRequest { Limit = 101 }));
            // A request for 26 parts must be refused.
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => client.GetUploadUrls(new GetUploadUrlsRequest { BucketKey = "b", ObjectKey = "o", Parts = 26 }));
            // A FirstPart of 2 with no Parts count is refused as an argument error.
            await Assert.ThrowsAsync<ArgumentException>(() => client.GetUploadUrls(new GetUploadUrlsRequest { BucketKey = "b", ObjectKey = "o", FirstPart = 2 }));
            // Indexes 0 to 24 make 25 entries, which is too many for one batch request.
            var tooMany = Enumerable.Range(0, 25).Select(i => new ObjectInformation { ObjectKey = "o" + i }).ToList();
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => client.BatchGetDownloadUrls(new BatchGetDownloadUrlsRequest { BucketKey = "b", Requests = tooMany }));
            // Completing without an UploadKey or ETags must throw ArgumentNullException.
            await Assert.ThrowsAsync<ArgumentNullException>(() => client.CompleteUpload(new CompleteUploadRequest { BucketKey = "b", ObjectKey = "o" }));
        }

        [Fact]
        public async Task ErrorReplies_BecomeStorageExceptions_WithTheReasonOrTheWholeBody()
        {
            using var provider = _server.CreateProvider();
            var client = provider.GetRequiredService<IStorageClient>();
            // An unknown bucket gives an error body with a reason; that reason becomes
            // ErrorSummary and also ends the exception message.
            var missing = await Assert.ThrowsAsync<StorageException>(() => client.GetObjectDetailsAsync(new GetObjectDetailsRequest { BucketKey = StorageServerFixture.NewKey("none"), ObjectKey = "o" }));
            Assert.Equal("Bucket not found", missing.ErrorSummary);
            Assert.EndsWith(": Bucket not found", missing.Message);

            // This Configure is registered after the fixture's own, so it runs later and points
            // the client at a path the server does not serve.
            using var misdirected = _server.CreateProvider(services => services.Configure<StorageTwoLeggedOptions>(o => o.RestClientOptions.BaseAddress = new Uri(_server.BaseAddress, "elsewhere/")));
            var noReason = await Assert.ThrowsAsync<StorageException>(() => misdirected.GetRequiredService<IStorageClient>().GetBucketDetailsAsync("any"));
            Assert.Equal(HttpStatusCode.NotFound, noReason.StatusCode);
            // That reply carries no reason field, so the whole body goes into the message and
            // ErrorSummary stays null.
            Assert.Contains("No such resource", noReason.Message);
            Assert.Null(noReason.ErrorSummary);
        }
    }
}
