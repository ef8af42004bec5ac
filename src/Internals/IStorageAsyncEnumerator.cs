/*
 * Like IAsyncEnumerator, but disposed synchronously, and each MoveNextAsync call takes its own
 * cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Storage.Client.Internals
{
    public interface IStorageAsyncEnumerator<out T> : IDisposable
    {
        T Current { get; }

        Task<bool> MoveNextAsync(CancellationToken ct);
    }
}
