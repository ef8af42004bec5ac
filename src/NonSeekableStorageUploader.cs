using Autodesk.Extensions;
using Autodesk.Storage.Client.Entities;
using Autodesk.Storage.Client.Internals;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions.OpenTracing;
using Microsoft.Extensions.Logging;
using Autodesk.Storage.Client.Progress;

namespace Autodesk.Storage.Client
{
	/// <summary>
	/// Uploads objects with unknown final size
	/// </summary>
	public class NonSeekableStorageUploader : INonSeekableStorageUploader
	{
		private readonly ILogger<NonSeekableStorageUploader> _logger;
		private readonly IStorageUploader _uploader;
		private readonly IUploadProgressWrapper _progressWrapper;
		private readonly INonSeekablePartsEnumeratorFactory _enumeratorFactory;
		private readonly IOpenInternalTracer _tracer;
		private readonly int _partSize;
		private readonly int _minimumSingleSize;
		/// <summary>
		/// Creates a new uploader class that can upload objects whose final size is unknown
		/// </summary>
		/// <param name="logger">The logger class for Storage service.</param>
		/// <param name="uploader">An uploader</param>
		/// <param name="progressWrapper">An IUploadProgressWrapper instance</param>
		/// <param name="enumeratorFactory">Part enumerator. The final executor class must implement IAsyncEnumerable to function</param>
		/// <param name="tracer">The opentracing tracer for distributed tracing</param>
		/// <param name="partSize">(optional) The size of each uploaded part</param>
		/// <param name="minimumSingleSize">(optional) The minimum size used to trigger resumable uploads</param>
		/// <exception cref="ArgumentNullException">A required parameter is null</exception>
		/// <exception cref="ArgumentOutOfRangeException">A numeric argument is zero or negative.</exception>
		public NonSeekableStorageUploader(ILogger<NonSeekableStorageUploader> logger, IStorageUploader uploader, IUploadProgressWrapper progressWrapper, INonSeekablePartsEnumeratorFactory enumeratorFactory, IOpenInternalTracer tracer, int partSize, int minimumSingleSize)
		{
			Check.IsNotNull(logger, nameof(logger));
			Check.IsNotNull(uploader, nameof(uploader));
			Check.IsNotNull(progressWrapper, nameof(progressWrapper));
			Check.IsNotNull(enumeratorFactory, nameof(enumeratorFactory));
			// The part size is also the initial capacity of the reused buffer, so it must be
			// positive.
			Check.IsPositive(partSize, nameof(partSize));
			Check.IsPositive(minimumSingleSize, nameof(minimumSingleSize));
			Check.IsNotNull(tracer, nameof(tracer));

			_logger = logger;
			_uploader = uploader;
			_enumeratorFactory = enumeratorFactory;
			_progressWrapper = progressWrapper;
			_partSize = partSize;
			_minimumSingleSize = minimumSingleSize;
			_tracer = tracer;
		}

		/// <inheritdoc cref="INonSeekableStorageUploader.UploadAsync(UploadNonSeekableRequest, IProgress{UploadProgress}?, CancellationToken)" />
		public async Task<CompleteUploadResponse> UploadAsync(
				UploadNonSeekableRequest uploadInfo,
				IProgress<UploadProgress>? progress = null,
				CancellationToken ct = default(CancellationToken))
		{
			Check.IsNotNull(uploadInfo, nameof(uploadInfo));
			Check.IsNotNull(uploadInfo.ContentStream, nameof(uploadInfo.ContentStream));

			Check.IsNotNull(uploadInfo.ObjectCreationData, nameof(uploadInfo.ObjectCreationData));
			Check.IsNotNull(uploadInfo.ObjectCreationData.ObjectCreationData, nameof(uploadInfo.ObjectCreationData.ObjectCreationData));

			// TotalBytes is optional, since the total length may be unknown; when given it must be
			// positive.
			if (uploadInfo.TotalBytes != null)
			{
				// Validate non-null before unboxing to prevent InvalidOperationException.
				Check.IsPositive(uploadInfo.TotalBytes.Value, nameof(uploadInfo.TotalBytes));
			}

			using var tracingScope = _tracer.CreateActiveInternalSpan(TracingConstants.SpanNameUpload);
			try
			{
				return await UploadStream(uploadInfo, progress, tracingScope, ct).ConfigureAwait(false);
			}
			catch (Exception e) when (tracingScope.IgnoreAndTag(e))
			{
				throw; // Unreachable code
			}
		}

		private async Task<CompleteUploadResponse> UploadStream(UploadNonSeekableRequest request, IProgress<UploadProgress>? progress, IOpenTracingScope tracingScope, CancellationToken ct)
		{
			CommonUploadRequest creationData = request.ObjectCreationData;

			Stopwatch stopwatch = Stopwatch.StartNew();

			// The stream is read part by part as the uploader asks for them. An empty stream yields no
			// first part and is rejected before any request is sent.
			using IStorageAsyncEnumerator<Stream> parts = _enumeratorFactory.Create(request.ContentStream, progress, _partSize, request.TotalBytes);

			_logger.LogDebug("Beginning upload in parts.");
			CompleteUploadResponse uploaded = request.Parallel
				? await _uploader.UploadSeekablePartsInParallelAsync(creationData, request.UploadKey, parts, ct).ConfigureAwait(false)
				: await _uploader.UploadSeekablePartsInSeriesAsync(creationData, request.UploadKey, parts, ct).ConfigureAwait(false);

			_logger.LogDebug("Uploaded {StorageObjectSize} bytes in {ElapsedMilliseconds} ms", uploaded.Size, stopwatch.ElapsedMilliseconds);
			return uploaded;
		}
	}
}
