// Stand-in for the outside library Autodesk.Http.Pipeline: the handlers that build, guard and send a request.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http.Retry;
using Polly;

namespace Autodesk.Http.Pipeline
{
    /// <summary>
    /// Builds <see cref="RequestContext.HttpRequest"/> from the <see cref="RestRequest"/>, anew for each try.
    /// </summary>
    public class RequestMarshallingHandler : RestClientPipelineDelegatingHandler
    {
        private readonly RestClientOptions _options;

        public RequestMarshallingHandler(RestClientOptions options)
        {
            _options = options;
        }

        public override Task InvokeAsync(IRestClientContext context, CancellationToken cancellationToken)
        {
            var request = context.RequestContext.Request;
            var http = new HttpRequestMessage(request.Method, BuildUri(request)) { Content = request.Body?.Invoke() };
            foreach (var header in request.Headers)
            {
                if (!http.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    http.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            context.RequestContext.HttpRequest = http;
            return base.InvokeAsync(context, cancellationToken);
        }

        private Uri BuildUri(RestRequest request)
        {
            var relative = string.Join("/", request.PathFragments);
            if (request.QueryItems.Count > 0)
            {
                relative += "?" + string.Join("&", request.QueryItems.Select(q => Uri.EscapeDataString(q.Key) + "=" + Uri.EscapeDataString(q.Value)));
            }

            if (_options?.BaseAddress == null)
            {
                return new Uri(relative, UriKind.Relative);
            }

            var baseAddress = _options.BaseAddress.ToString();
            return new Uri(new Uri(baseAddress.EndsWith("/") ? baseAddress : baseAddress + "/"), relative);
        }
    }

    /// <summary>
    /// The last step: signs the request when a signer is set, sends it and puts the response in the context.
    /// </summary>
    internal sealed class HttpSendingHandler : RestClientPipelineDelegatingHandler
    {
        private readonly HttpClient _client;
        private readonly RestClientOptions _options;

        public HttpSendingHandler(HttpClient client, RestClientOptions options)
        {
            _client = client;
            _options = options;
        }

        public override async Task InvokeAsync(IRestClientContext context, CancellationToken cancellationToken)
        {
            var signer = _options?.Authorization?.CustomSigner;
            if (signer != null)
            {
                await signer.SignAsync(context.RequestContext.HttpRequest, cancellationToken).ConfigureAwait(false);
            }

            var http = await _client.SendAsync(context.RequestContext.HttpRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            if (http.StatusCode == HttpStatusCode.Unauthorized)
            {
                signer?.OnUnauthorized();
            }

            var response = context.RequestContext.Request.CreateResponse();
            response.StatusCode = http.StatusCode;
            response.Headers = new Fluent.ResponseHeaders(http);
            context.ResponseContext.HttpResponse = http;
            context.ResponseContext.Response = response;
            context.ResponseContext.Sent = true;
        }
    }

    internal sealed class RetryHandler : RestClientPipelineDelegatingHandler
    {
        private readonly ExponentialBackoff _backoff;
        private readonly HttpRetryDetectionStrategy _strategy;
        private readonly bool _retryAfter;

        public RetryHandler(ExponentialBackoff backoff, HttpRetryDetectionStrategy strategy, bool retryAfter)
        {
            _backoff = backoff;
            _strategy = strategy ?? new HttpRetryDetectionStrategy();
            _retryAfter = retryAfter;
        }

        public override async Task InvokeAsync(IRestClientContext context, CancellationToken cancellationToken)
        {
            for (var retry = 0; ; retry++)
            {
                context.ResponseContext.Response = null;
                context.ResponseContext.HttpResponse = null;
                context.ResponseContext.Sent = false;
                ExceptionDispatchInfo error = null;
                try
                {
                    await base.InvokeAsync(context, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    error = ExceptionDispatchInfo.Capture(ex);
                }

                if (retry >= _backoff.RetryCount || !_strategy.ShouldRetry(context, error?.SourceException, cancellationToken))
                {
                    error?.Throw();
                    return;
                }

                var http = context.ResponseContext.HttpResponse;
                var wait = _retryAfter && http?.Headers.RetryAfter?.Delta is TimeSpan delta ? delta : _backoff.GetDelay(retry + 1);
                http?.Dispose();
                await Task.Delay(wait, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    internal sealed class CircuitBreakerHandler : RestClientPipelineDelegatingHandler
    {
        private readonly IAsyncPolicy<IRestClientContext> _policy;

        public CircuitBreakerHandler(IAsyncPolicy<IRestClientContext> policy)
        {
            _policy = policy;
        }

        public override Task InvokeAsync(IRestClientContext context, CancellationToken cancellationToken)
        {
            return _policy.ExecuteAsync(async ct =>
            {
                await base.InvokeAsync(context, ct).ConfigureAwait(false);
                return context;
            }, cancellationToken);
        }
    }

    internal sealed class ConcurrencyHandler : RestClientPipelineDelegatingHandler
    {
        private readonly SemaphoreSlim _semaphore;

        public ConcurrencyHandler(int limit)
        {
            _semaphore = new SemaphoreSlim(limit);
        }

        public override async Task InvokeAsync(IRestClientContext context, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await base.InvokeAsync(context, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
