using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Storage.Client.Internals
{
    public interface IUploadPartHasher
    {
        /// <summary>
        /// The hex MD5 of the whole of a seekable part.
        /// </summary>
        Task<string> GetStreamMd5(Stream input, CancellationToken ct);
    }
}
