/*
 * Computes the MD5 of a whole stream as a hex string inside a tracing span, reading it in chunks
 * through a rented buffer. The stream is rewound both before and after hashing, so a caller can
 * hash a part and then send the same stream from its start.
 */
using System;
using System.Buffers;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions;
using Autodesk.Extensions.Conversion;
using Autodesk.Extensions.OpenTracing;

namespace Autodesk.Storage.Client.Internals
{
    public class UploadPartHasher : IUploadPartHasher
    {
        private const int ChecksumBufferSize = 81920;
        
        public UploadPartHasher(IOpenInternalTracer tracer)
        {
            Check.IsNotNull(tracer, nameof(tracer));
            
            _tracer = tracer;
        }
        
        public async Task<string> GetStreamMd5(Stream input, CancellationToken ct)
        {
            using var tracingScope = _tracer.CreateActiveInternalSpan(TracingConstants.SpanNameStreamChecksum);

            try
            {
                string hash = await GetStreamMd5Impl(input, ct).ConfigureAwait(false);
                
                return hash;
            }
            catch (Exception ex) when (tracingScope.IgnoreAndTag(ex))
            {
                throw;
            }
        }

        private async Task<string> GetStreamMd5Impl(Stream input, CancellationToken ct)
        {
            Check.IsNotNull(input, nameof(input));

            // Rewinding means earlier reads don't shorten the hash; a stream that can't seek
            // throws here.
            input.Position = 0;

            // The rented array may be longer than 81920 bytes; each read uses its full length.
            var buffer = ArrayPool<byte>.Shared.Rent(ChecksumBufferSize);
            try
            {
                using (MD5 crypto = MD5.Create())
                {
                    int readCount;
                    do
                    {
                        readCount = await input.ReadAsync(buffer, 0, buffer.Length, ct).ConfigureAwait(false);
                        // The final zero-byte read is passed in as well, adding nothing to the
                        // digest before the loop ends.
                        crypto.TransformBlock(buffer, 0, readCount, null, 0);
                    } while (readCount != 0);
                    
                    // An empty final block completes the digest so Hash can be read.
                    crypto.TransformFinalBlock(buffer, 0, 0);
                    input.Position = 0;

                    return crypto.Hash.ToHexString();
                }
            }
            finally
            {
                // Returning the array in finally keeps the pool balanced even when a read throws
                // or is cancelled.
                ArrayPool<byte>.Shared.Return(buffer);
            }
        }

        private readonly IOpenInternalTracer _tracer;
    }
}
