using Autodesk.Extensions;
using Autodesk.Extensions.Json;
using Autodesk.Extensions.Logging;
using Autodesk.Http;
using Autodesk.Http.DevPortal;
using Autodesk.Http.Fluent;
using Autodesk.Http.Fluent.Implementation;
using Autodesk.Storage.Client.Entities;
using Autodesk.Storage.Client.Logging;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Storage.Client
{
    /// <summary>
    /// A class for accessing the Autodesk Storage resource.
    /// </summary>
    /// <remarks>
    /// <para> 
    /// The main access to this interface is through GetBucketAsync and GetObjectAsync which return Buckets and Objects that
    /// can then be used to retrieve further information about buckets/objects.
    /// </para>
    /// </remarks>
    /// <threadsafety instance="true"/>
    public sealed class StorageClient : IStorageClient
    {
        private readonly ILogger<StorageClient> _logger;
        private readonly IFluentRestClient _client;

        /// <summary>
        /// One above the largest accepted bucket page size, so IsLessThan below admits limits 1 to
        /// 100 inclusive.
        /// </summary>
        private const int GreaterThanMaximumBucketPages = 101;

        /// <summary>
        /// Constructs a new <see cref="StorageClient"/>.
        /// </summary>
        public StorageClient(ILogger<StorageClient> logger, IFluentRestClient client)
        {
            // Both dependencies are required; Dispose later disposes the client.
            Check.IsNotNull(logger, nameof(logger));
            Check.IsNotNull(client, nameof(client));
            _logger = logger;
            _client = client;
        }

        /// <summary>
        /// Implementation of <see cref="IDisposable"/>.
        /// </summary>
        public void Dispose()
        {
            _client.Dispose();
        }

        /// <summary>
        /// Attempt to asynchronously create a bucket.
        /// </summary>
        /// <param name="request">Options to modify the retrieval of a bucket.</param> 
        /// <param name="properties">Optional properties to configure the request.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>Details of the requested bucket as a task.</returns>
        /// <exception cref="StorageException"> If the client cannot be reached, an error was returned or deserialization failed.</exception>
        /// <exception cref="BucketAlreadyExistsException"> If the client cannot be reached, an error was returned or deserialization failed.</exception>
        public async Task<JsonResponse<BucketDetails>> CreateBucketAsync(CreateBucketRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default)
        {
            Check.IsNotNull(request, nameof(request));
            Check.IsNotNullOrWhitespace(request.BucketKey, nameof(request.BucketKey));

            // The bucket key goes into the logging scope so that every log line from the request
            // carries it.
            using (_logger.BeginScope(new Dictionary<string, object> { { "OssBucketKey", request.BucketKey } }))
            {
                var details = await _client
                        .BuildRequest(new CallerLocation(), _logger, LogId.CreateBucket, "Creating bucket")
                        .POST
                        .AddPathFragment("buckets")
                        .SendingJsonBody(request)
                        .WithProperties(properties)
                        .WithHeader("x-ads-region", Enum<BucketRegion>.ToString<JsonEnumStringAttribute>(request.Region))
                        .WithExceptionOnFailure(async http => await HandleReasonErrorResponses(request.BucketKey, "Cannot create bucket", http).ConfigureAwait(false))
                        .GetResponseAsync<BucketDetails>(cancellationToken)
                        .ConfigureAwait(false);
                return details;
            }
        }

        /// <summary>
        /// Attempt to asynchronously get a list of buckets owned by the current application.
        /// </summary>
        /// <param name="request">Optional parameters for paging the API.</param>
        /// <param name="properties">Optional properties to configure the request.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>Information about all buckets owned by the current application as a task.</returns>
        /// <exception cref="StorageException"> If the client cannot be reached, an error was returned or deserialization failed.</exception>
        public async Task<JsonResponse<ListBucketsDetails>> ListBucketsAsync(ListBucketsRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default)
        {
            Check.IsNotNull(request, nameof(request));
            // Limit is optional; when given it must be in 1..100, matching
            // GreaterThanMaximumBucketPages.
            if (request.Limit != null)
            {
                Check.IsPositive(request.Limit.Value, nameof(request.Limit));
                Check.IsLessThan(request.Limit.Value, GreaterThanMaximumBucketPages, nameof(request.Limit));
            }

            string region = null;
            // The region is only sent when set. It is converted through its JSON string attribute
            // so that the query holds the service spelling rather than the enum name.
            if (request.Region != null)
            {
                region = Enum<BucketRegion>.ToString<JsonEnumStringAttribute>(request.Region.Value);
            }

            // A null region passed to QueryItem is expected to leave the parameter out, the same
            // pattern used for the optional limit and startAt.
            var details = await _client
                    .BuildRequest(new CallerLocation(), _logger, LogId.CreateBucket, "Creating bucket")
                    .GET
                    .AddPathFragment("buckets")
                    .QueryItem("region", region)
                    .QueryItem("limit", request.Limit)
                    .QueryItem("startAt", request.StartAt)
                    .SendingNoBody
                    .WithProperties(properties)
                    .WithExceptionOnFailure(async http => await HandleReasonErrorResponses(null, $"Cannot list buckets", http).ConfigureAwait(false))
                    .GetResponseAsync<ListBucketsDetails>(cancellationToken)
                    .ConfigureAwait(false);
            return details;
        }

        /// <summary>
        /// Attempt to asynchronously delete a bucket.
        /// </summary>
        /// <param name="bucketKey">The bucket identification key.</param> 
        /// <param name="properties">Optional properties to configure the request.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>The task.</returns>
        /// <exception cref="StorageException"> If the client cannot be reached, an error was returned or deserialization failed.</exception>
        public async Task<EmptyResponse> DeleteBucketAsync(string bucketKey, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default)
        {
            Check.IsNotNullOrWhitespace(bucketKey, nameof(bucketKey));

            using (_logger.BeginScope(new Dictionary<string, object> { { "OssBucketKey", bucketKey } }))
            {
                var response = await _client
                        .BuildRequest(new CallerLocation(), _logger, LogId.DeleteBucket, "Deleting bucket")
                        .DELETE
                        .AddPathFragment("buckets")
                        .AddPathFragment(Uri.EscapeDataString(bucketKey))
                        .SendingNoBody
                        .WithProperties(properties)
                        .WithExceptionOnFailure(async http => await HandleReasonErrorResponses(bucketKey, $"Could not delete bucket {bucketKey}", http).ConfigureAwait(false))
                        .SendAsync(cancellationToken)
                        .ConfigureAwait(false);
                return response;
            }
        }

        /// <summary>
        /// Fetch storage information about a bucket.
        /// </summary>
        /// <param name="bucketKey">The bucket key.</param>
        /// <param name="properties">Optional properties to configure the request.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>Storage information about a bucket.</returns>
        /// <exception cref="StorageException"> If the client cannot be reached, an error was returned or deserialization failed.</exception>
        public async Task<JsonResponse<BucketDetails>> GetBucketDetailsAsync(string bucketKey, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default)
        {
            Check.IsNotNullOrWhitespace(bucketKey, nameof(bucketKey));

            using (_logger.BeginScope(new Dictionary<string, object> { { "OssBucketKey", bucketKey } }))
            {
                var details = await _client
                        .BuildRequest(new CallerLocation(), _logger, LogId.GetBucketDetails, "Getting details of bucket")
                        .GET
                        .AddPathFragment("buckets")
                        .AddPathFragment(Uri.EscapeDataString(bucketKey))
                        .AddPathFragment("details")
                        .SendingNoBody
                        .WithProperties(properties)
                        .WithExceptionOnFailure(async http => await HandleReasonErrorResponses(bucketKey, $"Could not get details for bucket {bucketKey}", http).ConfigureAwait(false))
                        .GetResponseAsync<BucketDetails>(cancellationToken)
                        .ConfigureAwait(false);
                return details;
            }
        }

        /// <summary>
        /// Fetch storage information about a s3 object.
        /// </summary>
        /// <param name="request">Options to modify the retrieval of object details.</param>
        /// <param name="properties">Optional properties to configure the request.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>Storage information about a s3 object.</returns>
        /// <exception cref="StorageException"> If the client cannot be reached, an error was returned or deserialization failed.</exception>
        public async Task<JsonResponse<ObjectDetails>> GetObjectDetailsAsync(GetObjectDetailsRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default)
        {
            // The request is dereferenced without a null check, so a null request throws
            // NullReferenceException rather than a check failure.
            Check.IsNotNullOrWhitespace(request.BucketKey, nameof(request.BucketKey));
            Check.IsNotNullOrWhitespace(request.ObjectKey, nameof(request.ObjectKey));

            // The scope keys are shared across methods so that log entries for one bucket or
            // object can be correlated.
            using (_logger.BeginScope(new Dictionary<string, object> { { "OssObjectKey", request.ObjectKey }, { "OssBucketKey", request.BucketKey } }))
            {
                var details = await _client
                        .BuildRequest(new CallerLocation(), _logger, LogId.GetObjectDetails, "Getting details of object")
                        .GET
                        .AddPathFragment("buckets")
                        .AddPathFragment(Uri.EscapeDataString(request.BucketKey))
                        .AddPathFragment("objects")
                        .AddPathFragment(Uri.EscapeDataString(request.ObjectKey))
                        .AddPathFragment("details")
                        .QueryItem(request.IncludeCreatedDate, "with", "createdDate")
                        .QueryItem(request.IncludeLastAccessedDate, "with", "lastAccessedDate")
                        .QueryItem(request.IncludeLastModifiedDate, "with", "lastModifiedDate")
                        .QueryItem(request.IncludeQuarantined, "with", "quarantined")
                        .SendingNoBody
                        .WithProperties(properties)
                        .WithAcmSession(request.AcmSession)
                        .WithExceptionOnFailure(async http => await HandleReasonErrorResponses(request.BucketKey, $"Unable to fetch details for {request.ObjectKey} in {request.BucketKey}", http).ConfigureAwait(false))
                        .GetResponseAsync<ObjectDetails>(cancellationToken)
                        .ConfigureAwait(false);
                return details;
            }
        }

        /// <summary>
        /// Fetch a list of objects
        /// </summary>
        /// <remarks>
        /// <para>
        /// This call returns a list of objects for a specified bucket.
        /// </para>
        /// <para>
        /// You can specify the maximum number of objects to include in the list (limit).
        /// The default limit is 100 objects.
        /// </para>
        /// <para>
        /// This resource also supports pagination.
        /// Up to 1,024 objects are returned in a response.
        /// You can call this resource recursively and use the parameters startAt and beginsWith to get subsequent pages of objects within the bucket.
        /// </para>
        /// </remarks>
        /// <param name="request">Options to modify the retrieval of objects inside a bucket</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>List of objects inside a specified bucket.</returns> 
        /// <exception cref="StorageException"> If the client cannot be reached, an error was returned or deserialization failed.</exception>
        public async Task<JsonResponse<ListObjectDetails>> ListObjectsAsync(ListObjectRequest request, CancellationToken cancellationToken = default)
        {
            Check.IsNotNullOrWhitespace(request.BucketKey, nameof(request.BucketKey));
            if (request.Limit != null)
            {
                // Only a positive limit is checked; there is no upper bound on the client side.
                Check.IsPositive(request.Limit.Value, nameof(request.Limit.Value));
            }

            using (_logger.BeginScope(new Dictionary<string, object> { { "OssBucketKey", request.BucketKey } }))
            {
                var details = await _client
                        .BuildRequest(new CallerLocation(), _logger, LogId.ListObjects, "Listing objects in bucket")
                        .GET
                        .AddPathFragment("buckets")
                        .AddPathFragment(Uri.EscapeDataString(request.BucketKey))
                        .AddPathFragment("objects")
                        .QueryItem("limit", request.Limit)
                        .QueryItem("beginsWith", request.BeginsWith)
                        .QueryItem("startAt", request.StartAt)
                        .SendingNoBody
                        .WithExceptionOnFailure(async http => await HandleReasonErrorResponses(request.BucketKey, $"Unable to list objects in {request.BucketKey}", http).ConfigureAwait(false))
                        .GetResponseAsync<ListObjectDetails>(cancellationToken)
                        .ConfigureAwait(false);

                return details;
            }
        }

        /// <summary>
        /// Removes the specified object from the specified bucket.
        /// </summary>
        /// <param name="request">Options to modify the deletion of an object.</param>
        /// <param name="properties">Optional properties to configure the request.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <exception cref="StorageException"> If the client cannot be reached, an error was returned or deserialization failed.</exception>
        public async Task<EmptyResponse> DeleteObjectAsync(DeleteObjectRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default)
        {
            Check.IsNotNullOrWhitespace(request.BucketKey, nameof(request.BucketKey));
            Check.IsNotNullOrWhitespace(request.ObjectKey, nameof(request.ObjectKey));

            using (_logger.BeginScope(new Dictionary<string, object> { { "OssObjectKey", request.ObjectKey }, { "OssBucketKey", request.BucketKey } }))
            {
                var response = await _client
                        .BuildRequest(new CallerLocation(), _logger, LogId.DeleteObject, "Deleting object")
                        .DELETE
                        .AddPathFragment("buckets")
                        .AddPathFragment(Uri.EscapeDataString(request.BucketKey))
                        .AddPathFragment("objects")
                        .AddPathFragment(Uri.EscapeDataString(request.ObjectKey))
                        .SendingNoBody
                        .WithAcmSession(request.AcmSession)
                        .WithProperties(properties)
                        .WithExceptionOnFailure(async http => await HandleReasonErrorResponses(request.BucketKey, $"Unable to delete object {request.ObjectKey} in {request.BucketKey}", http).ConfigureAwait(false))
                        .SendAsync(cancellationToken)
                        .ConfigureAwait(false);
                return response;
            }
        }

        /// <summary>
        /// Copies a specified object to a new object in the same bucket.
        /// </summary>
        /// <param name="request">Options to modify the copying of an object.</param>
        /// <param name="properties">Optional properties to configure the request.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>Details about a newly created object.</returns>
        /// <exception cref="StorageException"> If the client cannot be reached, an error was returned or deserialization failed.</exception>
        public async Task<JsonResponse<CreatedObjectDetails>> CopyObjectAsync(CopyObjectRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default)
        {
            Check.IsNotNullOrWhitespace(request.BucketKey, nameof(request.BucketKey));
            Check.IsNotNullOrWhitespace(request.SourceObjectKey, nameof(request.SourceObjectKey));
            Check.IsNotNullOrWhitespace(request.DestinationObjectKey, nameof(request.DestinationObjectKey));

            using (_logger.BeginScope(new Dictionary<string, object>
            {
                { "OssObjectKey", request.SourceObjectKey },
                { "OssBucketKey", request.BucketKey },
                { "OssCopiedObjectKey", request.DestinationObjectKey }
            }))
            {
                var details = await _client
                        .BuildRequest(new CallerLocation(), _logger, LogId.CopyObject, "Copying object to new object")
                        .PUT
                        .AddPathFragment("buckets")
                        .AddPathFragment(Uri.EscapeDataString(request.BucketKey))
                        .AddPathFragment("objects")
                        .AddPathFragment(Uri.EscapeDataString(request.SourceObjectKey))
                        .AddPathFragment("copyto")
                        .AddPathFragment(Uri.EscapeDataString(request.DestinationObjectKey))
                        .SendingNoBody
                        .WithAcmSession(request.AcmSession)
                        .WithProperties(properties)
                        .WithExceptionOnFailure(async http => await HandleReasonErrorResponses(request.BucketKey, $"Unable to copy object {request.SourceObjectKey} in {request.BucketKey}", http).ConfigureAwait(false))
                        .GetResponseAsync<CreatedObjectDetails>(cancellationToken)
                        .ConfigureAwait(false);
                return details;
            }
        }

        /// <summary>
        /// Get a set of signed urls to upload an object to S3.
        /// </summary>
        /// <param name="request">Options to modify the creation of upload urls.</param>
        /// <param name="properties">Optional properties to configure the request.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>A set of signed urls to upload an object to S3.</returns>
        /// <exception cref="StorageException"> If the client cannot be reached, an error was returned or deserialization failed.</exception>
        public async Task<JsonResponse<CreateSignedResourcesDetails>> CreateSignedResourcesAsync(CreateSignedResourcesRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default)
        {
            Check.IsNotNullOrWhitespace(request.BucketKey, nameof(request.BucketKey));
            Check.IsNotNullOrWhitespace(request.ObjectKey, nameof(request.ObjectKey));

            using (_logger.BeginScope(new Dictionary<string, object> { { "OssObjectKey", request.ObjectKey }, { "OssBucketKey", request.BucketKey } }))
            {
                var details = await _client
                        .BuildRequest(new CallerLocation(), _logger, LogId.CreateSignedResources, "Create signed resources")
                        .POST
                        .AddPathFragment("buckets")
                        .AddPathFragment(Uri.EscapeDataString(request.BucketKey))
                        .AddPathFragment("objects")
                        .AddPathFragment(Uri.EscapeDataString(request.ObjectKey))
                        .AddPathFragment("signed")
                        .QueryItem("access", "readwrite")
                        .SendingJsonBody(request)
                        .WithAcmSession(request.AcmSession)
                        .WithProperties(properties)
                        .WithExceptionOnFailure(async http => await HandleReasonErrorResponses(request.BucketKey, $"Unable to create signed resources {request.ObjectKey} in {request.BucketKey}", http).ConfigureAwait(false))
                        .GetResponseAsync<CreateSignedResourcesDetails>(cancellationToken)
                        .ConfigureAwait(false);
                return details;
            }
        }

        /// <summary>
        /// Grants the designated app or autodeskid users rights to access a bucket.
        /// </summary>
        /// <param name="request">The request body for the grant access operation</param>
        /// <param name="properties">Optional properties to configure the request.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>Details to 200 response.</returns>
        /// <exception cref="StorageException"> If the client cannot be reached, an error was returned or deserialization failed.</exception>
        public async Task<JsonResponse<GrantAccessResponse>> GrantAccessAsync(GrantAccessRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default)
        {
            Check.IsNotNull(request, nameof(request));
            Check.IsNotNullOrWhitespace(request.BucketKey, nameof(request.BucketKey));
            
            using (_logger.BeginScope(new Dictionary<string, object> { { "OssBucketKey", request.BucketKey } }))
            {
                var response = await _client
                        .BuildRequest(new CallerLocation(), _logger, LogId.GrantAccess, "Granting access to bucket")
                        .POST
                        .AddPathFragment("buckets")
                        .AddPathFragment(Uri.EscapeDataString(request.BucketKey))
                        .AddPathFragment("grant")
                        .SendingJsonBody(request)
                        .WithProperties(properties)
                        .WithExceptionOnFailure(async http => await HandleReasonErrorResponses(request.BucketKey, $"Cannot grant access to bucket {request.BucketKey}", http).ConfigureAwait(false))
                        .GetResponseAsync<GrantAccessResponse>(cancellationToken)
                        .ConfigureAwait(false);
                return response;
            }

        }

        /// <summary>
        /// Revokes access to a bucket for the designated app or autodeskid user.
        /// </summary>
        /// <param name="request">The request body, containing the user to revoke access from.</param>
        /// <param name="properties">Optional properties to configure the request.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns></returns>
        /// <exception cref="StorageException"> If the client cannot be reached, an error was returned or deserialization failed.</exception>
        public async Task<EmptyResponse> RevokeAccessAsync(RevokeAccessRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default)
        {
            Check.IsNotNull(request, nameof(request));
            Check.IsNotNullOrWhitespace(request.BucketKey, nameof(request.BucketKey));

            using (_logger.BeginScope(new Dictionary<string, object> { { "OssBucketKey", request.BucketKey } }))
            {
                var response = await _client
                        .BuildRequest(new CallerLocation(), _logger, LogId.RevokeAccess, "Revoking access to bucket")
                        .POST
                        .AddPathFragment("buckets")
                        .AddPathFragment(Uri.EscapeDataString(request.BucketKey))
                        .AddPathFragment("revoke")
                        .SendingJsonBody(request)
                        .WithProperties(properties)
                        .WithExceptionOnFailure(async http => await HandleReasonErrorResponses(request.BucketKey, $"Cannot revoke access to bucket {request.BucketKey}", http).ConfigureAwait(false))
                        .SendAsync(cancellationToken)
                        .ConfigureAwait(false);
                return response;
            }
        }

        /// <summary>
        /// Obtain the status of a partial upload.
        /// </summary>
        /// <param name="request">Options to modify the retrieval of a session.</param>
        /// <param name="properties">Optional properties to configure the request.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns></returns>
        /// <exception cref="StorageException"> If the client cannot be reached, an error was returned or deserialization failed.</exception>
        public async Task<EmptyResponse> GetSessionStatusAsync(GetSessionStatusRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default)
        {
            Check.IsNotNull(request, nameof(request));
            Check.IsNotNullOrWhitespace(request.BucketKey, nameof(request.BucketKey));
            Check.IsNotNullOrWhitespace(request.ObjectKey, nameof(request.ObjectKey));
            Check.IsNotNullOrWhitespace(request.SessionId, nameof(request.SessionId));

            using (_logger.BeginScope(new Dictionary<string, object> { { "OssObjectKey", request.ObjectKey }, { "OssBucketKey", request.BucketKey }, { PartRangeLogScope.UploadUploadKeyPropertyName, request.SessionId } }))
            {
                var response = await _client
                        .BuildRequest(new CallerLocation(), _logger, LogId.GetSessionStatus, "Getting session status of object")
                        .GET
                        .AddPathFragment("buckets")
                        .AddPathFragment(Uri.EscapeDataString(request.BucketKey))
                        .AddPathFragment("objects")
                        .AddPathFragment(Uri.EscapeDataString(request.ObjectKey))
                        .AddPathFragment("status")
                        .AddPathFragment(Uri.EscapeDataString(request.SessionId))
                        .SendingNoBody
                        .WithProperties(properties)
                        .WithExceptionOnFailure(async http => await HandleReasonErrorResponses(request.BucketKey, $"Cannot get session {request.SessionId} for object {request.ObjectKey} in bucket {request.BucketKey}", http).ConfigureAwait(false))
                        .SendAsync(cancellationToken)
                        .ConfigureAwait(false);
                return response;
            }
        }

        /// <summary>
        /// Generate a download URL for a completed S3 upload.
        /// </summary>
        /// <param name="request">Options to modify the retrieval of download url.</param>
        /// <param name="properties">Optional properties to configure the request.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>Download url information.</returns>
        /// <exception cref="StorageException"> If the client cannot be reached, an error was returned or deserialization failed.</exception>
        /// <exception cref="UnmergedObjectException"> Indicates that a supported status code was returned.</exception>
        public async Task<JsonResponse<GetDownloadUrlResponse>> GetDownloadUrl(GetDownloadUrlRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default)
        {
            Check.IsNotNull(request, nameof(request));
            Check.IsNotNullOrWhitespace(request.BucketKey, nameof(request.BucketKey));
            // A null ObjectInformation throws NullReferenceException before the key check runs.
            Check.IsNotNullOrWhitespace(request.ObjectInformation.ObjectKey, nameof(request.ObjectInformation.ObjectKey));

            using (_logger.BeginScope(new Dictionary<string, object> { { "OssObjectKey", request.ObjectInformation.ObjectKey }, { "OssBucketKey", request.BucketKey } }))
            {
                // The ETag is wrapped in double quotes unless it already starts and ends with one.
                // For example, abc becomes "abc". Note that this changes the caller's request
                // object in place.
                if (request.ObjectInformation.IfNoneMatch != null)
                {
                    var eTagMatchQuotesRemoved = request.ObjectInformation.IfNoneMatch.StartsWith("\"") && request.ObjectInformation.IfNoneMatch.EndsWith("\"");
                    if (!eTagMatchQuotesRemoved)
                    {
                        request.ObjectInformation.IfNoneMatch = $"\"{request.ObjectInformation.IfNoneMatch}\"";
                    }
                }

                var details = await _client
                        .BuildRequest(new CallerLocation(), _logger, LogId.GetDownloadUrl, "Getting download url of object")
                        .GET
                        .AddPathFragment("buckets")
                        .AddPathFragment(Uri.EscapeDataString(request.BucketKey))
                        .AddPathFragment("objects")
                        .AddPathFragment(Uri.EscapeDataString(request.ObjectInformation.ObjectKey))
                        .AddPathFragment("signeds3download")
                        .QueryItem("response-content-type", request.ObjectInformation.ResponseContentType?.ToString())
                        .QueryItem("response-content-disposition", request.ObjectInformation.ResponseContentDisposition?.ToString())
                        .QueryItem("response-cache-control", request.ObjectInformation.ResponseCacheControl?.ToString())
                        .QueryItem("useCdn", request.UseCdn)
                        .QueryItem("public-resource-fallback", request.UseFallback)
                        .SendingNoBody
                        .WithProperties(properties)
                        .WithAcmSession(request.AcmSession)
                        .WithHeader("If-None-Match", request.ObjectInformation.IfNoneMatch)
                        .WithHeader("If-Modified-Since", request.ObjectInformation.IfModifiedSince?.ToString("r", CultureInfo.InvariantCulture))
                        .WithExceptionOnFailure(async http => await HandleErrorResponseNotModified(request.BucketKey, $"Cannot get signed download url for object {request.ObjectInformation.ObjectKey} in bucket {request.BucketKey}", http).ConfigureAwait(false))
                        .GetResponseAsync<GetDownloadUrlResponse>(cancellationToken)
                        .ConfigureAwait(false);

                // A chunked object has not been merged into a single object yet, so no usable
                // single download URL exists. Only this status is rejected, and that happens after
                // the request has succeeded.
                if (details?.Body?.Status == S3ObjectStatus.Chunked)
                {
                    throw new UnmergedObjectException($"Unable to get signed url for object {request.ObjectInformation.ObjectKey} in bucket {request.BucketKey}. Status {details.Body.Status} is not supported by this client. ");
                }

                return details;
            }
        }

        /// <summary>
        /// Generate Batch Get Urls
        /// </summary>
        /// <param name="request">Options to modify the retrieval of batch get urls.</param>
        /// <param name="properties">Optional properties to configure the request.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns></returns>
        /// <exception cref="StorageException"> If the client cannot be reached, an error was returned or deserialization failed.</exception>
        public async Task<JsonResponse<BatchGetDownloadUrlsResponse>> BatchGetDownloadUrls(BatchGetDownloadUrlsRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default)
        {
            Check.IsNotNull(request, nameof(request));
            Check.IsNotNullOrWhitespace(request.BucketKey, nameof(request.BucketKey));
            // The batch must hold 1 to 24 entries, since IsLessThan excludes 25. If Requests is
            // null, a NullReferenceException is thrown here rather than a check failure.
            Check.IsPositive(request.Requests.Count, nameof(request.Requests));
            Check.IsLessThan(request.Requests.Count, 25, nameof(request.Requests));

            using (_logger.BeginScope(new Dictionary<string, object> { { "OssObjectKeyCount", request.Requests.Count }, { "OssBucketKey", request.BucketKey } }))
            {
                var details = await _client
                        .BuildRequest(new CallerLocation(), _logger, LogId.BatchGetDownloadUrls, "Batch getting download urls of objects")
                        .POST
                        .AddPathFragment("buckets")
                        .AddPathFragment(Uri.EscapeDataString(request.BucketKey))
                        .AddPathFragment("objects")
                        .AddPathFragment("batchsigneds3download")
                        .QueryItem("public-resource-fallback", request.UsePublicResourceFallback)
                        .QueryItem("useCdn", request.UseCdn)
                        .SendingJsonBody(request)
                        .WithProperties(properties)
                        .WithExceptionOnFailure(async http => await HandleReasonErrorResponses(request.BucketKey, $"Cannot get signed download url for {request.Requests.Count} objects in bucket {request.BucketKey}", http).ConfigureAwait(false))
                        .GetResponseAsync<BatchGetDownloadUrlsResponse>(cancellationToken)
                        .ConfigureAwait(false);
                return details;
            }
        }

        /// <summary>
        /// Get a set of signed urls to upload an object to S3.
        /// </summary>
        /// <param name="request">Options to modify the retrieval of upload url.</param>
        /// <param name="properties">Optional properties to configure the request.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>List of part file details for the new multipart upload.</returns>
        /// <exception cref="StorageException"> If the client cannot be reached, an error was returned or deserialization failed.</exception>
        public async Task<JsonResponse<GetUploadUrlsResponse>> GetUploadUrls(GetUploadUrlsRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default)
        {
            Check.IsNotNull(request, nameof(request));
            Check.IsNotNullOrWhitespace(request.BucketKey, nameof(request.BucketKey));
            Check.IsNotNullOrWhitespace(request.ObjectKey, nameof(request.ObjectKey));
            // Parts is optional; when set it must be in 1..25. FirstPart is only allowed together
            // with Parts, and must then be positive.
            if (request.Parts != null)
            {
                Check.IsPositive(request.Parts.Value, nameof(request.Parts));
                Check.IsLessThan(request.Parts.Value, 26, nameof(request.Parts));
                if (request.FirstPart != null)
                {
                    Check.IsPositive(request.FirstPart.Value, nameof(request.FirstPart));
                }
            }
            else
            {
                // Passing FirstPart without Parts is rejected here.
                Check.IsFalse(request.FirstPart != null, nameof(request.FirstPart));
            }

            // When they are absent, the log scope records parts and firstPart as 1, but the query
            // leaves both out.
            using (_logger.BeginScope(new Dictionary<string, object> { { "OssObjectKey", request.ObjectKey }, { "OssBucketKey", request.BucketKey }, { "OssUploadParts", request.Parts ?? 1 }, { "OssUploadFirstPart", request.FirstPart ?? 1 } }))
            {
                var details = await _client
                        .BuildRequest(new CallerLocation(), _logger, LogId.GetUploadUrls, "Getting upload url for object")
                        .GET
                        .AddPathFragment("buckets")
                        .AddPathFragment(Uri.EscapeDataString(request.BucketKey))
                        .AddPathFragment("objects")
                        .AddPathFragment(Uri.EscapeDataString(request.ObjectKey))
                        .AddPathFragment("signeds3upload")
                        .QueryItem("parts", request.Parts)
                        .QueryItem("firstPart", request.FirstPart)
                        .QueryItem("uploadKey", request.UploadKey)
                        .QueryItem("useAcceleration", (bool?)request.UseAcceleration)
                        .SendingNoBody
                        .WithProperties(properties)
                        .WithExceptionOnFailure(async http => await HandleReasonErrorResponses(request.BucketKey, $"Cannot get signed upload urls for {request.ObjectKey} in bucket {request.BucketKey}", http).ConfigureAwait(false))
                        .GetResponseAsync<GetUploadUrlsResponse>(cancellationToken)
                        .ConfigureAwait(false);
                return details;
            }
        }

        /// <summary>
        /// Finalizes a multi-part upload of an object to an S3 bucket or to API Storage, or verifies a single part upload.
        /// </summary>
        /// <param name="request">Options to modify the completion of an upload.</param>
        /// <param name="properties">Optional properties to configure the request.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>Complete Information about an uploaded storage object.</returns>
        /// <exception cref="StorageException"> If the client cannot be reached, an error was returned or deserialization failed.</exception>
        public async Task<JsonResponse<CompleteUploadResponse>> CompleteUpload(CompleteUploadRequest request, IDictionary<string, object> properties = null, CancellationToken cancellationToken = default)
        {
            Check.IsNotNull(request, nameof(request));
            Check.IsNotNullOrWhitespace(request.BucketKey, nameof(request.BucketKey));
            Check.IsNotNullOrWhitespace(request.ObjectKey, nameof(request.ObjectKey));
            Check.IsNotNullOrWhitespace(request.UploadKey, nameof(request.UploadKey));

            // Surrounding double quotes are trimmed from each ETag, so "\"abc\"" is sent as "abc".
            // The list is replaced on the caller's request object. A null or empty list is left
            // untouched.
            if (request.ETags?.Count > 0)
            {
                var cleanedETags = new List<string>();
                foreach (var eTag in request.ETags)
                {
                    cleanedETags.Add(eTag.Trim('"'));
                }
                request.ETags = cleanedETags;
            }
          
            using (_logger.BeginScope(new Dictionary<string, object> { { "OssObjectKey", request.ObjectKey }, { "OssBucketKey", request.BucketKey }, { "OssUploadKey", request.UploadKey } }))
            {
                var response = await _client
                        .BuildRequest(new CallerLocation(), _logger, LogId.CompleteUpload, "Completing upload of object")
                        .POST
                        .AddPathFragment("buckets")
                        .AddPathFragment(Uri.EscapeDataString(request.BucketKey))
                        .AddPathFragment("objects")
                        .AddPathFragment(Uri.EscapeDataString(request.ObjectKey))
                        .AddPathFragment("signeds3upload")
                        .SendingJsonBody(request)
                        .WithHeader("x-ads-meta-Content-Type", request.UploadContentType?.ToString())
                        .WithHeader("x-ads-meta-Content-Disposition", request.UploadContentDisposition?.ToString())
                        .WithHeader("x-ads-meta-Content-Encoding", request.UploadContentEncoding)
                        .WithHeader("x-ads-meta-Cache-Control", request.UploadCacheControl?.ToString())
                        .WithProperties(properties)
                        .WithExceptionOnFailure(async http => await HandleReasonErrorResponses(request.BucketKey, $"Cannot complete upload for {request.ObjectKey} in bucket {request.BucketKey} using upload key {request.UploadKey}", http).ConfigureAwait(false))
                        .GetResponseAsync<CompleteUploadResponse>(cancellationToken)
                        .ConfigureAwait(false);
                return response;
            }
        }


        /// <summary>
        /// Throws storage exception for reason errors.
        /// </summary>
        private async Task<FluentRestException> HandleReasonErrorResponses(string bucketKey, string message, HttpResponseMessage http)
        {
            try
            {
                // Gateway errors have their own shape and are checked before the body is read as a
                // storage reply.
                var apigeeException = await ApigeeErrorParsing.TryCreateApigeeException(http).ConfigureAwait(false);
                if (apigeeException != null)
                {
                    return apigeeException;
                }

                var payload = await http.Content.ReadAsStringAsync().ConfigureAwait(false);
                // JObject.Parse throws on an empty body, plain text or a JSON array, and the catch
                // below turns that into a generic StorageException.
                var obj = JObject.Parse(payload);

                // The key lookup ignores case, so "Reason" and "REASON" match as well.
                if (obj.TryGetValue("reason", StringComparison.OrdinalIgnoreCase, out var token))
                {
                    var reason = token.Value<string>();
                    // Both the status and the reason text must match. A 409 with any other reason,
                    // or a call made without a bucket key such as ListBucketsAsync, becomes a
                    // plain StorageException.
                    if (http.StatusCode == HttpStatusCode.Conflict && bucketKey != null && string.Equals(reason, "Bucket already exists", StringComparison.OrdinalIgnoreCase))
                    {
                        return new BucketAlreadyExistsException(bucketKey, reason, http, message);
                    }

                    if (http.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable && string.Equals(reason, "Overlapping Ranges", StringComparison.OrdinalIgnoreCase))
                    {
                        return new OverlappingRangesException(message, reason, http);
                    }

                    if (http.StatusCode == HttpStatusCode.BadRequest && string.Equals(reason, "Mismatched Checksums", StringComparison.OrdinalIgnoreCase))
                    {
                        return new MismatchedChecksumsException(message, reason, http);
                    }

                    // Only this case copies the whole reply body onto the exception, as a
                    // CompleteUploadErrorResponse, so callers can see which parts failed.
                    if (http.StatusCode == HttpStatusCode.BadRequest && string.Equals(reason, "MissingOrInvalidParts", StringComparison.OrdinalIgnoreCase))
                    {
                        var errorResponse = obj.ToObject<CompleteUploadErrorResponse>();
                        return new MissingOrInvalidPartsException(message, reason, http) { ErrorResponse = errorResponse };
                    }

                    // This is the fallback for an unrecognised reason; the reason text is appended
                    // to the message and also kept separately.
                    return new StorageException(http, message + ": " + token.Value<string>(), reason);
                }

                // With no reason field, the whole JSON object is put into the message. For
                // example, a caller message "Cannot list buckets" with the body {"error":"x"}
                // gives "Cannot list buckets: " followed by the formatted object text.
                return new StorageException(http, $"{message}: {obj}");
            }
            catch (Exception ex)
            {
                return new StorageException(http, message + ": Failed to parse response body in exception handling", ex);
            }
        }

        /// <summary>
        /// The NotModified branch is the only place a failed status maps to no exception. A 304
        /// answer to If-None-Match or If-Modified-Since is an expected outcome rather than an
        /// error. Every other status falls through to the shared reason parsing.
        /// </summary>
        private Task<FluentRestException> HandleErrorResponseNotModified(string bucketKey, string message, HttpResponseMessage http)
        {
            if (http.StatusCode == HttpStatusCode.NotModified)
            {
                // A null exception is returned so the fluent client raises nothing for 304. What
                // it then returns from GetResponseAsync is up to that client, which is why
                // GetDownloadUrl reads the body with null-conditional access.
                return Task.FromResult<FluentRestException>(null);
            }

            return HandleReasonErrorResponses(bucketKey, message, http);
        }
    }
}
