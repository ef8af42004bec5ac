/*
 * Tests the dependency-injection registrations of the storage client against the in-memory storage
 * server that the shared fixture hosts. Each test builds its own service collection, points the
 * client at the fixture's base address and resolves the client. The three-legged test relies on
 * the server recording the bearer token as the bucket owner. The registration tests check three
 * things: missing token delegates fail at first resolution, a client registered earlier keeps
 * precedence, and a custom S3 builder's pipeline carries the download.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http;
using Autodesk.Http.Pipeline;
using Autodesk.Storage.Client.Entities;
using Autodesk.Storage.Client.Internals;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Autodesk.Storage.Client.Tests
{
    [Collection(StorageServerCollection.Name)]
    public class RegistrationTests
    {
        private readonly StorageServerFixture _server;

        public RegistrationTests(StorageServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task ThreeLegged_SignsEachStorageRequestWithTheDesktopToken()
        {
            var services = new ServiceCollection();
            services.AddLogging().AddStorageClientThreeLegged();
            services.Configure<StorageThreeLeggedOptions>(o =>
            {
                o.RestClientOptions.BaseAddress = _server.BaseAddress;
                o.DesktopTokenProvider = ct => Task.FromResult("desktop-user-token");
                o.DesktopTokenInvalidate = () => { };
            });
            using var provider = services.BuildServiceProvider();
            var client = provider.GetRequiredService<IStorageClient>();

            var bucketKey = await StorageServerFixture.NewBucketAsync(client);

            // The server stores the create request's bearer token as the bucket owner, so an owner
            // equal to the provider's string proves that the desktop token reached the
            // Authorization header.
            Assert.Equal("desktop-user-token", (await client.GetBucketDetailsAsync(bucketKey)).Body.BucketOwner);
        }

        [Fact]
        public void ThreeLegged_WithoutTokenProviderOrInvalidate_FailsOnFirstResolution()
        {
            // The first pass leaves both delegates unset, and the second sets only the provider.
            // The expected parameter names therefore show that the provider is checked before the
            // invalidate callback.
            foreach (var withProvider in new[] { false, true })
            {
                var services = new ServiceCollection();
                services.AddLogging().AddStorageClientThreeLegged();
                services.Configure<StorageThreeLeggedOptions>(o =>
                {
                    o.RestClientOptions.BaseAddress = _server.BaseAddress;
                    o.DesktopTokenProvider = withProvider ? ct => Task.FromResult("token") : null;
                });
                // Building the provider must not throw; the missing delegate is only reported when
                // IStorageClient is first resolved.
                using var provider = services.BuildServiceProvider();

                var missing = Assert.Throws<ArgumentNullException>(() => provider.GetRequiredService<IStorageClient>());
                Assert.Equal(withProvider ? "DesktopTokenInvalidate" : "DesktopTokenProvider", missing.ParamName);
            }
        }

        [Fact]
        public async Task CustomBuiltStorageClient_ComesFromTheCallersBuilder_AndAnEarlierClientKeepsPrecedence()
        {
            var services = new ServiceCollection();
            services.AddLogging().AddStorageClientCustomBuilt();
            services.Configure<StorageBareOptions>(o =>
            {
                o.RestClientOptions.BaseAddress = _server.BaseAddress;
                o.Builder = new RestClientPipelineBuilder();
            });
            using var provider = services.BuildServiceProvider();
            var client = provider.GetRequiredService<IStorageClient>();

            var bucketKey = await StorageServerFixture.NewBucketAsync(client);
            Assert.Equal(bucketKey, (await client.GetBucketDetailsAsync(bucketKey)).Body.BucketKey);

            // A client is added to the collection before the custom-built registration. Resolving
            // the exact same instance afterwards shows that the registration does not replace an
            // IStorageClient that is already present.
            var earlier = new ServiceCollection().AddSingleton(client);
            earlier.AddLogging().AddStorageClientCustomBuilt();
            using var earlierProvider = earlier.BuildServiceProvider();
            Assert.Same(client, earlierProvider.GetRequiredService<IStorageClient>());
        }

        [Fact]
        public async Task CustomBuiltS3Client_WinsOverTheDefault_AndDownloadsThroughItsOwnPipeline()
        {
            var counting = new CountingHandler();
            using var provider = _server.CreateProvider(services =>
            {
                services.AddS3ClientCustomBuilt();
                services.Configure<S3BareOptions>(o => o.Builder = new RestClientPipelineBuilder().ModifyBuild((pipeline, serviceProvider) =>
                {
                    // Both handlers are placed after request marshalling in the pipeline built
                    // from S3BareOptions, so the download request passes through the counting
                    // handler.
                    pipeline.AddHandlerAfter<RequestMarshallingHandler>(counting);
                    pipeline.AddHandlerAfter<RequestMarshallingHandler>(serviceProvider.GetRequiredService<UrlFetchingHandler>());
                }));
            });
            var client = provider.GetRequiredService<IStorageClient>();
            var bucketKey = await StorageServerFixture.NewBucketAsync(client);
            await StorageServerFixture.PutObjectAsync(client, bucketKey, "custom", new byte[] { 3, 1, 4 });

            var download = await provider.GetRequiredService<IS3Client>().Download(new DownloadRequest { BucketKey = bucketKey, ObjectKey = "custom" }, CancellationToken.None);

            using var bytes = new MemoryStream();
            await download.Body.CopyToAsync(bytes);
            // Exactly one counted request means only the S3 download used the custom pipeline. The
            // bucket creation and the upload go through IStorageClient, so they are not counted.
            Assert.Equal(new byte[] { 3, 1, 4 }, bytes.ToArray());
            Assert.Equal(1, counting.Count);
        }

        /// <summary>
        /// Increments its count on every request, then passes the context on to the next handler
        /// unchanged.
        /// </summary>
        private sealed class CountingHandler : RestClientPipelineDelegatingHandler
        {
            public int Count { get; private set; }

            public override Task InvokeAsync(IRestClientContext context, CancellationToken cancellationToken)
            {
                Count++;
                return base.InvokeAsync(context, cancellationToken);
            }
        }
    }
}
