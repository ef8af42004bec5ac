/*
 * Sets the target URL of a pipeline request just before it is sent, chosen by request name:
 * downloads get a URL from the storage client, uploads get their part's URL from the provider
 * attached to the request, and all other requests go on unchanged. A not-modified download ends
 * early with a synthetic 304 response instead of being sent. After a download is sent, the SHA-1
 * and size returned with its URL are copied onto a stream response.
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
    public class UrlFetchingHandler : RestClientPipelineDelegatingHandler
    {
        public UrlFetchingHandler(IStorageClient storageClient)
        {
            Check.IsNotNull(storageClient, nameof(storageClient));

            _storageClient = storageClient;
        }

        public override Task InvokeAsync(IRestClientContext context, CancellationToken cancellationToken)
        {
            Check.IsNotNull(context, nameof(context));
            Check.IsNotNull(context.RequestContext, nameof(context.RequestContext));
            Check.IsNotNull(context.RequestContext.Request, nameof(context.RequestContext.Request));
            Check.IsNotNull(context.RequestContext.HttpRequest, nameof(context.RequestContext.HttpRequest));

            // Names are matched exactly, so any other spelling or casing goes to the base handler.
            return context.RequestContext.RequestName switch
            {
                "S3Download" => InvokeDownload(context, cancellationToken),
                "S3Upload" => InvokeUpload(context, cancellationToken),
                _ => InvokeBase(context, cancellationToken)
            };
        }

        private async Task InvokeDownload(IRestClientContext context, CancellationToken cancellationToken)
        {
            GetDownloadUrlRequest downloadRequest = context.RequestContext.Request.GetDownloadUrlRequest();
            if (downloadRequest == null)
            {
                throw new ArgumentException(nameof(GetDownloadUrlRequest));
            }

            var response =
                await _storageClient.GetDownloadUrl(downloadRequest, cancellationToken: cancellationToken).ConfigureAwait(false);

            // Nothing is sent: both the pipeline response and the HTTP response become 304, so
            // later handlers see a not-modified result.
            if (response.StatusCode == System.Net.HttpStatusCode.NotModified)
            {
                context.ResponseContext.Response = new S3DownloadStreamResponse
                {
                    StatusCode = System.Net.HttpStatusCode.NotModified
                };
                context.ResponseContext.HttpResponse = new HttpResponseMessage(System.Net.HttpStatusCode.NotModified);
                return;
            }

            // The request URI is replaced in place, so the prepared HTTP request is sent to the
            // fetched URL.
            Uri url = new Uri(response.Body.Url);
            context.RequestContext.HttpRequest.RequestUri = url;
            await InvokeBase(context, cancellationToken).ConfigureAwait(false);

            // Only a stream response receives the checksum and size; any other response type is
            // left as the base handler set it.
            if (context.ResponseContext.Response is S3DownloadStreamResponse downloadStreamResponse)
            {
                downloadStreamResponse.Sha1 = response.Body.Sha1;
                downloadStreamResponse.Size = response.Body.Size;
            }
        }

        private async Task InvokeUpload(IRestClientContext context, CancellationToken cancellationToken)
        {
            PipelineUploadInfo uploadInfo = context.RequestContext.Request.GetUploadInfo();
            if (uploadInfo == null)
            {
                throw new ArgumentException(nameof(PipelineUploadInfo));
            }

            var partsProvider = uploadInfo.PartsProvider;
            // The part number selects its cohort URL; this await may fetch new cohorts or refresh
            // expired URLs before the request goes out.
            var uploadUrl = await partsProvider.GetPart(uploadInfo.PartNumber, cancellationToken).ConfigureAwait(false);
            context.RequestContext.HttpRequest.RequestUri = uploadUrl;
            await InvokeBase(context, cancellationToken).ConfigureAwait(false);
        }

        private Task InvokeBase(IRestClientContext context, CancellationToken cancellationToken)
        {
            // Passes the request on through the pipeline, where it is sent to whatever URI has
            // been set.
            return base.InvokeAsync(context, cancellationToken);
        }

        private readonly IStorageClient _storageClient;
    }
}
