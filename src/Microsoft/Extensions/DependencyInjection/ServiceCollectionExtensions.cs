/*
 * Registers the storage and S3 clients as singletons in a service collection, along with the
 * uploaders, downloader and upload-URL provider built on top of them. Each public entry point
 * picks how the storage client is made: a bare factory, two-legged or three-legged OAuth2
 * defaults, or a bare S3 client. All but the bare S3 path go through AddStorageShared, which wires
 * the dependent services and the default S3 client. Most registrations use TryAdd, so the first
 * registration of a service type wins. Options are read inside the factory lambdas, so their null
 * checks fail only when a client is first resolved, not at registration.
 */
using Autodesk.Extensions;
using Autodesk.Http;
using Autodesk.Http.DevPortal;
using Autodesk.Http.Pipeline;
using Autodesk.Http.Retry;
using Autodesk.Storage.Client;
using Autodesk.Storage.Client.Internals;
using System;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
	/// <summary>
	/// Extensions to <see cref="IServiceCollection"/> to register Storage Service common clients and factories.
	/// </summary>
	public static partial class ServiceCollectionExtensions
	{
		/// <summary>
		/// Adds a custom (bare) storage client to the serivce collection. When invoking the factory, HttpClient, RestClientOptions and Builder need to be provided.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="services"/> is <see langword="null"/>.</exception>
		public static IServiceCollection AddStorageClientCustomBuilt(this IServiceCollection services)
		{
			Check.IsNotNull(services, nameof(services));

			// The options are checked only when IStorageClient is first resolved. A missing
			// RestClientOptions or Builder therefore throws ArgumentNullException at that point,
			// not during startup.
			return services.AddStorageClient(s =>
			{
				StorageBareOptions options = s.GetRequiredService<IOptions<StorageBareOptions>>().Value;
				Check.IsNotNull(options.RestClientOptions, nameof(options.RestClientOptions));
				Check.IsNotNull(options.Builder, nameof(options.Builder));

				return s.GetRequiredService<IStorageClientFactory>().CreateBare(options.RestClientOptions, options.Builder);
			});
		}

		/// <summary>
		/// Adds a preconfigured two-legged client to the service collection using the settings in <see cref="StorageTwoLeggedOptions"/>.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="services"/> is <see langword="null"/>.</exception>
		public static IServiceCollection AddStorageClientTwoLegged(this IServiceCollection services)
		{
			Check.IsNotNull(services, nameof(services));

			// The two-legged and three-legged paths differ only in which options type they read
			// and which members they require. Both return that type's GetDefaultOptions for the
			// shared OAuth2 registration.
			return services.AddStorageDefault(s =>
			{
				StorageTwoLeggedOptions options = s.GetRequiredService<IOptions<StorageTwoLeggedOptions>>().Value;
				Check.IsNotNull(options.RestClientOptions, nameof(options.RestClientOptions));
				Check.IsNotNull(options.OAuth2Options, nameof(options.OAuth2Options));

				return options.GetDefaultOptions();
			});
		}

		/// <summary>
		/// Adds a preconfigured three-legged client to the service collection using the settings in <see cref="StorageThreeLeggedOptions"/>.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="services"/> is <see langword="null"/>.</exception>
		public static IServiceCollection AddStorageClientThreeLegged(this IServiceCollection services)
		{
			Check.IsNotNull(services, nameof(services));

			return services.AddStorageDefault(s =>
			{
				StorageThreeLeggedOptions options = s.GetRequiredService<IOptions<StorageThreeLeggedOptions>>().Value;
				Check.IsNotNull(options.RestClientOptions, nameof(options.RestClientOptions));
				Check.IsNotNull(options.DesktopTokenProvider, nameof(options.DesktopTokenProvider));
				Check.IsNotNull(options.DesktopTokenInvalidate, nameof(options.DesktopTokenInvalidate));

				return options.GetDefaultOptions();
			});
		}

		/// <summary>
		/// Adds a custom (bare) S3 storage client to the serivce collection. When invoking the factory, HttpClient, RestClientOptions and Builder need to be provided.
		/// </summary>
		/// <returns>The same service collection with the new client added</returns>
		/// <exception cref="ArgumentNullException"><paramref name="services"/> is <see langword="null"/>.</exception>
		public static IServiceCollection AddS3ClientCustomBuilt(this IServiceCollection services)
		{
			Check.IsNotNull(services, nameof(services));

			// With overwrite true, AddSingleton adds this client even if one is already
			// registered. A single-service resolve takes the last registration, so it wins over
			// the default S3 client whichever is registered first.
			return services.AddS3Client(s =>
			{
				var options = s.GetRequiredService<IOptions<S3BareOptions>>().Value;
				Check.IsNotNull(options.RestClientOptions, nameof(options.RestClientOptions));
				Check.IsNotNull(options.Builder, nameof(options.Builder));

				return s.GetRequiredService<IS3ClientFactory>().CreateBare(options.RestClientOptions, options.Builder);
			}, true);
		}

		/// <summary>
		/// This default S3 client is reached through AddStorageShared. It uses overwrite false, so
		/// a client already registered, such as a custom-built one, is kept.
		/// </summary>
		private static IServiceCollection AddS3Client(this IServiceCollection services)
		{
			Check.IsNotNull(services, nameof(services));

			return services.AddS3Client(s =>
			{
				var options = s.GetRequiredService<IOptions<S3Options>>().Value;
				Check.IsNotNull(options.RestClientOptions, nameof(options.RestClientOptions));

				return s.GetRequiredService<IS3ClientFactory>()
					.Create(options.RestClientOptions, (builder, serviceProvider) =>
				{
					// Each pipeline feature is optional. Retry is added only when Retry is set,
					// and its strategy getter is resolved from the outer provider s. The circuit
					// breaker is added only when its policy getter is set. Concurrency control is
					// added only for a limit above zero, so 0 or a negative value turns it off.
					ClientDefaultsOptions clientOptions = options.GetDefaultOptions();

					if (clientOptions.Retry != null)
					{
						builder.WithRetry(
							handlerName: clientOptions.Retry.HandlerName,
							strategy: new ExponentialBackoff(retryCount: clientOptions.Retry.Retries, minBackoff: clientOptions.Retry.Min, maxBackoff: clientOptions.Retry.Max, deltaBackoff: clientOptions.Retry.Delta, firstFastRetry: clientOptions.Retry.FirstFastRetry),
							strategyGettor: clientOptions.Retry.GetStrategy.Invoke(s),
							retryLinkName: clientOptions.Retry.LinkName);
					}

					if (clientOptions.GetCircuitBreakerPolicy != null)
					{
						builder.WithCircuitBreaker(
							circuitBreakerPolicy: clientOptions.GetCircuitBreakerPolicy.Invoke(s));
					}

					if (options.ConcurrencyLimit > 0)
					{
						builder.WithConcurrencyControl(concurrencyLimit: options.ConcurrencyLimit);
					}

					// At build time this inserts the hash and URL-fetching handlers into the
					// pipeline.
					builder.ModifyBuild(Configure);

				});
			}, overwrite: false);
		}

		private static IServiceCollection AddStorageDefault(this IServiceCollection services, Func<IServiceProvider, ClientDefaultsOptions> gettor)
		{
			Check.IsNotNull(services, nameof(services));

			return services
				.AddStorageShared()
				.AddOAuth2ClientWithDefaults<IStorageClient, IStorageClientFactory>(gettor);
		}

		private static IServiceCollection AddStorageClient(this IServiceCollection services, Func<IServiceProvider, IStorageClient> gettor)
		{
			Check.IsNotNull(services, nameof(services));

			// If an IStorageClient is already registered, this gettor is ignored.
			services.TryAddSingleton(gettor);

			return services
				.AddStorageShared();
		}

		private static IServiceCollection AddS3Client(this IServiceCollection services, Func<IServiceProvider, IS3Client> gettor, bool overwrite)
		{
			Check.IsNotNull(services, nameof(services));

			// These are registered whatever overwrite is. Configure resolves both handlers from
			// the container whenever a client pipeline is built, so they must be present.
			services.TryAddSingleton<IS3ClientFactory, S3ClientFactory>();
			services.TryAddSingleton<UrlFetchingHandler, UrlFetchingHandler>();
			services.TryAddSingleton<UploadHashHandler, UploadHashHandler>();

			if (overwrite)
				services.AddSingleton(gettor);
			else
				services.TryAddSingleton(gettor);

			return services;
		}

		private static IServiceCollection AddStorageShared(this IServiceCollection services)
		{
			Check.IsNotNull(services, nameof(services));
		
			// The uploaders and the downloader are each created on first resolve by their factory.
			// They are bound to whichever IStorageClient and IS3Client registrations are in effect
			// at that time.
			services.TryAddSingleton(typeof(ISeekableStorageUploader), s => s
				.GetRequiredService<ISeekableStorageUploaderFactory>()
				.Create(
					s.GetRequiredService<IStorageClient>(),
					s.GetRequiredService<IS3Client>()
				));

			services.TryAddSingleton(typeof(INonSeekableStorageUploader), s => s
				.GetRequiredService<INonSeekableStorageUploaderFactory>()
				.Create(
					s.GetRequiredService<IStorageClient>(),
					s.GetRequiredService<IS3Client>()
				));

			services.TryAddSingleton(typeof(IStorageDownloader), s => s
				.GetRequiredService<IStorageDownloaderFactory>()
				.Create(
					s.GetRequiredService<IStorageClient>()
				));

			// The batch size and refresh time come from S3Options, the same options type the
			// default S3 client reads.
			services.TryAddSingleton(typeof(IUploadPartsUrlProviderFactory), sp =>
			{
				var options = sp.GetRequiredService<IOptions<S3Options>>().Value;

				var client = sp.GetRequiredService<IStorageClient>();

				var urlProvider = new UploadPartsUrlProviderFactory(
					client,
					options.UploadUrlBatchSize,
					options.UploadUrlRefreshTime
				);

				return urlProvider;
			});

			services
				.AddS3Client();

			return services
				.AddStorageService();
		}

		/// <summary>
		/// Both handlers are placed relative to RequestMarshallingHandler. They are taken from the
		/// service provider, which is why AddS3Client registers them as singletons.
		/// </summary>
		internal static void Configure(IRestClientPipeline pipeline, IServiceProvider serviceProvider)
		{
			pipeline.AddHandlerAfter<RequestMarshallingHandler>(serviceProvider.GetRequiredService<UploadHashHandler>());
			pipeline.AddHandlerAfter<RequestMarshallingHandler>(serviceProvider.GetRequiredService<UrlFetchingHandler>());
		}
	}
}
