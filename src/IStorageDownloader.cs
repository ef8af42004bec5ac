using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Storage.Client.Entities;

namespace Autodesk.Storage.Client
{
    public interface IStorageDownloader
    {
        /// <summary>
        /// Downloads an object, or the request's range of it, into <paramref name="destination"/>.
        /// </summary>
        Task<DownloadObjectDetails> DownloadAsync(
            DownloadRequest request,
            Stream destination,
            IProgress<DownloadProgress> progress = null,
            CancellationToken ct = default);
    }
}
