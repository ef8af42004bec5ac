using System;
using Autodesk.Http;
using Autodesk.Http.CircuitBreaker;
using Autodesk.Http.DevPortal;

namespace Autodesk.Storage.Client
{
    /// <summary>
    /// S3 Options
    /// </summary>
    public class S3Options
    {
        /// <summary>
        /// Number of retries for S3 calls
        /// </summary>
        public int Retries { get; set; } = 3;

        /// <summary>
        /// Batch Size of concurrent Urls to the same file
        /// </summary>
        public int UploadUrlBatchSize { get; set; } = 5;

        /// <summary>
        /// Renewal intervals for URl's to upload to.
        /// </summary>
        public TimeSpan UploadUrlRefreshTime { get; set; } = TimeSpan.FromSeconds(5);

        /// <inheritdoc />
        public S3Options()
        {
            // Breaker settings: it opens for 15 seconds once at least 16 calls in a rolling 13
            // second window have a failure rate of 60 percent or more, for example 10 failures out
            // of 16.
            CircuitBreaker = new CircuitBreakerConfig
            {
                DurationOfBreak = TimeSpan.FromSeconds(15),
                FailureThreshold = 0.6, // aka fail 60% of operations (assuming all operations are considered)
                MinimumThroughput = 16,
                Name = "IS3Client-CircuitBreaker",
                SamplingWindow = TimeSpan.FromSeconds(13) // this is a rolling period window. After X amount of time passes, consider an operation failed or successful, and remove it from tracking.
            };
        }
        
        /// <summary>
        /// Rest Client Options
        /// </summary>
        public RestClientOptions RestClientOptions { get; set; } = new RestClientOptions();

        /// <summary>
        /// Circuit Breaker Settings
        /// </summary>
        public CircuitBreakerConfig CircuitBreaker { get; set; }
        
        /// <summary>
        /// Max Number of Concurrent uploads
        /// </summary>
        public int ConcurrencyLimit { get; set; }

        /// <summary>
        /// Get's a default options class
        /// </summary>
        /// <returns></returns>
        public ClientDefaultsOptions GetDefaultOptions()
        {
            // The breaker configuration is passed in, but it stays disabled here. Zero or negative
            // retries give no retry strategy.
            var options = ClientDefaultsOptions.GetDefaultOptions(nameof(IS3Client),
                CircuitBreaker,
                retryStrategy: Retries > 0 ? new S3RetryDetectionStrategy() : null,
                isCircuitBreakerEnabled: false);

            // Only a positive count overrides the default retry count, so 0 keeps the library
            // default while retries stay off.
            if (Retries > 0)
                options.Retry.Retries = Retries;

            options.RestClientOptions = RestClientOptions;

            return options;
        }
    }
}
