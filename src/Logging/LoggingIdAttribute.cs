/*
 * Each instance passes the same StorageId to its base, so instances differ only by name.
 */
using Autodesk.Extensions;

namespace Autodesk.Storage.Client.Logging
{
	public class LoggingIdAttribute : EventIdAttribute
	{
		public LoggingIdAttribute(string name) : base(StorageId, name)
		{
		}

		public static readonly int StorageId = 723462452;
	}
}
