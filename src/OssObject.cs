namespace Autodesk.Storage.Client
{
	/// <summary>
	/// The OssObject class
	/// </summary>
	public class OssObject
	{
		/// <summary>
		/// Gets or sets the bucket.
		/// </summary>
		/// <value>
		/// The bucket.
		/// </value>
		public string? Bucket { get; set; }
		/// <summary>
		/// Gets or sets the key.
		/// </summary>
		/// <value>
		/// The key.
		/// </value>
		public string? Key { get; set; }
	};
}
