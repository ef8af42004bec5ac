/*
 * This fixture runs the storage server app once, in-process, on a loopback address, and shares it
 * with every test class in the collection. Port 0 lets the OS pick a free port, so the real
 * address is read back only after the app has started. The fixture also exposes the server's
 * Store, which tests read and alter under its lock. CreateProvider registers the client against
 * that address. NewKey, NewBucketAsync and PutObjectAsync give tests unique buckets and stored
 * objects without any cleanup.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Storage.Client;
using Autodesk.Storage.Client.Entities;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using StorageServer;
using Xunit;

namespace Autodesk.Storage.Client.Tests
{
    /// <summary>
    /// The stand-in storage service, started once in-process on a free loopback port.
    /// </summary>
    public sealed class StorageServerFixture : IAsyncLifetime
    {
        private WebApplication _app;

        public Uri BaseAddress { get; private set; }

        public Store Store { get; private set; }

        public async Task InitializeAsync()
        {
            // Port 0 means the bound port is unknown until StartAsync completes.
            _app = StorageServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await _app.StartAsync();
            // The first bound URL becomes the base address that every provider uses.
            BaseAddress = new Uri(_app.Urls.First());
            // Tests read and change the server's data through this Store, always under Store.Lock.
            Store = _app.Services.GetRequiredService<Store>();
        }

        public async Task DisposeAsync()
        {
            await _app.DisposeAsync();
        }

        /// <summary>
        /// The library as a caller joins it: two-legged, with the service's address in the options.
        /// </summary>
        public ServiceProvider CreateProvider(Action<IServiceCollection> configure = null)
        {
            var services = new ServiceCollection();
            services.AddLogging().AddStorageClientTwoLegged();
            services.Configure<StorageTwoLeggedOptions>(o => o.RestClientOptions.BaseAddress = BaseAddress);
            // The caller's configuration runs after the base address is set, so a later Configure
            // call can override it.
            configure?.Invoke(services);
            return services.BuildServiceProvider();
        }

        /// <summary>
        /// This takes 12 hex characters of a dash-free GUID, so NewKey("bucket") yields an
        /// 18-character key.
        /// </summary>
        public static string NewKey(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 12);

        /// <summary>
        /// Makes a new bucket for a test.
        /// </summary>
        public static async Task<string> NewBucketAsync(IStorageClient client)
        {
            var bucketKey = NewKey("bucket");
            // Test buckets use the transient policy and the default region.
            await client.CreateBucketAsync(new CreateBucketRequest { BucketKey = bucketKey, PolicyKey = PolicyKey.Transient });
            return bucketKey;
        }

        /// <summary>
        /// Stores an object the way the service's upload protocol goes: a URL, the bytes sent to it, completion.
        /// </summary>
        public static async Task<CompleteUploadResponse> PutObjectAsync(IStorageClient client, string bucketKey, string objectKey, byte[] data)
        {
            // No Parts is given, so exactly one URL comes back, as Single below requires.
            var urls = await client.GetUploadUrls(new GetUploadUrlsRequest { BucketKey = bucketKey, ObjectKey = objectKey });
            using var http = new HttpClient();
            using var sent = await http.PutAsync(urls.Body.Urls.Single(), new ByteArrayContent(data));
            // A failed PUT throws here, before any completion is attempted.
            sent.EnsureSuccessStatusCode();
            var completed = await client.CompleteUpload(new CompleteUploadRequest
            {
                BucketKey = bucketKey,
                ObjectKey = objectKey,
                UploadKey = urls.Body.UploadKey,
                Size = data.Length,
                ETags = new[] { sent.Headers.ETag.Tag }
            });
            return completed.Body;
        }
    }

    /// <summary>
    /// xUnit matches this name against the Collection attribute on each test class and gives them
    /// one shared fixture.
    /// </summary>
    [CollectionDefinition(Name)]
    public sealed class StorageServerCollection : ICollectionFixture<StorageServerFixture>
    {
        public const string Name = "storage server";
    }
}
