// Stand-in for the outside library Autodesk.Http.Fluent.Implementation: fills a response of the caller's own type.
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Http.Fluent.Implementation
{
    public abstract class ErrorResponseMarshaller<T> where T : FluentResponse
    {
        /// <summary>
        /// Called on a successful reply; a failed one goes to the request's failure function instead.
        /// </summary>
        protected abstract Task MarshalAsync(T output, HttpResponseMessage input, CancellationToken ct);

        internal Task MarshalResponseAsync(T output, HttpResponseMessage input, CancellationToken ct) => MarshalAsync(output, input, ct);
    }
}
