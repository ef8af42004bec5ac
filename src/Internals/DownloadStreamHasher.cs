/*
 * Hashes a download with SHA-1 while it is written. Callers write to Destination, a CryptoStream
 * whose hash transform passes each byte unchanged to the wrapped destination and adds it to the
 * SHA-1 state. ValidateHash then finishes the hash and compares it with the expected value.
 * Dispose releases both the CryptoStream and the hash object.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Autodesk.Extensions;
using Autodesk.Extensions.Conversion;
using Autodesk.Extensions.Streams;
using Autodesk.Storage.Client.Entities;

namespace Autodesk.Storage.Client.Internals
{
	public class DownloadStreamHasher : IDownloadStreamHasher, IDisposable
	{
		private readonly SHA1 _sha1;
		private readonly CryptoStream _sha1Stream;

		public DownloadStreamHasher(Stream destination)
		{
			Check.IsNotNull(destination, nameof(destination));
			var sha1Destination = destination;

			_sha1 = SHA1.Create();
			_sha1Stream = new CryptoStream(new DelegatingStream(sha1Destination, false), _sha1, CryptoStreamMode.Write);
		}

		public Stream Destination => _sha1Stream;

		/// <summary>
		/// Call this once, after the last byte has been written. A null expected hash accepts any
		/// computed hash, and the comparison ignores case, so "AB12" matches "ab12".
		/// </summary>
		public string ValidateHash(string expectedHash)
		{
			_sha1Stream.FlushFinalBlock();
			var observed = _sha1.Hash?.ToHexString();
			if (observed == null || (expectedHash != null &&
			                         !observed.Equals(expectedHash, StringComparison.OrdinalIgnoreCase)))
			{
				throw new CorruptDownloadException("Corrupt OSS bytes received in transit during streaming download - supplied SHA1 is: " + expectedHash + " and bytes transferred gave SHA1 of: " + observed);
			}

			return observed;
		}

		public void Dispose()
		{
			_sha1Stream.Dispose();
			_sha1.Dispose();
		}
	}
}
