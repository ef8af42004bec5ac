namespace Autodesk.Storage.Client
{
	/// <summary>
	/// Constants helpful when writing with Storage Service apis
	/// </summary>
	public static class Constants
	{
		/// <summary>
		/// 1,048,576 bytes; the sizes below are 5 MiB = 5,242,880 and 10 MiB = 10,485,760.
		/// </summary>
		private static readonly int Mebibyte = 1024 * 1024;

		/// <summary>
		/// The recommended part size for Upload and Download operations
		/// </summary>
		public static readonly int RecommendedPartSize = 5 * Mebibyte;

		/// <summary>
		/// The minimum threshold which resumable uploads should be used
		/// </summary>
		public static readonly int RecommendedResumableMinimumPartSize = 10 * Mebibyte;

		/// <summary>
		/// The name of the link which holds retry information when a 'storage:create' step is retried.
		/// </summary>
		public static readonly string RetryLinkName = "IStorageClient-RetryLink";
	}
}
