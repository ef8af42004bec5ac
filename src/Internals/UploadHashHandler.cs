/*
 * Checks each upload response after it passes the pipeline: when an upload succeeds, the server's
 * ETag must equal the MD5 recorded with the request, or a checksum-mismatch exception carrying the
 * HTTP response is thrown. Requests with other names and unsuccessful responses pass through
 * untouched, and the method completes synchronously.
 */
using System;
using Autodesk.Extensions;
using Autodesk.Http;
using Autodesk.Http.Pipeline;
using Autodesk.Storage.Client.Entities;

using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Storage.Client.Internals
{
    public class UploadHashHandler : RestClientPipelineDelegatingHandler
    {
        public override Task PostInvokeAsync(IRestClientContext context, CancellationToken cancellationToken)
        {
            Check.IsNotNull(context, nameof(context));
            Check.IsNotNull(context.RequestContext, nameof(context.RequestContext));
            Check.IsNotNull(context.ResponseContext, nameof(context.ResponseContext));
            Check.IsNotNull(context.ResponseContext.Response, nameof(context.ResponseContext.Response));
            Check.IsNotNull(context.ResponseContext.HttpResponse, nameof(context.ResponseContext.HttpResponse));

            if (context.RequestContext.RequestName == "S3Upload" && context.ResponseContext.Response.IsSuccessStatusCode)
            {
                PipelineUploadInfo uploadInfo = context.RequestContext.Request.GetUploadInfo();
                if (uploadInfo == null)
                {
                    // A successful upload with no upload info attached can't be verified, so it
                    // fails here.
                    throw new ArgumentException(nameof(uploadInfo));
                }

                string localHash = uploadInfo.Md5Hash;
                // The ETag tag arrives wrapped in double quotes, which are stripped before
                // comparing; a missing ETag gives null.
                string serverHash = context.ResponseContext.HttpResponse.Headers.ETag?.Tag.Trim(new[] {'"'});

                // Case is ignored, so hex digits in either case match; a null server hash fails
                // unless the local hash is null as well.
                if (!string.Equals(serverHash, localHash, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new MismatchedChecksumsException(
                        "Hash mismatch during upload. Local Hash: " + localHash + " S3 ETag: " + serverHash,
                        string.Empty,
                        context.ResponseContext.HttpResponse);
                }
            }
            
            return Task.CompletedTask;
        }
    }
}
