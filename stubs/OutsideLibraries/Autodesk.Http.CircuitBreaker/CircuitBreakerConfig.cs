// Stand-in for the outside library Autodesk.Http.CircuitBreaker: the settings of a circuit breaker.
using System;

namespace Autodesk.Http.CircuitBreaker
{
    public class CircuitBreakerConfig
    {
        public string Name { get; set; }

        /// <summary>
        /// The share of failed calls, from 0 to 1, that opens the breaker.
        /// </summary>
        public double FailureThreshold { get; set; }

        public TimeSpan SamplingWindow { get; set; }

        public int MinimumThroughput { get; set; }

        public TimeSpan DurationOfBreak { get; set; }
    }
}
