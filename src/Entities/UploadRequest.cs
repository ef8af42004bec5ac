using System;
using System.IO;
using System.Net.Http.Headers;
using Autodesk.Http;
using Autodesk.Http.DevPortal;
using Autodesk.Http.Fluent;

namespace Autodesk.Storage.Client.Entities
{
  /// <summary>
  /// Request to upload raw content into a specific object.
  /// </summary>
  public class UploadRequest 
  {
    /// <summary>
    /// Gets or sets  the BucketKey is the key of the bucket in which the object is to be uploaded.
    /// </summary>
    public String BucketKey { get; set; }

    /// <summary>
    /// Gets or sets  the ObjectKey is the key uder which the content will be accessible. 
    /// </summary>
    public String ObjectKey { get; set; }

    /// <summary>
    /// Gets or sets a callback Func that returns the Content of the object.
    /// </summary>
    public Func<Stream> ContentStreamMarshaller { get; set; }

    /// <summary>
    /// Gets or sets  The KMS MIME type of the content to be uploaded.
    /// </summary>
    public MediaTypeHeaderValue ContentType { get; set; }

    /// <summary>
    /// Gets or sets  The length of the stream returned by the ContentStreamMarshaller.
    /// </summary>
    /// <remarks>
    /// For resumable uploads the length will be verified against the stream and ArgumentOutOfRangeException will be thrown if they are not equal.
    /// </remarks>
    public long ContentLength { get; set; }

    /// <summary>
    /// Gets or sets  the content-disposition to be associated with the object.
    /// </summary>
    public ContentDispositionHeaderValue ContentDisposition { get; set; }

    /// <summary>
    /// Required for ACM enabled accounts.
    /// Gets or sets  the user ACM session information.
    /// </summary>
    public AcmSession AcmSession { get; set; }

    /// <summary>
    /// Gets or sets  the cache-control header.
    /// </summary>
    public String CacheControl { get; set; }

  }
}
