/*
 * Read-only wrapper that reports progress to an IProgress<long> after every read and seek. For a
 * seekable base stream it reports the absolute Position. For a non-seekable one it reports a
 * running total of bytes read, starting from zero. Whether the stream can seek is recorded once,
 * at construction.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions;
using Autodesk.Extensions.Streams;

namespace Autodesk.Storage.Client.Progress
{
	public class ProgressReadingStream : ReadOnlyStream
	{
		private readonly IProgress<long> _receiver;
		private readonly bool _canSeek;
		private long _readSoFar;

		public ProgressReadingStream(Stream baseStream, IProgress<long> receiver, bool disposeUnderlying = true) :
			base(baseStream, disposeUnderlying, true)
		{
			Check.IsNotNull(baseStream, nameof(baseStream));
			Check.IsNotNull(receiver, nameof(receiver));
			_canSeek = baseStream.CanSeek;
			_receiver = receiver;
			_readSoFar = 0;
			BaseStream = baseStream;
		}

		internal Stream BaseStream { get; }

		/// <summary>
		/// A null count means a seek happened. It is only valid when the stream can seek; otherwise
		/// the running total cannot be kept and this throws. Example: a seekable stream at position
		/// 500 that reads 100 bytes reports 600.
		/// </summary>
		private void UpdateProgress(int? read)
		{
			if (_canSeek)
			{
				_receiver.Report(Position);
			}
			else
			{
				if (read != null)
				{
					_readSoFar += read.Value;
					_receiver.Report(_readSoFar);
				}
				else
				{
					throw new InvalidOperationException("Failed to properly update progress - called on reading stream that can't seek without a read value");
				}
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int ret = base.Read(buffer, offset, count);
			UpdateProgress(ret);
			return ret;
		}

		public override int ReadByte()
		{
			int ret = base.ReadByte();
			// At end of stream ReadByte returns -1, which counts as zero bytes.
			UpdateProgress(ret == -1 ? 0 : 1);
			return ret;
		}

		public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
		{
			int read = await base.ReadAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
			UpdateProgress(read);
			return read;
		}

		public override long Position
		{
			get => base.Position;
			set
			{
				base.Position = value;
				UpdateProgress(null);
			}
		}

		/// <summary>
		/// Seeking reports the new position, so the reported value can go backwards.
		/// </summary>
		public override long Seek(long offset, SeekOrigin origin)
		{
			var ret = base.Seek(offset, origin);
			UpdateProgress(null);
			return ret;
		}

		public override int EndRead(IAsyncResult asyncResult)
		{
			int ret = base.EndRead(asyncResult);
			UpdateProgress(ret);
			return ret;
		}
	}
}
