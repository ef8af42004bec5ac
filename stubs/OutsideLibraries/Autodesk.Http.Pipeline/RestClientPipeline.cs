// Stand-in for the outside library Autodesk.Http.Pipeline: the chain of handlers a request goes through.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Http.Pipeline
{
    public interface IRestClientPipeline
    {
        /// <summary>
        /// Inserts <paramref name="handler"/> directly after the first handler of type <typeparamref name="T"/>.
        /// </summary>
        void AddHandlerAfter<T>(RestClientPipelineDelegatingHandler handler) where T : RestClientPipelineDelegatingHandler;
    }

    public sealed class RestClientPipeline : IRestClientPipeline
    {
        private readonly List<RestClientPipelineDelegatingHandler> _handlers;

        internal RestClientPipeline(IEnumerable<RestClientPipelineDelegatingHandler> handlers)
        {
            _handlers = new List<RestClientPipelineDelegatingHandler>(handlers);
        }

        public void AddHandlerAfter<T>(RestClientPipelineDelegatingHandler handler) where T : RestClientPipelineDelegatingHandler
        {
            var index = _handlers.FindIndex(h => h is T);
            if (index < 0)
            {
                throw new InvalidOperationException($"The pipeline has no {typeof(T).Name}.");
            }

            _handlers.Insert(index + 1, handler);
        }

        internal Task InvokeAsync(RestClientContext context, CancellationToken ct) => _handlers[0].InvokeAsync(context, ct);

        internal Task InvokeAfterAsync(RestClientPipelineDelegatingHandler current, RestClientContext context, CancellationToken ct)
        {
            var next = _handlers.IndexOf(current) + 1;
            return next < _handlers.Count ? _handlers[next].InvokeAsync(context, ct) : Task.CompletedTask;
        }
    }

    /// <summary>
    /// One step of the pipeline. A handler instance may serve several pipelines: the step after it
    /// comes from the context.
    /// </summary>
    public abstract class RestClientPipelineDelegatingHandler
    {
        /// <summary>
        /// Passes the request on to the next handler, then calls <see cref="PostInvokeAsync"/>.
        /// </summary>
        public virtual async Task InvokeAsync(IRestClientContext context, CancellationToken cancellationToken)
        {
            if (context is RestClientContext { Pipeline: not null } pipelineContext)
            {
                await pipelineContext.Pipeline.InvokeAfterAsync(this, pipelineContext, cancellationToken).ConfigureAwait(false);
            }

            await PostInvokeAsync(context, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs once the response is in the context; an exception thrown here fails the try.
        /// </summary>
        public virtual Task PostInvokeAsync(IRestClientContext context, CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
