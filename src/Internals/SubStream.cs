/*
 * Exposes a read-only window of a seekable base stream, length bytes long and starting at offset,
 * with Position, Seek and every read measured from the window start. Positions map to the base
 * stream by adding _offset, and results map back by subtracting it. Reads are clamped so they
 * never pass the window end, even when the base stream holds more. Reads go straight to the base
 * stream at its current position, so nothing else should move the base stream while the window is
 * in use.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Autodesk.Extensions;
using Autodesk.Extensions.Streams;

namespace Autodesk.Storage.Client.Internals
{
    public class SubStream : ReadOnlyStream
    {
        private readonly long _offset;

        public SubStream([NotNull] Stream baseStream, long offset, long length, bool disposeUnderlying = true)
            : base(baseStream, disposeUnderlying, true)
        {
            Check.IsNotNull(baseStream, nameof(baseStream));
            Check.IsPositiveOrZero(offset, nameof(offset));
            Check.IsPositive(length, nameof(length));

            // With a base length of 100 and an offset of 90, lengths up to 10 pass and 11 fails
            // the next check; an offset of 100 fails here.
            if (offset >= baseStream.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), offset, "Requested offset exceeds actual stream contents");
            }

            if (offset + length > baseStream.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(length), length, "Requested length exceeds actual stream contents");
            }

            _offset = offset;
            // Length is the window size, not the base stream's length.
            Length = length;

            // Will throw if not seekable
            baseStream.Position = offset;
        }

        #region Stream overrides
        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public override long Length { get; }

        public override long Position
        {
            // With _offset 90 and the base at 95, this gives 5.
            get => base.Position - _offset;

            set
            {
                Check.IsPositiveOrZero(value, nameof(value));
                // A value equal to Length is allowed and places the window at its end.
                if (value > Length)
                {
                    throw new NotSupportedException("Read-only streams are not expandable");
                }

                base.Position = value + _offset;
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            long actualOffset;
            switch (origin)
            {
            case SeekOrigin.Begin:
                if (offset < 0)
                {
                    throw new ArgumentException("Cannot seek to before the stream start", nameof(offset));
                }

                if (offset > Length)
                {
                    throw new ArgumentException("Cannot seek to after the stream end; stream is not expandable", nameof(offset));
                }

                actualOffset = offset + _offset;
                break;

            case SeekOrigin.Current:
                if (Position + offset < 0)
                {
                    throw new ArgumentException("Cannot seek to before the stream start", nameof(offset));
                }

                if (Position + offset > Length)
                {
                    throw new ArgumentException("Cannot seek to after the stream end; stream is not expandable", nameof(offset));
                }

                // A relative seek moves the base stream by the same amount, so the offset passes
                // through unchanged. From window position 3, Seek(2, Current) moves the base by 2
                // and returns 5.
                actualOffset = offset;
                break;

            case SeekOrigin.End:
                if (offset > 0)
                {
                    throw new ArgumentException("Cannot seek to after the stream end; stream is not expandable", nameof(offset));
                }

                if (Length + offset < 0)
                {
                    throw new ArgumentException("Cannot seek to before the stream start", nameof(offset));
                }

                // The base stream's end is not the window's end, so End is turned into an absolute
                // Begin seek. With Length 10 and _offset 90, Seek(-4, End) seeks the base to 96
                // and returns 6.
                actualOffset = Length + offset + _offset;
                origin = SeekOrigin.Begin;
                break;

            default:
                throw new NotSupportedException($"Missing enumeration {origin}");
            }

            return base.Seek(actualOffset, origin) - _offset;
        }

        public override int ReadByte()
        {
            // Ends at the window edge with -1, even if the base stream has more bytes.
            if (Position >= Length)
            {
                return -1;
            }

            return base.ReadByte();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!ClampCount(ref count))
            {
                return 0;
            }

            return base.Read(buffer, offset, count);
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken cancellationToken)
        {
            if (!ClampCount(ref count))
            {
                return Task.FromResult(0);
            }

            return base.ReadAsync(buffer, offset, count, cancellationToken);
        }

        /// <summary>
        /// No bytes remain, so no base read starts; the callback is still called, and EndRead
        /// recognises the marker and returns 0.
        /// </summary>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            // No bytes remain, so no base read starts; the callback is still called, and EndRead
            // recognises the marker and returns 0.
            if (!ClampCount(ref count))
            {
                // Return a dummy async handle
                var finished = new FinishedAsyncResult(state);
                // The callback runs synchronously, before BeginRead returns.
                callback?.Invoke(finished);
                return finished;
            }

            return base.BeginRead(buffer, offset, count, callback, state);
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            if (asyncResult is FinishedAsyncResult)
            {
                return 0;
            }

            return base.EndRead(asyncResult);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Shrinks count to the bytes left in the window: with Length 10, Position 7 and count 5,
        /// count becomes 3. It returns false when nothing is left, including when count is 0, so
        /// callers return 0 without touching the base stream.
        /// </summary>
        private bool ClampCount(ref int count)
        {
            if (Position + count > Length)
            {
                count = (int)(Length - Position);
            }

            return count > 0;
        }
        #endregion

        #region Nested types
        /// <summary>
        /// Marker for a read with nothing to do. It completed synchronously, and its wait handle is
        /// already set.
        /// </summary>
        private class FinishedAsyncResult : IAsyncResult
        {
            public FinishedAsyncResult(object state)
            {
                AsyncState = state;
            }

            public bool IsCompleted => true;

            /// <summary>
            /// The wait handle is created already signalled, so a caller waiting on it returns at
            /// once.
            /// </summary>
            public System.Threading.WaitHandle AsyncWaitHandle { get; } = new System.Threading.ManualResetEvent(true);

            public object AsyncState { get; }

            public bool CompletedSynchronously => true;
        }
        #endregion
    }
}
