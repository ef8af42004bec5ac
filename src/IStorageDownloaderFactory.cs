namespace Autodesk.Storage.Client
{
    public interface IStorageDownloaderFactory
    {
        /// <summary>
        /// Builds a downloader bound to the given storage client.
        /// </summary>
        IStorageDownloader Create(IStorageClient client);
    }
}
