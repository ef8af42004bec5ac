using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http;
using Autodesk.Http.Fluent;
using Autodesk.Storage.Client.Entities;
using Autodesk.Storage.Client.Internal;

namespace Autodesk.Storage.Client
{
  /// <summary>
  /// A class for uploading all kinds of data.
  /// Choose single upload or resumable upload depending on the content size.
  /// </summary>
  public class StorageServiceUploader : IStorageServiceUploader
  {
    /// <summary>
    /// The maximum file size to be uploaded in a single request.
    /// If the file size exceeds this value, then the data will be uploaded in chunks using several requests.
    /// </summary>
    /// <remarks>
    /// Has a default value of 5 MB.
    /// Same as ContentRangeDividerInBytes's default value.
    /// </remarks>
    public long MaximumFileSizeForSingleUploadInBytes { get; set; } = 5 << 20;

    /// <summary>
    /// The length of an individial content chunk used as a divider for creating the multitude of ranges.
    /// 
    /// For example, if this parameter is set to 5MB (which is its default value) and the content is 12MB, 
    /// the multitude of ranges will be calculated as following:
    ///   1. 0-5242879 from 12582912 (which is the 12MB in bytes)
    ///   2. 5242880-10485759 from 12582912 (which is the 12MB in bytes)
    ///   3. 10485760-12582912 from 12582912 (which is the 12MB in bytes)
    /// </summary>
    /// <remarks>
    /// Has a default value of 5 MB.
    /// Same as MaximumFileSizeForSingleUploadInBytes's default value.
    /// </remarks>
    public long ContentRangeDividerInBytes { get; set; } = 5 << 20;

    private readonly IStorageServiceClient client;
    private readonly IStorageServiceUploadRetrier storageServiceUploadRetrier;

    /// <summary>
    /// Initializes a new instance of the <see cref="StorageServiceUploader" /> class.
    /// </summary>
    /// <param name="client"> The <see cref="IStorageServiceClient" /> to be used internally. </param>
    /// <param name="storageServiceUploadRetrier"> The <see cref="IStorageServiceUploadRetrier" /> to be used internally. </param>
    public StorageServiceUploader(IStorageServiceClient client, IStorageServiceUploadRetrier storageServiceUploadRetrier)
    {
      this.client = client;
      this.storageServiceUploadRetrier = storageServiceUploadRetrier;
    }

    /// <summary>
    /// Uploads the contents of the stream specified in the request.
    /// Preforms the task in regular or resumable way depending on ContentLength.
    /// </summary>
    /// <param name="request">The request to be used for the upload.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns> A JSON that provides the bucketKey, objectId and objectKey of the uploaded file.</returns>
    public Task<JsonResponse<CreatedObjectDetails>> Upload(UploadRequest request, CancellationToken cancellationToken)
    {
      // Content exactly equal to the limit still goes up in one request; only larger content is
      // chunked.
      if (request.ContentLength <= this.MaximumFileSizeForSingleUploadInBytes)
      {
        return this.client.RawUpload(request, cancellationToken);
      }

      return this.HandleResumableUpload(request, cancellationToken);
    }

    private async Task<JsonResponse<CreatedObjectDetails>> HandleResumableUpload(UploadRequest request, CancellationToken cancellationToken)
    {
      JsonResponse<CreatedObjectDetails> response = null;

      // The marshaller is called once here, and every chunk below reads from this same stream
      // instance.
      var fullStream = request.ContentStreamMarshaller();
      // Validation runs only on the resumable path, so a non-seekable stream or a wrong length is
      // still accepted for single uploads.
      ValidateRequest(request, fullStream);

      // One session identifier is shared by all chunks, so they are all sent as parts of the same
      // upload.
      var sessionId = Guid.NewGuid();

      var contentRangeSequence = new ContentRangeSequence(this.ContentRangeDividerInBytes, request.ContentLength);

      // With the 5 MB default and 12 MB of content this gives (12582912 - 1) / 5242880 + 1 = 3
      // uploads.
      int amountOfUploadsScheduled = this.GetAmountOfUploadsScheduled(request.ContentLength);
      int uploadsPerformed = 0;

      while (ScheduledUploadsAreRemaining(uploadsPerformed, amountOfUploadsScheduled))
      {
        // There is no response to check before the first chunk; each later pass checks the chunk
        // sent just before it.
        if (uploadsPerformed > 0)
        {
          this.ValidatePreviousResponse(request, response, uploadsPerformed, amountOfUploadsScheduled);
        }

        // The range has to advance before it is read, because CurrentRange is used for both the
        // chunk length and the header.
        contentRangeSequence.MoveFirstOrNext();

        // The start is taken from the stream's current position, so each chunk relies on the
        // previous one leaving the stream at its end.
        Func<Stream> currentPartialStream = GetPartialStream(fullStream, fullStream.Position, contentRangeSequence.CurrentRange.Value.Length);
        // The retrier calls the lambda again on failure, and the factory resets the position each
        // time, so a retry resends the same bytes.
        response = await this.storageServiceUploadRetrier.Retry(ct => this.client.ResumableUpload(request, currentPartialStream, contentRangeSequence.CurrentRange.Value.Header, sessionId.ToString(), ct), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

        uploadsPerformed++;
      }

      // The last chunk's response is checked here, after the loop, and must be OK.
      this.ValidatePreviousResponse(request, response, uploadsPerformed, amountOfUploadsScheduled);
      return response;
    }

    private void ValidateRequest(UploadRequest request, Stream fullStream)
    {
      if (!fullStream.CanSeek)
      {
        throw new NotSupportedException("Only seekable streams are supported for the Resumable Upload functionality.");
      }

      // Both inequalities are rejected, so only a length exactly equal to the stream length gets
      // through.
      if (request.ContentLength < fullStream.Length)
      {
        throw new ArgumentOutOfRangeException("ContentLength", $"{nameof(request.ContentLength)} is less than {fullStream.Length}. They should be equal.");
      }

      if (request.ContentLength > fullStream.Length)
      {
        throw new ArgumentOutOfRangeException("ContentLength", $"{nameof(request.ContentLength)} is greater than {fullStream.Length}. They should be equal.");
      }
    }

    private void ValidatePreviousResponse(UploadRequest request, JsonResponse<CreatedObjectDetails> response, int uploadsPerformed, int amountOfUploadsScheduled)
    {
      // Only a chunk that leaves uploads remaining may answer Accepted; the final chunk is
      // expected to answer OK.
      var respondedWithAccepted = ScheduledUploadsAreRemaining(uploadsPerformed, amountOfUploadsScheduled) && response.StatusCode == HttpStatusCode.Accepted;
      var respondedWithOk = AllScheduledUploadsHaveBeenPerformed(uploadsPerformed, amountOfUploadsScheduled) && response.StatusCode == HttpStatusCode.OK;

      if (!respondedWithAccepted && !respondedWithOk)
      {
        throw new StorageServiceException(response.StatusCode, $"Unable to upload to {request.ObjectKey} in {request.BucketKey}. {uploadsPerformed} out of {amountOfUploadsScheduled} have been performed and the status code is {response.StatusCode}. If all uploads have been performed, the status code should be {HttpStatusCode.OK}; otherwise it should be {HttpStatusCode.Accepted}.");
      }
    }

    private static bool ScheduledUploadsAreRemaining(int uploadsPerformed, int amountOfUploadsScheduled) => uploadsPerformed < amountOfUploadsScheduled;

    private static bool AllScheduledUploadsHaveBeenPerformed(int uploadsPerformed, int amountOfUploadsScheduled) => uploadsPerformed == amountOfUploadsScheduled;

    private static Func<Stream> GetPartialStream(Stream fullStream, long fullStreamPosition, long length)
    {
      // The position is captured outside the lambda, so every call rewinds to the same chunk
      // start.
      return () =>
      {
        fullStream.Position = fullStreamPosition;
        var partialStream = new PartialStream(fullStream, length);
        return partialStream;
      };
    }
    private int GetAmountOfUploadsScheduled(long contentLength)
    {
      // This is ceiling division, but content of length 0 yields 1, and a non-positive divider
      // causes divide-by-zero or a wrong count.
      return (int)((contentLength - 1) / this.ContentRangeDividerInBytes + 1);
    }

  }

}
