/*
 * Splits a stream that cannot seek into parts of at most partSize bytes, each copied into its own
 * MemoryStream so it can be re-read and measured on its own. MoveNextAsync fills the next part
 * through GetNextPartAsync, has the progress wrapper wrap it with the zero-based part index and
 * the optional total size, keeps the wrapped stream in a list and exposes it as Current. A part
 * that comes back empty ends the enumeration. Every wrapped part stays alive until Dispose, and
 * calls must not overlap, since each one reads onward from the shared input and advances the
 * shared part counter.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions;
using Autodesk.Storage.Client.Progress;

namespace Autodesk.Storage.Client.Internals
{
    public sealed class NonSeekablePartsEnumerator : IStorageAsyncEnumerator<Stream>, IDisposable
    {
        /// <summary>
        /// Size asked of the shared array pool for the copy buffer, 81,920 bytes; the pool may hand
        /// back a larger array, so the loop uses buffer.Length.
        /// </summary>
        private const int BufferSize = 20 * 4096;

        [NotNull]
        private readonly Stream _input;

        [NotNull]
        private readonly List<Stream> _disposables;

        [NotNull]
        private readonly IUploadProgressWrapper _progressWrapper;

        [CanBeNull]
        private readonly IProgress<UploadProgress> _progress;
        private readonly int _partSize;
        private readonly long? _totalSize;
        /// <summary>
        /// Zero-based index of the next part; it is given to the progress wrapper and then
        /// incremented, so the first part reports index 0.
        /// </summary>
        private int _countSoFar;

        /// <summary>
        /// totalSize may be null when the input length is unknown; when given it must be positive,
        /// like partSize.
        /// </summary>
        public NonSeekablePartsEnumerator([NotNull] Stream input, [NotNull] IUploadProgressWrapper progressWrapper, [CanBeNull] IProgress<UploadProgress> progress, int partSize, long? totalSize)
        {
            Check.IsNotNull(input, nameof(input));
            Check.IsNotNull(progressWrapper, nameof(progressWrapper));
            Check.IsPositive(partSize, nameof(partSize));

            if (totalSize != null)
            {
                Check.IsPositive(totalSize.Value, nameof(totalSize));
            }

            _input = input;
            _partSize = partSize;
            _progressWrapper = progressWrapper;
            _progress = progress;

            _totalSize = totalSize;
            _disposables = new List<Stream>();
        }

        public async System.Threading.Tasks.Task<bool> MoveNextAsync(CancellationToken ct)
        {
            var nextPart = await GetNextPartAsync(_input, ct).ConfigureAwait(false);

            // An empty part means the input is exhausted. An empty input ends on the first call,
            // and an input whose length is an exact multiple of partSize ends on the call after
            // its last full part.
            if (nextPart.Length == 0)
            {
                nextPart.Dispose();
                Current = null;
                return false;
            }

            // The part is wrapped before it is stored, so the list holds and later disposes the
            // wrapper; if wrapping throws, WrapProgressStream hands the bare part to
            // IgnoreCatch.AndDispose before rethrowing.
            var wrappedPart = WrapProgressStream(_progress, nextPart, _countSoFar, _totalSize);

            _disposables.Add(wrappedPart);
            Current = wrappedPart;
            _countSoFar++;
            return true;
        }

        public Stream Current { get; private set; }

        [NotNull]
        [ItemNotNull]
        public async System.Threading.Tasks.Task<Stream> GetNextPartAsync(Stream input, CancellationToken ct)
        {
            // Capacity is preset to a full part so writing up to partSize bytes needs no regrowth.
            var partStream = new MemoryStream { Capacity = _partSize };
            try
            {
                var buffer = ArrayPool<byte>.Shared.Rent(BufferSize);
                try
                {
                    long writtenSoFar = 0;
                    do
                    {
                        // Reads no more than the bytes still missing from the part. With partSize
                        // 100,000 and an 81,920-byte buffer, the first read asks for 81,920 and
                        // the second for 18,080, after which the loop ends.
                        var readAmount = Math.Min(_partSize - (int)writtenSoFar,
                            buffer.Length);
                        var actuallyRead = await input.ReadAsync(buffer, 0, readAmount, ct)
                                                      .ConfigureAwait(false);
                        // A zero-byte read means the input has ended; the part keeps whatever was
                        // read, which may be nothing.
                        if (actuallyRead == 0)
                            break;
                        writtenSoFar += actuallyRead;

                        await partStream.WriteAsync(buffer, 0, actuallyRead, ct)
                                        .ConfigureAwait(false);
                    }
                    while (partStream.Length < _partSize);
                }
                finally
                {
                    ArrayPool<byte>.Shared.Return(buffer);
                }

                // Rewound so the consumer and the progress wrapper read the part from its first
                // byte.
                partStream.Position = 0;
                return partStream;
            }
            catch (Exception) when (IgnoreCatch.AndDispose(partStream))
            {
                throw;
            }
        }

        /// <summary>
        /// Disposes every part handed out, including Current, so no part may be used after the
        /// enumerator is disposed.
        /// </summary>
        public void Dispose()
        {
            foreach (var disposable in _disposables)
            {
                disposable.Dispose();
            }
        }

        [NotNull]
        private Stream WrapProgressStream([CanBeNull] IProgress<UploadProgress> progress, [NotNull] Stream stream, int part, long? totalLength)
        {
            try
            {
                return _progressWrapper.WrapStreamWithReporting(stream, progress, part, totalLength);
            }
            catch (Exception) when (IgnoreCatch.AndDispose(stream))
            {
                throw;
            }
        }
    }
}
