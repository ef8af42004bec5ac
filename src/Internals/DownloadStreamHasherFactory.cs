/*
 * Creates a DownloadStreamHasher around the stream it is given.
 */
using System.IO;

namespace Autodesk.Storage.Client.Internals
{
	public class DownloadStreamHasherFactory : IDownloadStreamHasherFactory
	{
		public IDownloadStreamHasher Create(Stream destinationToWrap)
		{
			return new DownloadStreamHasher(destinationToWrap);
		}
	}
}
