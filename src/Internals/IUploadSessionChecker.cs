using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Storage.Client.Entities;

namespace Autodesk.Storage.Client.Internals
{
    public interface IUploadSessionChecker
    {
        /// <summary>
        /// The ETag of each part, by number, that the service already holds for the upload.
        /// </summary>
        Task<IDictionary<int, string>> GetExistingSessionStatus(CommonUploadComponents uploadComponents, string uploadKey, CancellationToken ct);
    }
}
