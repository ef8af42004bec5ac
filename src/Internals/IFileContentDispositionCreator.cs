/*
 * Gives the Content-Disposition header value for a file path.
 */
using System.Net.Http.Headers;

namespace Autodesk.Storage.Client.Internals
{
    public interface IFileContentDispositionCreator
    {
        ContentDispositionHeaderValue GetFileContentDisposition(string path);
    }
}
