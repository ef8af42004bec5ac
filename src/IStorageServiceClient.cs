using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http;
using Autodesk.Http.Fluent;
using Autodesk.Http.Fluent.Implementation;
using Autodesk.Storage.Client.Entities;

namespace Autodesk.Storage.Client
{
  /// <summary>
  /// Interface for the client API.
  /// </summary>
  public interface IStorageServiceClient:IDisposable
  {
    /// <summary>
    /// Creates the bucket.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns> The bucket details.</returns>
    Task<JsonResponse<BucketDetails>> CreateBucket(CreateBucketRequest request, CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Gets the bucket details.
    /// </summary>
    /// <param name="bucketKey">The bucket key.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns> The bucket details.</returns>
    Task<JsonResponse<BucketDetails>> GetBucketDetails(string bucketKey, CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Uploads the raw.
    /// </summary>
    /// <param name="request">Raw upload request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns> A JSON that provides the bucketKey, objectId and objectKey of the uploaded file.</returns>
    Task<JsonResponse<CreatedObjectDetails>> RawUpload(UploadRequest request, CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Downloads a specified object as raw data.
    /// </summary>
    /// <param name="request">The download request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns> The object content.</returns>
    Task<StreamResponse> RawDownload(DownloadRequest request, CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Resumable a big data by chunks.
    /// </summary>
    /// <param name="request">The request to be used for the upload.</param>
    /// <param name="partialStream">The partial stream that is used.</param>
    /// <param name="contentRangeHeaderValue">The provided content range.</param>
    /// <param name="sessionId">The session identifier.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns> A JSON that provides the bucketKey, objectId and objectKey of the uploaded file.</returns>
    Task<JsonResponse<CreatedObjectDetails>> ResumableUpload(UploadRequest request, Func<Stream> partialStream, ContentRangeHeaderValue contentRangeHeaderValue, string sessionId, CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Gets the object details.
    /// </summary>
    /// <param name="request">The details object request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns> The object details. </returns>
    Task<JsonResponse<ObjectDetails>> GetObjectDetails(GetObjectDetailsRequest request, CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Deletes the object.
    /// </summary>
    /// <param name="request">The object delete object request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns> The result of the delete operation.</returns>
    Task<EmptyResponse> DeleteObject(DeleteObjectRequest request, CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Copies the object.
    /// </summary>
    /// <param name="request">The copy item request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns> The copy item response.</returns>
    Task<JsonResponse<CreatedObjectDetails>> CopyObject(CopyObjectRequest request, CancellationToken cancellationToken = default(CancellationToken));
  }
}
