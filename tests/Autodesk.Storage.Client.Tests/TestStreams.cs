/*
 * These are helpers for the transfer tests. RecordingProgress keeps every report in a concurrent
 * queue, since parallel uploads can report from several threads, and its optional callback lets a
 * test act mid-transfer, for example by cancelling. ForwardOnlyStream hides its length and refuses
 * seeking, caps the size of each read to force short reads, and can stall an asynchronous read
 * until it is cancelled. TestData makes bytes that are the same on every run and hashes them to
 * lowercase SHA-1 hex.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Storage.Client.Tests
{
    /// <summary>
    /// Records each report as it is made, on the reporting thread.
    /// </summary>
    public sealed class RecordingProgress<T> : IProgress<T>
    {
        private readonly Action<T> _onReport;

        public RecordingProgress(Action<T> onReport = null)
        {
            _onReport = onReport;
        }

        public ConcurrentQueue<T> Reports { get; } = new ConcurrentQueue<T>();

        public void Report(T value)
        {
            // The report is queued before the callback runs, so a report that triggers
            // cancellation is still recorded.
            Reports.Enqueue(value);
            _onReport?.Invoke(value);
        }
    }

    /// <summary>
    /// A stream that can only be read forwards, a few bytes at a time at most. Once stallAt bytes
    /// are read, an asynchronous read waits until its reader cancels it.
    /// </summary>
    public sealed class ForwardOnlyStream : Stream
    {
        private readonly Stream _inner;
        private readonly int _maximumRead;
        private readonly long _stallAt;

        public ForwardOnlyStream(byte[] data, int maximumRead = int.MaxValue, long stallAt = long.MaxValue)
        {
            _inner = new MemoryStream(data);
            _maximumRead = maximumRead;
            _stallAt = stallAt;
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Each read is capped at maximumRead; with a cap of 7, asking for 100 bytes returns at
        /// most 7.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, Math.Min(count, _maximumRead));

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            // The check uses the position before reading, so one read that starts below stallAt
            // can cross it; only the next asynchronous read stalls, and the synchronous Read never
            // does.
            if (_inner.Position >= _stallAt)
            {
                // An infinite delay ends only when the token is cancelled, and then it throws.
                await Task.Delay(Timeout.Infinite, cancellationToken);
            }

            return Read(buffer, offset, count);
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }

    public static class TestData
    {
        public static byte[] Random(int length)
        {
            var data = new byte[length];
            // Seeding with the length gives the same bytes for the same length on every run.
            new Random(length).NextBytes(data);
            return data;
        }

        /// <summary>
        /// The hex is lowercase, the form the SHA-1 comparisons in the tests use.
        /// </summary>
        public static string Sha1(byte[] data) => Convert.ToHexStringLower(SHA1.HashData(data));
    }
}
