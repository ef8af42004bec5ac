/*
 * Options shared by the storage client variants: REST options, retry settings and circuit breaker
 * settings, turned into client defaults.
 */
using System;
using Autodesk.Http;
using Autodesk.Http.CircuitBreaker;
using Autodesk.Http.DevPortal;

namespace Autodesk.Storage.Client
{
	public class StorageSharedOptions
	{
		public RestClientOptions RestClientOptions { get; set; } = new RestClientOptions();

		public int Retries { get; set; } = 3;

		public bool RetryAfter { get; set; } = true;

		protected StorageSharedOptions()
		{
			// Breaks for 15 seconds once 60% of at least 16 requests in a 13-second window have
			// failed.
			CircuitBreaker = new CircuitBreakerConfig
			{
				DurationOfBreak = TimeSpan.FromSeconds(15),
				FailureThreshold = 0.6d,
				MinimumThroughput = 16,
				Name = "IStorageClient-CircuitBreaker",
				SamplingWindow = TimeSpan.FromSeconds(13)
			};
		}

		public CircuitBreakerConfig CircuitBreaker { get; set; }

		protected ClientDefaultsOptions GetDefaultOptions(PipelineOptions oauthOptions)
		{
			// A Retries value of zero or less turns retry off and keeps the library's default
			// count. For example, Retries = 5 turns retry on and sets the count to 5.
			var res = ClientDefaultsOptions.GetDefaultOptions("IStorageClient", CircuitBreaker, Retries > 0, RetryAfter);
			if (Retries > 0)
			{
				res.Retry.Retries = Retries;
			}

			res.RestClientOptions = RestClientOptions;
			res.OAuth2Options = oauthOptions;
			return res;
		}
	}
}
