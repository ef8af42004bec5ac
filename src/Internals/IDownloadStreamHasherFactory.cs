/*
 * Makes a hasher wrapped around a download's destination stream.
 */
using System.IO;

namespace Autodesk.Storage.Client.Internals
{
    public interface IDownloadStreamHasherFactory
    {
        IDownloadStreamHasher Create(Stream destinationToWrap);
    }
}
