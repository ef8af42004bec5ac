using System.IO;

namespace Autodesk.Storage.Client.Internals
{
    public interface IFile
    {
        /// <summary>
        /// Opens a file for asynchronous reads at any position.
        /// </summary>
        Stream OpenOverlapped(string path, FileMode mode, FileAccess access, FileShare share);
    }
}
