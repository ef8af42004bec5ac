/*
 * Contract for running a token-taking async function with retries, returning its result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Storage.Client.Internal
{
  public interface IStorageServiceUploadRetrier
  {
    Task<TResult> Retry<TResult>(Func<CancellationToken, Task<TResult>> function, CancellationToken ct = default);
  }
}
