/*
 * Builds a new URL provider for each upload, sharing one storage client and applying the batch
 * size and expiry margin fixed at construction. The batch size must be positive; the margin isn't
 * checked, so a zero or negative value fetches URLs again only once they have expired.
 */
using Autodesk.Extensions;
using Autodesk.Storage.Client.Entities;
using System;

namespace Autodesk.Storage.Client.Internals
{
    public class UploadPartsUrlProviderFactory : IUploadPartsUrlProviderFactory
    {
        private readonly IStorageClient _storageClient;
        private readonly int _batchSize;
        private readonly TimeSpan _refreshTime;
        
        public UploadPartsUrlProviderFactory(IStorageClient storageClient, int batchSize, TimeSpan refreshTime)
        {
            Check.IsNotNull(storageClient, nameof(storageClient));
            Check.IsPositive(batchSize, nameof(batchSize));

            _storageClient = storageClient;
            _batchSize = batchSize;
            _refreshTime = refreshTime;
        }

        public IUploadPartsUrlProvider GetUploadPartsUrlProvider(CommonUploadComponents uploadInfo, string uploadKey)
        {
            // Each call gets its own cohorts, part counter and upload key, so uploads don't share
            // URL state.
            return new UploadPartsUrlProvider(_storageClient, uploadInfo, uploadKey)
            {
                BatchSize = _batchSize,
                RefreshTime = _refreshTime
            };
        }
    }
}
