/*
 * Fills an S3DownloadStreamResponse from an HTTP response by handing over the response content as
 * a stream, rather than reading it into memory first. Error responses go through the
 * ErrorResponseMarshaller base; this override only handles the body.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions;
using Autodesk.Extensions.Json;
using Autodesk.Http;
using Autodesk.Http.Fluent.Implementation;
using Autodesk.Storage.Client.Entities;

namespace Autodesk.Storage.Client.Internals
{
    public class S3DownloadStreamResponseMarshaller : ErrorResponseMarshaller<S3DownloadStreamResponse>
    {
        protected override async Task MarshalAsync([NotNull] S3DownloadStreamResponse output, [NotNull] HttpResponseMessage input, CancellationToken ct)
        {
            Check.IsNotNull(output, nameof(output));
            Check.IsNotNull(input, nameof(input));
            Check.IsNotNull(input.Content, nameof(input.Content));

            output.Body = await input.Content.ReadAsStreamAsync().ConfigureAwait(false);

            // Marks the body as an unbuffered stream, so a consumer reads it from the response as
            // it goes.
            output.IsBuffered = false;
        }
    }
}
