/*
 * Creates IStorageClient instances for the OAuth2 client factory base. The factory keeps a logger
 * factory and a fluent REST client factory. Each CreateBare call builds a fluent client from the
 * pipeline builder and options it receives, then wraps that client in a StorageClient with its own
 * typed logger.
 */
using System;
using Autodesk.Extensions;
using Autodesk.Http;
using Autodesk.Http.DevPortal;
using Autodesk.Http.Fluent;
using Autodesk.Http.Pipeline;
using Microsoft.Extensions.Logging;

namespace Autodesk.Storage.Client
{
	public class StorageClientFactory : OAuth2ClientFactoryBase<IStorageClient>, IStorageClientFactory
	{
		private readonly IFluentRestClientFactory _fluentRestServiceClientFactory;
		private readonly ILoggerFactory _loggerFactory;

		public StorageClientFactory(IServiceProvider serviceProvider, ILoggerFactory loggerFactory, IFluentRestClientFactory fluentRestServiceClientFactory)
			: base(serviceProvider, false)
		{
			Check.IsNotNull(loggerFactory, nameof(loggerFactory));
			Check.IsNotNull(fluentRestServiceClientFactory, nameof(fluentRestServiceClientFactory));
			_loggerFactory = loggerFactory;
			_fluentRestServiceClientFactory = fluentRestServiceClientFactory;
		}

		/// <summary>
		/// Every call creates a new StorageClient and a new fluent client.
		/// </summary>
		public override IStorageClient CreateBare(RestClientOptions options, IRestClientPipelineBuilder builder)
		{
			return new StorageClient(_loggerFactory.CreateLogger<StorageClient>(), _fluentRestServiceClientFactory.Create(builder, options));
		}
	}
}
