/*
 * Attaches a GetDownloadUrlRequest or a PipelineUploadInfo to a request builder as a named
 * property, and reads it back from the built RestRequest, so later request handling can recover
 * the object that started the call. Each writer and reader pair depends on sharing the same fixed
 * key string. The readers return null when the property is absent.
 */
using System.Collections.Generic;
using Autodesk.Extensions;
using Autodesk.Http;
using Autodesk.Http.Fluent;
using Autodesk.Storage.Client.Entities;

namespace Autodesk.Storage.Client.Internals
{
    public static class RequestBuilderExtensions
    {
        [NotNull]
        public static IInvoke WithDownloadUrlRequest([NotNull] this IInvoke builder, [NotNull] GetDownloadUrlRequest request)
        {
            Check.IsNotNull(builder, nameof(builder));

            return builder.WithProperties(new Dictionary<string, object>
            {
                ["GetDownloadUrlRequest"] = request
            });
        }

        [CanBeNull]
        public static GetDownloadUrlRequest GetDownloadUrlRequest([NotNull] this RestRequest request)
        {
            Check.IsNotNull(request, nameof(request));

            // The key must match the one written by WithDownloadUrlRequest, or the lookup finds
            // nothing.
            var possible = request.GetPropertyObject<GetDownloadUrlRequest>("GetDownloadUrlRequest");
            // GetPropertyObject yields a Maybe; an empty one becomes null, so callers must handle
            // a request built without this property.
            return possible.HasValue ? possible.Value : null;
        }

        [NotNull]
        public static IInvoke WithUploadInfo([NotNull] this IInvoke builder, [NotNull] PipelineUploadInfo uploadInfo)
        {
            Check.IsNotNull(builder, nameof(builder));
            Check.IsNotNull(uploadInfo, nameof(uploadInfo));

            return builder.WithProperties(new Dictionary<string, object>
            {
                ["PipelineUploadInfo"] = uploadInfo
            });
        }

        [CanBeNull]
        public static PipelineUploadInfo GetUploadInfo([NotNull] this RestRequest request)
        {
            Check.IsNotNull(request, nameof(request));

            var possible = request.GetPropertyObject<PipelineUploadInfo>("PipelineUploadInfo");
            return possible.HasValue ? possible.Value : null;
        }
    }
}
