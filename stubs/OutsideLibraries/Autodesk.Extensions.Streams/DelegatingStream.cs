// Stand-in for the outside library Autodesk.Extensions.Streams: a pass-through stream.
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Extensions.Streams
{
    public class DelegatingStream : Stream
    {
        private readonly Stream _inner;
        private readonly bool _disposeUnderlying;

        public DelegatingStream(Stream inner, bool disposeUnderlying)
        {
            Check.IsNotNull(inner, nameof(inner));
            _inner = inner;
            _disposeUnderlying = disposeUnderlying;
        }

        public override bool CanRead => _inner.CanRead;

        public override bool CanSeek => _inner.CanSeek;

        public override bool CanWrite => _inner.CanWrite;

        public override long Length => _inner.Length;

        public override long Position
        {
            get => _inner.Position;
            set => _inner.Position = value;
        }

        public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, count);

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            => _inner.ReadAsync(buffer, offset, count, cancellationToken);

        public override void Write(byte[] buffer, int offset, int count) => _inner.Write(buffer, offset, count);

        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            => _inner.WriteAsync(buffer, offset, count, cancellationToken);

        public override long Seek(long offset, SeekOrigin origin) => _inner.Seek(offset, origin);

        public override void SetLength(long value) => _inner.SetLength(value);

        public override void Flush() => _inner.Flush();

        public override Task FlushAsync(CancellationToken cancellationToken) => _inner.FlushAsync(cancellationToken);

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
