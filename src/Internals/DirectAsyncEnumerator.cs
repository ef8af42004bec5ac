/*
 * Adapts an ordinary IEnumerable to the asynchronous storage enumerator interface. The source is
 * enumerated in memory, so each async step finishes synchronously.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions;

namespace Autodesk.Storage.Client.Internals
{
	public sealed class DirectAsyncEnumerator<T> : IStorageAsyncEnumerator<T>
	{
		private readonly IEnumerator<T> _enumerator;

		public DirectAsyncEnumerator(IEnumerable<T> input)
		{
			Check.IsNotNull(input, nameof(input));
			_enumerator = input.GetEnumerator();
		}

		public T Current => _enumerator.Current;

		/// <summary>
		/// Cancellation is checked before each step; the next item is then returned as an
		/// already-completed task.
		/// </summary>
		public Task<bool> MoveNextAsync(CancellationToken ct)
		{
			ct.ThrowIfCancellationRequested();

			return Task.FromResult(_enumerator.MoveNext());
		}

		public void Dispose()
		{
			_enumerator?.Dispose();
		}
	}
}
