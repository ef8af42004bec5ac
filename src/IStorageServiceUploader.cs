using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http.Fluent;
using Autodesk.Storage.Client.Entities;

namespace Autodesk.Storage.Client
{
  /// <summary>
  /// The contract for service which can upload data.
  /// </summary>
  public interface IStorageServiceUploader
  {
    /// <summary>
    /// Gets or sets the maximum file size to be uploaded in a single request.
    /// If the file size exceeds this value, then the data will be uploaded in chunks using several requests.
    /// </summary>
    /// <remarks>
    /// Has a default value of 5 MB.
    /// Same as ContentRangeDividerInBytes's default value.
    /// </remarks>
    long MaximumFileSizeForSingleUploadInBytes { get; set; }

    /// <summary>
    /// Uploads the contents of the stream specified in the request.
    /// Preforms the task in regular or resumable way depending on ContentLength.
    /// </summary>
    /// <param name="request">The request to be used for the upload.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns> A JSON that provides the bucketKey, objectId and objectKey of the uploaded file.</returns>
    Task<JsonResponse<CreatedObjectDetails>> Upload(UploadRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// Gets or sets the length of an individial content chunk used as a divider for creating the multitude of ranges.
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
    long ContentRangeDividerInBytes { get; set; }
  }
}
