using Autodesk.Extensions;
using Autodesk.Storage.Client.Internals;
using Microsoft.Extensions.Logging;
using System;
using System.Runtime.CompilerServices;

namespace Autodesk.Storage.Client
{
	/// <summary>
	/// Creates newly initialized instances for uploading content not initially seekable
	/// </summary>
	public class NonSeekableStorageUploaderFactory : INonSeekableStorageUploaderFactory
	{
		private readonly ILoggerFactory _loggerFactory;
		private readonly Progress.IUploadProgressWrapper _progressWrapper;
		private readonly INonSeekablePartsEnumeratorFactory _enumeratorFactory;
		private readonly Extensions.OpenTracing.IOpenInternalTracer _tracer;
		private readonly IUploadPartsUrlProviderFactory _urlProvider;
		private readonly IUploadPartHasher _partHasher;
		private readonly IUploadSessionChecker _sessionChecker;

		/// <summary>
		/// Construct a new NonSeekableStorageUploaderFactory instance
		/// </summary>
		/// <param name="loggerFactory">The logger class for Storage service.</param>
		/// <param name="progressWrapper">An IUploadProgressWrapper instance</param>
		/// <param name="enumeratorFactory">Part enumerator. The final executor class must implement IAsyncEnumerable to function</param>
		/// <param name="urlProvider">The url provider class, storing upload urls for the storage service</param>
		/// <param name="partHasher">The part hasher class. For uploads to services requiring part hasing</param>
		/// <param name="sessionChecker">The upload session checker class, used to verify retried requests whose success status is unknown</param>
		/// <param name="tracer">The opentracing tracer for distributed tracing</param>
		/// <exception cref="ArgumentNullException"><paramref name="loggerFactory"/>, <paramref name="progressWrapper"/>, or <paramref name="tracer"/> is <see langword="null"/></exception>
		public NonSeekableStorageUploaderFactory(
				ILoggerFactory loggerFactory,
				Progress.IUploadProgressWrapper progressWrapper,
				INonSeekablePartsEnumeratorFactory enumeratorFactory,
				IUploadPartsUrlProviderFactory urlProvider,
				IUploadPartHasher partHasher,
				IUploadSessionChecker sessionChecker,
				Extensions.OpenTracing.IOpenInternalTracer tracer)
		{
			// The documented exceptions list only three parameters, but every dependency is
			// checked and a null one throws ArgumentNullException.
			Check.IsNotNull(loggerFactory, nameof(loggerFactory));
			Check.IsNotNull(progressWrapper, nameof(progressWrapper));
			Check.IsNotNull(enumeratorFactory, nameof(enumeratorFactory));
			Check.IsNotNull(urlProvider, nameof(urlProvider));
			Check.IsNotNull(partHasher, nameof(partHasher));
			Check.IsNotNull(sessionChecker, nameof(sessionChecker));
			Check.IsNotNull(tracer, nameof(tracer));

			_loggerFactory = loggerFactory;
			_progressWrapper = progressWrapper;
			_enumeratorFactory = enumeratorFactory;
			_tracer = tracer;
			_urlProvider = urlProvider;
			_partHasher = partHasher;
			_sessionChecker = sessionChecker;
		}

		/// <inheritdoc cref="INonSeekableStorageUploaderFactory.Create(IStorageClient, IS3Client)" />
		public INonSeekableStorageUploader Create(IStorageClient client, IS3Client s3Client)
		{
			return new NonSeekableStorageUploader(
				_loggerFactory.CreateLogger<NonSeekableStorageUploader>(),
				new StorageUploader(
					_loggerFactory.CreateLogger<StorageUploader>(),
					client,
					s3Client,
					_urlProvider,
					_partHasher,
					_sessionChecker),
				_progressWrapper,
				_enumeratorFactory,
				_tracer,
				Constants.RecommendedPartSize,
				Constants.RecommendedResumableMinimumPartSize
			);
		}
	}
}
