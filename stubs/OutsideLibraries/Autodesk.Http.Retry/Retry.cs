// Stand-in for the outside library Autodesk.Http.Retry: which failures are tried again, and how long to wait between tries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;

namespace Autodesk.Http.Retry
{
    public class HttpRetryDetectionStrategy
    {
        public ICollection<HttpStatusCode> RetryOnCodes { get; } = new HashSet<HttpStatusCode>
        {
            HttpStatusCode.RequestTimeout,
            HttpStatusCode.TooManyRequests,
            HttpStatusCode.InternalServerError,
            HttpStatusCode.BadGateway,
            HttpStatusCode.ServiceUnavailable,
            HttpStatusCode.GatewayTimeout
        };

        /// <summary>
        /// A transport failure or a timeout is tried again, and so is a reply with one of <see cref="RetryOnCodes"/>;
        /// nothing is once the caller has cancelled.
        /// </summary>
        public virtual bool ShouldRetry(IRestClientContext context, Exception ex, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            if (ex != null)
            {
                return ex is HttpRequestException || ex is IOException || ex is TimeoutException || ex is OperationCanceledException;
            }

            var status = context?.ResponseContext?.HttpResponse?.StatusCode;
            return status != null && RetryOnCodes.Contains(status.Value);
        }
    }

    public class ExponentialBackoff
    {
        public ExponentialBackoff(int retryCount, TimeSpan minBackoff, TimeSpan maxBackoff, TimeSpan deltaBackoff, bool firstFastRetry)
        {
            RetryCount = retryCount;
            MinBackoff = minBackoff;
            MaxBackoff = maxBackoff;
            DeltaBackoff = deltaBackoff;
            FirstFastRetry = firstFastRetry;
        }

        public int RetryCount { get; }

        public TimeSpan MinBackoff { get; }

        public TimeSpan MaxBackoff { get; }

        public TimeSpan DeltaBackoff { get; }

        public bool FirstFastRetry { get; }

        /// <summary>
        /// The wait before retry <paramref name="retry"/> (from 1): none for a fast first retry, else the minimum
        /// plus a delta that doubles with each retry, at most the maximum.
        /// </summary>
        public TimeSpan GetDelay(int retry)
        {
            if (FirstFastRetry && retry == 1)
            {
                return TimeSpan.Zero;
            }

            var exponent = FirstFastRetry ? retry - 2 : retry - 1;
            var milliseconds = MinBackoff.TotalMilliseconds + (Math.Pow(2, exponent) - 1) * DeltaBackoff.TotalMilliseconds;
            return TimeSpan.FromMilliseconds(Math.Min(milliseconds, MaxBackoff.TotalMilliseconds));
        }
    }
}
