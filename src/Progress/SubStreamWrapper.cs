/*
 * Exposes a window of length bytes, starting at offset, of a stream, optionally disposing the
 * original stream.
 */
using System.IO;
using Autodesk.Storage.Client.Internals;

namespace Autodesk.Storage.Client.Progress
{
	public class SubStreamWrapper : ISubStreamWrapper
	{
		public Stream WrapToSubset(Stream stream, long offset, long length, bool disposeOriginal)
		{
			return new SubStream(stream, offset, length, disposeOriginal);
		}
	}
}
