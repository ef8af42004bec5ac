using System;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Storage.Client.Internal
{
  /// <summary>
  /// A <see cref="Task" /> delay internal wrapper.
  /// </summary>
  public class TaskDelay : ITaskDelay
  {
    /// <summary>
    /// Delay the task by the specified time span.
    /// </summary>
    /// <param name="timeSpan">The <see cref="TimeSpan" />.</param>
    /// <param name="ctx">The <see cref="CancellationToken" />.</param>
    /// <returns>The <see cref="Task.Delay(TimeSpan, CancellationToken)" />.</returns>
    public Task Delay(TimeSpan timeSpan, CancellationToken ctx)
    {
      // The delay sits behind ITaskDelay so the retrier's waits can be replaced without real time
      // passing.
      return Task.Delay(timeSpan, ctx);
    }
  }
}
