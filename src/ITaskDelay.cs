using System;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Storage.Client
{
  /// <summary>
  /// An abstraction for a task delay mechanism.
  /// </summary>
  public interface ITaskDelay
  {
    /// <summary>
    /// Delay the task by the specified time span.
    /// </summary>
    /// <param name="timeSpan">The <see cref="TimeSpan" />.</param>
    /// <param name="ctx">The <see cref="CancellationToken" />.</param>
    /// <returns>A <see cref="Task" />.</returns>
    Task Delay(TimeSpan timeSpan, CancellationToken ctx);
  }
}
