/*
 * Provides key/value pairs for a logging scope that tags log entries with an upload part number
 * and upload key. The property names are the same ones ExceptionMarkup uses on exceptions.
 */
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Storage.Client.Logging
{
	public class PartRangeLogScope : IEnumerable<KeyValuePair<string, object>>
	{
		private readonly int? _partNumber;
		public string UploadKey { get; set; }
		public static readonly string UploadUploadKeyPropertyName = "OssUploadUploadKeyId";
		public static readonly string UploadPartNumberPropertyName = "OssUploadPartNumber";

		public PartRangeLogScope(string uploadKey, int partNumber)
		{
			UploadKey = uploadKey;
			_partNumber = partNumber;
		}

		public PartRangeLogScope(int partNumber)
		{
			_partNumber = partNumber;
		}

		public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
		{
			// Both constructors set the part number, so this pair is always produced; the key pair
			// appears only when the key is not empty.
			if (_partNumber.HasValue)
			{
				yield return new KeyValuePair<string, object> (UploadPartNumberPropertyName, _partNumber);
			}

			if (!string.IsNullOrEmpty(UploadKey))
			{
				yield return new KeyValuePair<string, object> (UploadUploadKeyPropertyName, UploadKey);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
