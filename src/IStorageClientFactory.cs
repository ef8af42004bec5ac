using Autodesk.Http.DevPortal;

namespace Autodesk.Storage.Client
{
    /// <summary>
    /// Makes storage clients, bare over a given pipeline builder or over a new one.
    /// </summary>
    public interface IStorageClientFactory : IClientFactory<IStorageClient>
    {
    }
}
