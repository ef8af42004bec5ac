// Stand-in for the outside library Autodesk.Extensions.Streams: a pass-through stream that refuses writes.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Extensions.Streams
{
    /// <remarks>
    /// Only the array forms of Read and ReadAsync are passed on; the span and memory forms of
    /// <see cref="Stream"/> come back to them, so a class that narrows reads overrides just those.
    /// </remarks>
    public class ReadOnlyStream : Stream
    {
        private readonly Stream _inner;
        private readonly bool _disposeUnderlying;
        private readonly bool _allowSeek;

        /// <summary>
        /// Leaves <paramref name="inner"/> open: its owner disposes it.
        /// </summary>
        public ReadOnlyStream(Stream inner) : this(inner, false, true)
        {
        }

        public ReadOnlyStream(Stream inner, bool disposeUnderlying, bool allowSeek)
        {
            Check.IsNotNull(inner, nameof(inner));
            _inner = inner;
            _disposeUnderlying = disposeUnderlying;
            _allowSeek = allowSeek;
        }

        public override bool CanRead => _inner.CanRead;

        public override bool CanSeek => _allowSeek && _inner.CanSeek;

        public override bool CanWrite => false;

        public override long Length => _inner.Length;

        public override long Position
        {
            get => _inner.Position;
            set
            {
                if (!CanSeek) throw new NotSupportedException("Stream cannot seek");
                _inner.Position = value;
            }
        }

        public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, count);

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            => _inner.ReadAsync(buffer, offset, count, cancellationToken);

        public override int ReadByte() => _inner.ReadByte();

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (!CanSeek) throw new NotSupportedException("Stream cannot seek");
            return _inner.Seek(offset, origin);
        }

        public override void Flush()
        {
        }

        public override void SetLength(long value) => throw new NotSupportedException("Stream is read-only");

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException("Stream is read-only");

        protected override void Dispose(bool disposing)
        {
            if (disposing && _disposeUnderlying)
            {
                _inner.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
