/*
 * Direct S3 transfer contract: two Download overloads, one taking a range header separate from the
 * request, and an Upload that sends one part using URLs from a parts provider.
 */
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http.Fluent;
using Autodesk.Storage.Client.Entities;
using Autodesk.Storage.Client.Internals;

namespace Autodesk.Storage.Client
{
    public interface IS3Client
    {
        Task<S3DownloadStreamResponse> Download(
            DownloadRequest request,
            CancellationToken ct);

        Task<S3DownloadStreamResponse> Download(
            DownloadRequest request,
            RangeHeaderValue range,
            CancellationToken ct);

        Task<EmptyResponse> Upload(
            S3UploadRequest request,
            IUploadPartsUrlProvider partsProvider,
            CancellationToken ct);
    }
}
