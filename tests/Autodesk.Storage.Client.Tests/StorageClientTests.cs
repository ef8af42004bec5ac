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
            using var provider = _server.CreateProvider();
            var client = provider.GetRequiredService<IStorageClient>();
            var prefix = StorageServerFixture.NewKey("pages");
            var keys = new[] { prefix + "a", prefix + "b", prefix + "c" };
            foreach (var key in keys)
            {
                var created = await client.CreateBucketAsync(new CreateBucketRequest { BucketKey = key, PolicyKey = PolicyKey.Persistent, Region = BucketRegion.Europe });
                Assert.Equal(key, created.Body.BucketKey);
                Assert.Equal(PolicyKey.Persistent, created.Body.PolicyKey);
            }

            var again = await Assert.ThrowsAsync<BucketAlreadyExistsException>(() => client.CreateBucketAsync(new CreateBucketRequest { BucketKey = keys[0] }));
            Assert.Equal(keys[0], again.BucketName);

            var seen = new List<string>();
            var request = new ListBucketsRequest { Region = BucketRegion.Europe, Limit = 2, StartAt = prefix };
            do
            {
                var page = await client.ListBucketsAsync(request);
                Assert.True(page.Body.Items.Count() <= 2);
                seen.AddRange(page.Body.Items.Select(b => b.BucketKey).Where(k => k.StartsWith(prefix)));
                request.StartAt = page.Body.NextStartAt;
            }
            while (request.StartAt != null && request.StartAt.StartsWith(prefix));
            Assert.Equal(keys, seen);

            var details = await client.GetBucketDetailsAsync(keys[1]);
            Assert.Equal(keys[1], details.Body.BucketKey);
            Assert.NotNull(details.Body.CreatedDate);

            await client.DeleteBucketAsync(keys[1]);
            var gone = await Assert.ThrowsAsync<StorageException>(() => client.GetBucketDetailsAsync(keys[1]));
            Assert.Equal(HttpStatusCode.NotFound, gone.StatusCode);
        }
    }
}
