// Stand-in for the outside library Autodesk.Http.OAuth.Implementation: signs requests with a desktop user's token.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Http.OAuth.Implementation
{
    public class DesktopRequestSigner : IRequestSigner
    {
        private readonly Func<CancellationToken, Task<string>> _tokenProvider;
        private readonly Action _invalidate;

        public DesktopRequestSigner(Func<CancellationToken, Task<string>> tokenProvider, Action invalidate)
        {
            _tokenProvider = tokenProvider;
            _invalidate = invalidate;
        }

        public async Task SignAsync(HttpRequestMessage request, CancellationToken ct)
        {
            var token = await _tokenProvider(ct).ConfigureAwait(false);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        /// <summary>
        /// The provider's token was refused: the owner of the token is told to drop it.
        /// </summary>
        public void OnUnauthorized() => _invalidate?.Invoke();
    }
}
