// Stand-in for the outside library Autodesk.Http: copies a download, opening it again where a broken transfer stopped.
using System;
using System.Buffers;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Http
{
    public interface IResumableStreamCopier
    {
        /// <summary>
        /// Copies <paramref name="source"/> into <paramref name="destination"/>, reporting the bytes copied so
        /// far; when reading breaks, <paramref name="reopenAt"/> gives the source again from that count on.
        /// </summary>
        /// <returns>The number of bytes copied.</returns>
        Task<long> CopyAsync(Stream source,
            Func<long, CancellationToken, Task<Stream>> reopenAt,
            Stream destination,
            int bufferSize,
            IProgress<long> progress,
            CancellationToken ct);
    }

    public class ResumableStreamCopier : IResumableStreamCopier
    {
        private const int MaximumReopens = 3;

        public async Task<long> CopyAsync(Stream source, Func<long, CancellationToken, Task<Stream>> reopenAt, Stream destination, int bufferSize, IProgress<long> progress, CancellationToken ct)
        {
            var buffer = ArrayPool<byte>.Shared.Rent(bufferSize);
            long copied = 0;
            var reopens = 0;
            try
            {
                while (true)
                {
                    int read;
                    try
                    {
                        read = await source.ReadAsync(buffer, 0, bufferSize, ct).ConfigureAwait(false);
                    }
                    catch (Exception ex) when ((ex is IOException || ex is HttpRequestException) && reopens < MaximumReopens && !ct.IsCancellationRequested)
                    {
                        reopens++;
                        source.Dispose();
                        source = await reopenAt(copied, ct).ConfigureAwait(false);
                        continue;
                    }

                    if (read == 0)
                    {
                        return copied;
                    }

                    await destination.WriteAsync(buffer, 0, read, ct).ConfigureAwait(false);
                    copied += read;
                    progress?.Report(copied);
                }
            }
            finally
            {
                source.Dispose();
                ArrayPool<byte>.Shared.Return(buffer);
            }
        }
    }
}
