using Autodesk.Storage.Client.Entities;

namespace Autodesk.Storage.Client.Internals
{
    public interface IUploadPartsUrlProviderFactory
    {
        /// <param name="uploadKey">An earlier upload to resume, or null for a new one.</param>
        IUploadPartsUrlProvider GetUploadPartsUrlProvider(CommonUploadComponents uploadInfo, string uploadKey);
    }
}
