/*
 * Opens files as FileStreams for asynchronous, random-access I/O.
 */
using System.IO;

namespace Autodesk.Storage.Client.Internals
{
	public class File : IFile
	{
		/// <summary>
		/// A buffer size of 1 turns off FileStream's own buffering.
		/// </summary>
		private const int DefaultBufferSize = 1;

		public Stream OpenOverlapped(string path, FileMode mode, FileAccess access, FileShare share)
		{
			return new FileStream(path, mode, access, share, DefaultBufferSize, FileOptions.Asynchronous | FileOptions.RandomAccess);
		}
	}
}
