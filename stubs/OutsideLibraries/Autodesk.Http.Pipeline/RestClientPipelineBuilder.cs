// Stand-in for the outside library Autodesk.Http.Pipeline: what a client's pipeline is built from.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Autodesk.Http.Retry;
using Polly;

namespace Autodesk.Http.Pipeline
{
    public interface IRestClientPipelineBuilder
    {
        IRestClientPipelineBuilder WithRetry(string handlerName, ExponentialBackoff strategy, HttpRetryDetectionStrategy strategyGettor, string retryLinkName, bool retryAfter = false);

        IRestClientPipelineBuilder WithCircuitBreaker(IAsyncPolicy<IRestClientContext> circuitBreakerPolicy);

        IRestClientPipelineBuilder WithConcurrencyControl(int concurrencyLimit);

        /// <summary>
        /// Changes each pipeline once it is built, before its first request.
        /// </summary>
        IRestClientPipelineBuilder ModifyBuild(Action<IRestClientPipeline, IServiceProvider> modify);

        RestClientPipeline Build(RestClientOptions options, HttpClient httpClient, IServiceProvider serviceProvider);
    }

    /// <summary>
    /// Retry, circuit breaker and concurrency control come first, in the order added, then
    /// <see cref="RequestMarshallingHandler"/>, then the sending step: each try builds a new request.
    /// </summary>
    public class RestClientPipelineBuilder : IRestClientPipelineBuilder
    {
        private readonly List<RestClientPipelineDelegatingHandler> _outerHandlers = new();
        private readonly List<Action<IRestClientPipeline, IServiceProvider>> _modifications = new();

        public IRestClientPipelineBuilder WithRetry(string handlerName, ExponentialBackoff strategy, HttpRetryDetectionStrategy strategyGettor, string retryLinkName, bool retryAfter = false)
        {
            _outerHandlers.Add(new RetryHandler(strategy, strategyGettor, retryAfter));
            return this;
        }

        public IRestClientPipelineBuilder WithCircuitBreaker(IAsyncPolicy<IRestClientContext> circuitBreakerPolicy)
        {
            _outerHandlers.Add(new CircuitBreakerHandler(circuitBreakerPolicy));
            return this;
        }

        public IRestClientPipelineBuilder WithConcurrencyControl(int concurrencyLimit)
        {
            _outerHandlers.Add(new ConcurrencyHandler(concurrencyLimit));
            return this;
        }

        public IRestClientPipelineBuilder ModifyBuild(Action<IRestClientPipeline, IServiceProvider> modify)
        {
            _modifications.Add(modify);
            return this;
        }

        public RestClientPipeline Build(RestClientOptions options, HttpClient httpClient, IServiceProvider serviceProvider)
        {
            var pipeline = new RestClientPipeline(_outerHandlers
                .Append(new RequestMarshallingHandler(options))
                .Append(new HttpSendingHandler(httpClient, options)));
            foreach (var modify in _modifications)
            {
                modify(pipeline, serviceProvider);
            }

            return pipeline;
        }
    }
}
