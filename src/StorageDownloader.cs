using System;
using Autodesk.Extensions;
using Autodesk.Extensions.OpenTracing;
using Autodesk.Http;
using Autodesk.Storage.Client.Internals;
using Microsoft.Extensions.Logging;

namespace Autodesk.Storage.Client
{
	public class StorageDownloader : IStorageDownloader
	{
		private readonly ILogger<StorageDownloader> _logger;
		private readonly IStorageClient _client;
		private readonly IResumableStreamCopier _copier;
		private readonly IDownloadStreamHasherFactory _hasherFactory;
		private readonly IOpenInternalTracer _tracer;
		private readonly IS3Client _s3Client;

		/// <summary>
		/// 81920 bytes (80 KiB) matches the default Stream.CopyTo buffer and stays under the
		/// 85,000-byte large object heap threshold.
		/// </summary>
		private const int BufferSize = 81920;

		public StorageDownloader(
			ILogger<StorageDownloader> logger,
			IStorageClient client,
			IS3Client s3Client,
			IResumableStreamCopier copier,
			IDownloadStreamHasherFactory hasherFactory,
			IOpenInternalTracer tracer)
		{
			Check.IsNotNull(logger, nameof(logger));
			Check.IsNotNull(client, nameof(client));
			Check.IsNotNull(copier, nameof(copier));
			Check.IsNotNull(hasherFactory, nameof(hasherFactory));
			Check.IsNotNull(s3Client, nameof(s3Client));

			_logger = logger;
			_client = client;
			_copier = copier;
			_hasherFactory = hasherFactory;
			_tracer = tracer;
			_s3Client = s3Client;
		}

		/// <summary>
		/// Turns raw byte counts into DownloadProgress. TotalLength is set once the length is
		/// known; until then every report is a default DownloadProgress whatever the count.
		/// </summary>
		private class ContextualProgress : IProgress<long>
		{
			private readonly IProgress<DownloadProgress> _higherReporter;

			public ContextualProgress(IProgress<DownloadProgress> higherReporter)
			{
				Check.IsNotNull(higherReporter, nameof(higherReporter));
				_higherReporter = higherReporter;
			}

			public long? TotalLength { get; set; }

			public void Report(long value)
			{
				if (TotalLength != null)
				{
					_higherReporter.Report(new DownloadProgress(value, TotalLength.Value));
				}
				else
				{
					// creates a progress reporter with slightly less than a beginning state because we don't have a total length yet.
					_higherReporter.Report(default);
				}
			}
		}
	}
}
