// Stand-in for the outside library Autodesk.Http: where a client sends its requests, and how it signs them.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Http
{
    public class RestClientOptions
    {
        /// <summary>
        /// The service's base address; the path fragments of each request are appended to it.
        /// </summary>
        public Uri BaseAddress { get; set; }

        public AuthorizationOptions Authorization { get; set; } = new AuthorizationOptions();
    }

    public class AuthorizationOptions
    {
        /// <summary>
        /// Signs each request just before it is sent; none when null.
        /// </summary>
        public IRequestSigner CustomSigner { get; set; }
    }

    public interface IRequestSigner
    {
        Task SignAsync(HttpRequestMessage request, CancellationToken ct);

        /// <summary>
        /// Told when the service refused a request that this signer signed.
        /// </summary>
        void OnUnauthorized();
    }
}
