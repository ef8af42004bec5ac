/*
 * Downloads an object into a caller's stream. The bytes go to the destination through a SHA-1
 * hasher, and an interrupted transfer is resumed by requesting only the rest of the range. The
 * download runs inside a tracing span and a logging scope keyed by bucket and object. A Not
 * Modified response returns at once, without a body or hash. Otherwise the whole-object hash is
 * checked, and the object's details are fetched in a second call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions;
using Autodesk.Extensions.OpenTracing;
using Autodesk.Http;
using Autodesk.Storage.Client.Entities;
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
		/// Size of the buffer used for each copy step.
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

		/// <inheritdoc />
		public async Task<DownloadObjectDetails> DownloadAsync(DownloadRequest request, Stream destination, IProgress<DownloadProgress> progress = null, CancellationToken ct = default)
		{
			Check.IsNotNull(request, nameof(request));
			Check.IsNotNull(destination, nameof(destination));

			// The span covers the whole download; the filter tags it with any exception, which then
			// propagates unchanged.
			using var tracingScope = _tracer.CreateActiveInternalSpan(TracingConstants.SpanNameDownload);
			try
			{
				return await DownloadImpl(request, destination, progress, tracingScope, ct).ConfigureAwait(false);
			}
			catch (Exception ex) when (tracingScope.IgnoreAndTag(ex))
			{
				throw;
			}
		}

		private async Task<DownloadObjectDetails> DownloadImpl(DownloadRequest request, Stream destination, IProgress<DownloadProgress> progress, IOpenTracingScope tracingScope, CancellationToken ct)
		{
			tracingScope.TagWith(TracingConstants.TagKeyBucket, request.BucketKey);
			tracingScope.TagWith(TracingConstants.TagKeyObject, request.ObjectKey);

			using var scope = _logger.BeginScope(new Dictionary<string, object>
			{
				["OssBucketKey"] = request.BucketKey,
				["OssObjectKey"] = request.ObjectKey
			});

			// The first request carries the caller's range, or none for the whole object.
			var response = await _s3Client.Download(request, request.Range, ct).ConfigureAwait(false);
			var headers = new DownloadHeaderObjectDetails(response.Headers);
			// The Not Modified body is disposed here because nothing reads it. No hash is checked
			// and no object details are fetched on this path.
			if (response.StatusCode == HttpStatusCode.NotModified)
			{
				response.Body.Dispose();
				return new DownloadObjectDetails { Headers = headers, NotModified = true };
			}

			// The size is known once the response is in: the range's length for a range, else the object's.
			ContextualProgress reporter = null;
			if (progress != null)
			{
				reporter = new ContextualProgress(progress) { TotalLength = headers.ContentLength ?? response.Size };
			}

			string sha1;
			using (var hasher = _hasherFactory.Create(destination))
			{
				// If the transfer breaks, the copier calls the delegate with the number of bytes
				// already copied. The delegate asks for the remaining part of the range and
				// returns the new body, so the hasher still sees every byte once and in order.
				await _copier.CopyAsync(response.Body,
					async (offset, token) => (await _s3Client.Download(request, RangeFrom(request.Range, offset), token).ConfigureAwait(false)).Body,
					hasher.Destination,
					BufferSize,
					reporter,
					ct).ConfigureAwait(false);

				// Only a whole download can be checked against the object's SHA-1.
				sha1 = hasher.ValidateHash(request.Range == null ? response.Sha1 : null);
			}

			_logger.LogDebug("Downloaded object with SHA-1 {Sha1}", sha1);

			// This separate request runs only after the hash check passes, and returns the
			// object's details with the requested properties.
			var details = await _client.GetObjectDetailsAsync(new GetObjectDetailsRequest
			{
				BucketKey = request.BucketKey,
				ObjectKey = request.ObjectKey
			}, request.Properties, ct).ConfigureAwait(false);

			return new DownloadObjectDetails
			{
				Object = details.Body,
				Headers = headers,
				DownloadedSha1 = sha1
			};
		}

		/// <summary>
		/// The part of the requested range that is left once <paramref name="offset"/> bytes of it are in.
		/// </summary>
		private static RangeHeaderValue RangeFrom(RangeHeaderValue range, long offset)
		{
			var item = range?.Ranges.FirstOrDefault();
			if (item == null)
			{
				// With no range, resuming asks for everything from the offset, e.g. offset 1000
				// gives "bytes=1000-".
				return new RangeHeaderValue(offset, null);
			}

			// For a suffix range the remaining suffix shrinks: "-500" after 200 bytes becomes
			// "-300". For a start range the start moves up and the end stays: "100-199" after 30
			// bytes becomes "130-199".
			return item.From == null
				? new RangeHeaderValue(null, item.To - offset)
				: new RangeHeaderValue(item.From + offset, item.To);
		}

		/// <summary>
		/// Turns the copier's byte counts into DownloadProgress values against the size set after
		/// the response arrives.
		/// </summary>
		private class ContextualProgress : IProgress<long>
		{
			private readonly IProgress<DownloadProgress> _higherReporter;

			public ContextualProgress(IProgress<DownloadProgress> higherReporter)
			{
				Check.IsNotNull(higherReporter, nameof(higherReporter));
				_higherReporter = higherReporter;
			}

			/// <summary>
			/// Set after construction, once the response headers give the size.
			/// </summary>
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
