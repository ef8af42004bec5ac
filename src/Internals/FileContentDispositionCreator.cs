/*
 * Builds an "attachment" Content-Disposition header from a file's name, times and size.
 */
using System.IO;
using System.Net.Http.Headers;

namespace Autodesk.Storage.Client.Internals
{
	public class FileContentDispositionCreator : IFileContentDispositionCreator
	{
		public ContentDispositionHeaderValue GetFileContentDisposition(string path)
		{
			var file = new FileInfo(path);
			// Reloads the metadata so the header reflects the file as it is now; Length throws if
			// the file does not exist.
			file.Refresh();

			var res = new ContentDispositionHeaderValue("attachment")
			{
				FileNameStar = file.Name,
				FileName = file.Name,
				CreationDate = file.CreationTimeUtc,
				ModificationDate = file.LastWriteTimeUtc,
				ReadDate = file.LastAccessTimeUtc,
				Size = file.Length
			};

			return res;
		}
	}
}
