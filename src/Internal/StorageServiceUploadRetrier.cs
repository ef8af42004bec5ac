using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http;

namespace Autodesk.Storage.Client.Internal
{
  /// <summary>
  /// A single-purpose retrier created for handling upload retries.
  /// </summary>
  public class StorageServiceUploadRetrier : IStorageServiceUploadRetrier
  {
    private readonly ITaskDelay taskDelay;

    private const int MaximumAttempts = 4;
    private const int InitialDelayInSeconds = 3;

    /// <summary>
    /// Initializes a new instance of the <see cref="StorageServiceUploadRetrier" /> class.
    /// </summary>
    /// <param name="taskDelay">The <see cref="ITaskDelay" /> to be used as the delay between tries.</param>
    public StorageServiceUploadRetrier(ITaskDelay taskDelay)
    {
      this.taskDelay = taskDelay;
    }

    /// <summary>
    /// Making it possible to retry an <see cref="Task{TResult}" />.
    /// </summary>
    /// <typeparam name="TResult">The type of the <see cref="Task{TResult}" />.</typeparam>
    /// <param name="function">The function which will be called and re-attempted if failed.</param>
    /// <param name="ct">The <see cref="CancellationToken"/>.</param>
    /// <returns>The result <see cref="Task{TResult}" />.</returns>
    /// <exception cref="StorageServiceException">When the number of attempts have been reached and the last attempt has thrown StorageServiceException.</exception>
    /// <exception cref="HttpResponseException">When the number of attempts have been reached and the last attempt has thrown HttpResponseException.</exception>
    /// <exception cref="HttpRequestException">When the number of attempts have been reached and the last attempt has thrown HttpRequestException.</exception>
    /// <exception cref="OperationCanceledException">When the number of attempts have been reached and the last attempt has thrown OperationCanceledException or the CancellationToken has been canceled.</exception>
    public async Task<TResult> Retry<TResult>(Func<CancellationToken, Task<TResult>> function, CancellationToken ct)
    {
      // Attempts are counted from 1, so attempt equals MaximumAttempts on the fourth and last try.
      var attempt = 1;

      // Each handled exception is rethrown only on the last attempt; earlier failures fall through
      // to the delay.
      while (attempt <= MaximumAttempts)
      {
        try
        {
          var response = await function(ct).ConfigureAwait(false);

          return response;
        }
        catch (StorageServiceException)
        {
          if (attempt == MaximumAttempts)
          {
            throw;
          }
        }
        catch (HttpResponseException)
        {
          if (attempt == MaximumAttempts)
          {
            throw;
          }
        }
        catch (HttpRequestException)
        {
          if (attempt == MaximumAttempts)
          {
            throw;
          }
        }
        catch (OperationCanceledException)
        {
          // Cancellation that the caller requested is rethrown at once; a cancellation with the
          // token still clear, such as a timeout, is retried.
          if (attempt == MaximumAttempts || ct.IsCancellationRequested)
          {
            throw;
          }
        }

        // The delay grows linearly, 3, 6 and then 9 seconds between the four attempts, 18 seconds
        // in total.
        int delay = InitialDelayInSeconds * attempt;
        // Cancelling the token during the wait makes the delay throw, which ends the retries.
        await this.taskDelay.Delay(TimeSpan.FromSeconds(delay), ct).ConfigureAwait(false);

        attempt++;
      }

      // This is reached only if MaximumAttempts is below 1, because the last attempt always
      // returns or rethrows.
      throw new InvalidOperationException("The code should have either returned the result of the function call or thrown the appropriate handled exception.");
    }
  }
}
