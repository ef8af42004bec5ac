/*
 * Declares the client's calls on buckets, objects, bucket access grants, signed resources, and the
 * signed-URL steps of a transfer. Every call returns a task and takes a cancellation token, and
 * all but ListObjectsAsync also take an optional properties dictionary. A call with a body to
 * return gives a JsonResponse whose Body holds the parsed entity. The two deletions,
 * RevokeAccessAsync and GetSessionStatusAsync give an EmptyResponse.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http.Fluent;
using Autodesk.Storage.Client.Entities;

namespace Autodesk.Storage.Client
{
    /// <summary>
    /// Buckets and objects of the storage service, and the signed URLs that it hands out.
    /// </summary>
    public interface IStorageClient : IDisposable
    {
        /// <summary>
        /// Program passes a bucket key and a PolicyKey, then reads the created key and policy back
        /// from Body.
        /// </summary>
        Task<JsonResponse<BucketDetails>> CreateBucketAsync(CreateBucketRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default);

        Task<JsonResponse<ListBucketsDetails>> ListBucketsAsync(ListBucketsRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// This call and GetBucketDetailsAsync take the bucket key itself rather than a request
        /// object.
        /// </summary>
        Task<EmptyResponse> DeleteBucketAsync(string bucketKey, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default);

        Task<JsonResponse<BucketDetails>> GetBucketDetailsAsync(string bucketKey, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default);

        Task<JsonResponse<ObjectDetails>> GetObjectDetailsAsync(GetObjectDetailsRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Program reads each listed object's key, size and SHA-1 from Body.Items.
        /// </summary>
        Task<JsonResponse<ListObjectDetails>> ListObjectsAsync(ListObjectRequest request, CancellationToken cancellationToken = default);

        Task<EmptyResponse> DeleteObjectAsync(DeleteObjectRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default);

        Task<JsonResponse<CreatedObjectDetails>> CopyObjectAsync(CopyObjectRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default);

        Task<JsonResponse<CreateSignedResourcesDetails>> CreateSignedResourcesAsync(CreateSignedResourcesRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default);

        Task<JsonResponse<GrantAccessResponse>> GrantAccessAsync(GrantAccessRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default);

        Task<EmptyResponse> RevokeAccessAsync(RevokeAccessRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default);

        Task<EmptyResponse> GetSessionStatusAsync(GetSessionStatusRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// From here on, the calls lack the Async suffix, though they also return tasks.
        /// </summary>
        Task<JsonResponse<GetDownloadUrlResponse>> GetDownloadUrl(GetDownloadUrlRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default);

        Task<JsonResponse<BatchGetDownloadUrlsResponse>> BatchGetDownloadUrls(BatchGetDownloadUrlsRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default);

        Task<JsonResponse<GetUploadUrlsResponse>> GetUploadUrls(GetUploadUrlsRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default);

        Task<JsonResponse<CompleteUploadResponse>> CompleteUpload(CompleteUploadRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default);
    }
}
