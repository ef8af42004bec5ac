// Stand-in for the outside library Autodesk.Http.DevPortal: the defaults a service client is registered with.
using System;
using System.Net.Http;
using Autodesk.Http.CircuitBreaker;
using Autodesk.Http.Pipeline;
using Autodesk.Http.Retry;
using Polly;

namespace Autodesk.Http.DevPortal
{
    public class ClientDefaultsOptions
    {
        /// <summary>
        /// Null when requests are not retried.
        /// </summary>
        public RetryOptions Retry { get; set; }

        /// <summary>
        /// Null when no circuit breaker guards the client.
        /// </summary>
        public Func<IServiceProvider, IAsyncPolicy<IRestClientContext>> GetCircuitBreakerPolicy { get; set; }

        public RestClientOptions RestClientOptions { get; set; }

        public PipelineOptions OAuth2Options { get; set; }

        public static ClientDefaultsOptions GetDefaultOptions(string name, CircuitBreakerConfig circuitBreakerConfig, bool isRetryEnabled, bool isRetryAfterEnabled)
        {
            var options = GetDefaultOptions(name, circuitBreakerConfig, isRetryEnabled ? new HttpRetryDetectionStrategy() : null, true);
            if (options.Retry != null)
            {
                options.Retry.RetryAfter = isRetryAfterEnabled;
            }

            return options;
        }

        public static ClientDefaultsOptions GetDefaultOptions(string name, CircuitBreakerConfig circuitBreakerConfig, HttpRetryDetectionStrategy retryStrategy, bool isCircuitBreakerEnabled)
        {
            var options = new ClientDefaultsOptions();
            if (retryStrategy != null)
            {
                options.Retry = new RetryOptions
                {
                    HandlerName = name + "-Retry",
                    LinkName = name + "-RetryLink",
                    GetStrategy = _ => retryStrategy
                };
            }

            if (isCircuitBreakerEnabled && circuitBreakerConfig != null)
            {
                options.GetCircuitBreakerPolicy = _ => Policy<IRestClientContext>
                    .Handle<HttpRequestException>()
                    .OrResult(context => (int?)context.ResponseContext.HttpResponse?.StatusCode >= 500)
                    .AdvancedCircuitBreakerAsync(circuitBreakerConfig.FailureThreshold, circuitBreakerConfig.SamplingWindow,
                        circuitBreakerConfig.MinimumThroughput, circuitBreakerConfig.DurationOfBreak)
                    .WithPolicyKey(circuitBreakerConfig.Name ?? name);
            }

            return options;
        }

        /// <summary>
        /// Adds these defaults' retry and circuit breaker to <paramref name="builder"/>.
        /// </summary>
        internal void ApplyTo(IRestClientPipelineBuilder builder, IServiceProvider serviceProvider)
        {
            if (Retry != null)
            {
                builder.WithRetry(Retry.HandlerName,
                    new ExponentialBackoff(Retry.Retries, Retry.Min, Retry.Max, Retry.Delta, Retry.FirstFastRetry),
                    Retry.GetStrategy(serviceProvider),
                    Retry.LinkName,
                    Retry.RetryAfter);
            }

            if (GetCircuitBreakerPolicy != null)
            {
                builder.WithCircuitBreaker(GetCircuitBreakerPolicy(serviceProvider));
            }
        }
    }

    public class RetryOptions
    {
        public string HandlerName { get; set; }

        public string LinkName { get; set; }

        public int Retries { get; set; } = 3;

        public TimeSpan Min { get; set; } = TimeSpan.FromMilliseconds(200);

        public TimeSpan Max { get; set; } = TimeSpan.FromSeconds(10);

        public TimeSpan Delta { get; set; } = TimeSpan.FromMilliseconds(400);

        public bool FirstFastRetry { get; set; } = true;

        /// <summary>
        /// Whether a reply's Retry-After wait takes the place of the backoff's.
        /// </summary>
        public bool RetryAfter { get; set; }

        public Func<IServiceProvider, HttpRetryDetectionStrategy> GetStrategy { get; set; }
    }
}
