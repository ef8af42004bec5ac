// Stand-in for the outside library Autodesk.Http.DevPortal: client factories and their registration with defaults.
using System;
using Autodesk.Extensions;
using Autodesk.Http.Pipeline;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Autodesk.Http.DevPortal
{
    public interface IClientFactory<out T>
    {
        /// <summary>
        /// A client over a new pipeline, to which <paramref name="configure"/> adds first.
        /// </summary>
        T Create(RestClientOptions options, Action<IRestClientPipelineBuilder, IServiceProvider> configure);

        /// <summary>
        /// A client over the pipeline that <paramref name="builder"/> builds.
        /// </summary>
        T CreateBare(RestClientOptions options, IRestClientPipelineBuilder builder);
    }

    public abstract class ClientFactoryBase<T> : IClientFactory<T>
    {
        private readonly IServiceProvider _serviceProvider;

        /// <param name="serviceProvider">Handed to the pipeline's configuration.</param>
        /// <param name="validateOptions">Not acted on here: both of the library's factories pass false.</param>
        protected ClientFactoryBase(IServiceProvider serviceProvider, bool validateOptions)
        {
            Check.IsNotNull(serviceProvider, nameof(serviceProvider));
            _serviceProvider = serviceProvider;
        }

        public T Create(RestClientOptions options, Action<IRestClientPipelineBuilder, IServiceProvider> configure)
        {
            var builder = new RestClientPipelineBuilder();
            configure?.Invoke(builder, _serviceProvider);
            return CreateBare(options, builder);
        }

        public abstract T CreateBare(RestClientOptions options, IRestClientPipelineBuilder builder);
    }

    /// <summary>
    /// A factory for clients of a service that signs in with OAuth2.
    /// </summary>
    public abstract class OAuth2ClientFactoryBase<T> : ClientFactoryBase<T>
    {
        protected OAuth2ClientFactoryBase(IServiceProvider serviceProvider, bool validateOptions) : base(serviceProvider, validateOptions)
        {
        }
    }

    public static class ClientDefaultsServiceCollectionExtensions
    {
        /// <summary>
        /// Registers <typeparamref name="TClient"/>, made by the registered <typeparamref name="TFactory"/> with the
        /// defaults' retry and circuit breaker; an earlier registration keeps precedence.
        /// </summary>
        public static IServiceCollection AddOAuth2ClientWithDefaults<TClient, TFactory>(this IServiceCollection services, Func<IServiceProvider, ClientDefaultsOptions> gettor)
            where TClient : class
            where TFactory : class, IClientFactory<TClient>
        {
            Check.IsNotNull(services, nameof(services));
            Check.IsNotNull(gettor, nameof(gettor));

            services.TryAddSingleton(serviceProvider =>
            {
                var defaults = gettor(serviceProvider);
                return serviceProvider.GetRequiredService<TFactory>().Create(defaults.RestClientOptions, defaults.ApplyTo);
            });
            return services;
        }
    }
}
