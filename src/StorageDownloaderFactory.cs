/*
 * Holds the dependencies that downloaders share: the logger factory, S3 client, resumable copier,
 * hasher factory and tracer. Each Create call builds a new StorageDownloader around a given
 * storage client. Every argument is checked for null here, so each downloader it builds receives a
 * non-null tracer.
 */
using Autodesk.Extensions;
using Autodesk.Extensions.OpenTracing;
using Autodesk.Http;
using Autodesk.Storage.Client.Internals;
using Microsoft.Extensions.Logging;

namespace Autodesk.Storage.Client
{
	public class StorageDownloaderFactory : IStorageDownloaderFactory
	{
		private readonly ILoggerFactory _loggerFactory;
		private readonly IResumableStreamCopier _copier;
		private readonly IDownloadStreamHasherFactory _hasherFactory;
		private readonly IOpenInternalTracer _tracer;
		private readonly IS3Client _s3Client;

		public StorageDownloaderFactory(ILoggerFactory loggerFactory, IS3Client s3Client, IResumableStreamCopier copier, IDownloadStreamHasherFactory hasherFactory, IOpenInternalTracer tracer)
		{
			Check.IsNotNull(loggerFactory, nameof(loggerFactory));
			Check.IsNotNull(copier, nameof(copier));
			Check.IsNotNull(hasherFactory, nameof(hasherFactory));
			Check.IsNotNull(tracer, nameof(tracer));
			Check.IsNotNull(s3Client, nameof(s3Client));

			_loggerFactory = loggerFactory;
			_copier = copier;
			_hasherFactory = hasherFactory;
			_tracer = tracer;
			_s3Client = s3Client;
		}

		/// <summary>
		/// The client is not checked here; the downloader's constructor checks it.
		/// </summary>
		public IStorageDownloader Create(IStorageClient client)
		{
			return new StorageDownloader(_loggerFactory.CreateLogger<StorageDownloader>(), client, _s3Client, _copier, _hasherFactory, _tracer);
		}
	}
}
