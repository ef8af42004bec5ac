namespace Autodesk.Storage.Client.Logging
{
	/// <summary>
	/// The requests of the library. The LoggingId string is the request's name in the pipeline:
	/// UrlFetchingHandler and UploadHashHandler look for "S3Download" and "S3Upload".
	/// </summary>
	public enum LogId
	{
		[LoggingId("CreateBucket")]
		CreateBucket,

		[LoggingId("DeleteBucket")]
		DeleteBucket,

		[LoggingId("GetBucketDetails")]
		GetBucketDetails,

		[LoggingId("GetObjectDetails")]
		GetObjectDetails,

		[LoggingId("ListObjects")]
		ListObjects,

		[LoggingId("DeleteObject")]
		DeleteObject,

		[LoggingId("CopyObject")]
		CopyObject,

		[LoggingId("CreateSignedResources")]
		CreateSignedResources,

		[LoggingId("GrantAccess")]
		GrantAccess,

		[LoggingId("RevokeAccess")]
		RevokeAccess,

		[LoggingId("GetSessionStatus")]
		GetSessionStatus,

		[LoggingId("GetDownloadUrl")]
		GetDownloadUrl,

		[LoggingId("BatchGetDownloadUrls")]
		BatchGetDownloadUrls,

		[LoggingId("GetUploadUrls")]
		GetUploadUrls,

		[LoggingId("CompleteUpload")]
		CompleteUpload,

		[LoggingId("S3Download")]
		S3Download,

		[LoggingId("S3Upload")]
		S3Upload
	}
}
