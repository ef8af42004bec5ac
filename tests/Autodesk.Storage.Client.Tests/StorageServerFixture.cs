using System;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Storage.Client;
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
            _app = StorageServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await _app.StartAsync();
            BaseAddress = new Uri(_app.Urls.First());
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
            configure?.Invoke(services);
            return services.BuildServiceProvider();
        }

        public static string NewKey(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
    }

    [CollectionDefinition(Name)]
    public sealed class StorageServerCollection : ICollectionFixture<StorageServerFixture>
    {
        public const string Name = "storage server";
    }
}
