using Autodesk.Http.DevPortal;

namespace Autodesk.Storage.Client
{
    /// <summary>
    /// Makes S3 clients, bare over a given pipeline builder or over a new one.
    /// </summary>
    public interface IS3ClientFactory : IClientFactory<IS3Client>
    {
    }
}
