/*
 * Stores and reads an upload key and part number in Exception.Data, under the property names
 * defined by PartRangeLogScope. This lets those values travel with an exception to whatever code
 * logs it.
 */
using Autodesk.Extensions;

namespace Autodesk.Storage.Client.Logging
{
	public static class ExceptionMarkup
	{
		public static Maybe<string> GetOssUploadUploadKey(this System.Exception ex)
		{
			Check.IsNotNull(ex, nameof(ex));
			if (ex.Data.Contains(PartRangeLogScope.UploadUploadKeyPropertyName))
			{
				return (string)ex.Data[PartRangeLogScope.UploadUploadKeyPropertyName];
			}
			else
			{
				return Maybe.Empty<string>();
			}
		}

		public static int? GetOssUploadPartNumber(this System.Exception ex)
		{
			Check.IsNotNull(ex, nameof(ex));
			if (ex.Data.Contains(PartRangeLogScope.UploadUploadKeyPropertyName))
			{
				return (int)ex.Data[PartRangeLogScope.UploadPartNumberPropertyName];
			}
			else
			{
				return default;
			}
		}

		/// <summary>
		/// Overwrites any earlier values. It returns false so it can be called inside an exception
		/// filter without catching the exception.
		/// </summary>
		public static bool AddOssUploadUploadKeyIdAndPart(this System.Exception ex, string uploadKey, int partNumber)
		{
			Check.IsNotNull(ex, nameof(ex));
			ex.Data[PartRangeLogScope.UploadUploadKeyPropertyName] = uploadKey;
			ex.Data[PartRangeLogScope.UploadPartNumberPropertyName] = partNumber;
			return false;
		}
	}
}
