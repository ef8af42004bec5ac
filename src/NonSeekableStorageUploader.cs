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
using Autodesk.Http.Finally;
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
			CommonUploadComponents components = creationData.ObjectCreationData;

			Stopwatch stopwatch = Stopwatch.StartNew();

			IStorageAsyncEnumerator<Stream> parts = _enumeratorFactory.Create(request.ContentStream);

			// An empty stream yields no first part and is rejected before any request is sent.
			if (!await parts.MoveNextAsync().ConfigureAwait(false)) throw new ArgumentException("File must not be empty.", nameof(request.ContentStream));

			// Attempt to initialize a ReusableStream with total 
			// size + checksumming state, enables single non-multi-part upload
			using MemoryStream memoryStream = new MemoryStream(_partSize)
				.AddStatisticsGetter(out Func<Statistics> getStatistics);
			await parts.Current.CopyToAsync(memoryStream).ConfigureAwait(false);

			memoryStream.Seek(0, SeekOrigin.Begin);

			// Looking one part ahead decides the mode: if no second part exists, the first part is
			// the whole object.
			if (!await parts.MoveNextAsync())
			{
				_logger.LogDebug("Beginning single upload.");
				// We got all the data in one block
				return await _uploader.UploadSingle(new UploadSingleRequest
				{
					Bucket = components.Bucket,
					CommonCreationData = creationData,
					ContentStream = memoryStream,
					Disposition = request.Disposition,
					Length = memoryStream.Length,
					ObjectOptions = request.ObjectOptions,
					TotalBytes = request.TotalBytes,
				}, progress, tracingScope, ct, true)
				.ConfigureAwait(false);
			}


			// Seems we're going to do a multipart upload.  Lean on the integrated presign + complete call of resumable uploads
			_logger.LogDebug("Performing initial resumable upload.");

			// The first part opens a new session with a fresh id. Its real session id is then read
			// back from the object details, because later parts and completion use that id.
			CompleteUploadResponse uploaded =
				await _uploader.UploadResumable(
						new UploadResumableRequest
						{
							ContentStream = memoryStream,
							Bucket = components.Bucket,
							CommonCreationData = creationData,
							Disposition = request.Disposition,
							Length = memoryStream.Length,
							ObjectOptions = request.ObjectOptions,
							SessionId = Guid.NewGuid(),
							TotalBytes = request.TotalBytes,
						},
						new UploadProgressOutput { Progress = progress, TotalBytes = request.TotalBytes },
						tracingScope,
						ct,
						true)
					.ConfigureAwait(false);

			string key = uploaded.ObjectKey;

			_logger.LogDebug("Getting metadata.");
			WebResponse<GetDetailsResponse> details = await _uploader.GetDetails(bucket: components.Bucket, key: key, cancellationToken: ct).ConfigureAwait(false);

			// Without the multipart session id, later parts cannot be attached.
			string sessionId = GetSessionId(details)
				?? throw new InvalidOperationException("Could not retrieve multi-part session identifier.");

			do
			{
				_logger.LogDebug($"Found an additional part during upload.");
				// We're here because we also found a next block
				if (ct.IsCancellationRequested)
				{
					_logger.LogDebug("Client Cancellation requested.  Clearing Resumable Upload");
					await _uploader.ClearResumableSession(bucket: uploaded.BucketKey, key: uploaded.ObjectKey, sessionId: sessionId).ConfigureAwait(false);

					ct.ThrowIfCancellationRequested();
				}

				// The buffer is reused for every part. Truncating first keeps a shorter final part
				// from carrying leftover bytes from the previous one.
				memoryStream.SetLength(0);
				await parts.Current.CopyToAsync(memoryStream).ConfigureAwait(false);
				memoryStream.Seek(0, SeekOrigin.Begin);

				// Upload the chunked part of multi-part upload
				await _uploader.UploadResumable(
						new UploadResumableRequest
						{
							ContentStream = memoryStream,
							Bucket = components.Bucket,
							CommonCreationData = creationData,
							Disposition = request.Disposition,
							Length = memoryStream.Length,
							ObjectOptions = request.ObjectOptions,
							SessionId = Guid.Parse(sessionId),
							TotalBytes = request.TotalBytes,
						},
						new UploadProgressOutput { Progress = progress, TotalBytes = request.TotalBytes },
						tracingScope,
						ct)
					.ConfigureAwait(false);

				memoryStream.Seek(0, SeekOrigin.Begin);
			} while (await parts.MoveNextAsync());

			// Shouldn't normally flush since reported statistics isn't the actual amount sent to the backend but the amount of bytes sent to the chunker.

			return await _uploader.CompleteResumable(
					bucket: uploaded.BucketKey,
					key: uploaded.ObjectKey,
					sessionId: Guid.Parse(sessionId),
					statistics: getStatistics())
				.ConfigureAwait(false);
		}

		private static string? GetSessionId(WebResponse<GetDetailsResponse> details)
		{
			Check.IsNotNull(details, nameof(details));

			// Returns null when the response holds no details, which the caller turns into an
			// InvalidOperationException.
			return details.TryGetGetDetailsResponse()?.ProcessingMultipart.SessionId;
		}
	}
}
