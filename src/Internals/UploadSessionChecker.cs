/*
 * Finds which parts of an earlier multipart upload already reached the server, by asking the
 * storage client to complete the upload and reading the parts report carried by the missing-parts
 * error. The result maps each part reported Ok to its ETag; any other outcome gives an empty map,
 * so the caller uploads everything again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions;
using Autodesk.Storage.Client.Entities;
using Microsoft.Extensions.Logging;

namespace Autodesk.Storage.Client.Internals
{
    public class UploadSessionChecker : IUploadSessionChecker
    {
        public UploadSessionChecker(ILogger<UploadSessionChecker> logger, IStorageClient client)
        {
            Check.IsNotNull(logger, nameof(logger));
            Check.IsNotNull(client, nameof(client));

            _logger = logger;
            _client = client;
        }
        
        public async Task<IDictionary<int, string>> GetExistingSessionStatus(CommonUploadComponents uploadComponents, string uploadKey, CancellationToken ct)
        {
            Check.IsNotNull(uploadComponents, nameof(uploadComponents));
            // Only an existing session, named by its upload key, can be checked.
            Check.IsNotNullOrWhitespace(uploadKey, nameof(uploadKey));

            try
            {
                var request = new CompleteUploadRequest
                {
                    BucketKey = uploadComponents.BucketKey,
                    ObjectKey = uploadComponents.ObjectKey,
                    Size = 1,
                    UploadKey = uploadKey
                };

                await _client.CompleteUpload(request, uploadComponents.Properties, ct).ConfigureAwait(false);
            }
            catch (MissingOrInvalidPartsException mioe)
            {
                // Parts with any other status are dropped and so count as not uploaded; a part
                // number listed twice makes ToDictionary throw, and that exception leaves this
                // method.
                return mioe.ErrorResponse.Parts.Where(x => x.Status == PartStatus.Ok)
                           .ToDictionary(x => x.Part, x => x.ETag);
            }
            catch (Exception ex) when (!ct.IsCancellationRequested)
            {
                // Any other failure, except the caller's cancellation, yields an empty map, so
                // every part is uploaded again; so does a completion that doesn't throw.
                _logger.LogException("Failed to obtain session status; continuing as though full upload", ex);
            }

            return new Dictionary<int, string>();
        }

        private readonly ILogger<UploadSessionChecker> _logger;
        private readonly IStorageClient _client;
    }
}
