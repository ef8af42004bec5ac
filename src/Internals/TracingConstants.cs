/*
 * Holds the span names and tag keys used when tracing storage downloads, uploads and part
 * checksums, so every trace shares the same strings. The tags are typed: file size is recorded as
 * a double and the others as strings, all under the "oss." prefix.
 */
using Autodesk.Extensions.OpenTracing;

namespace Autodesk.Storage.Client.Internals
{
    public static class TracingConstants
    {
        public static readonly string SpanNameDownload = "Storage Download";
        public static readonly string SpanNameUpload = "Storage Upload";

        public static readonly string SpanNameStreamChecksum = "Storage Part Checksum";

        public static readonly OpenStringTag TagKeyFileExtension =
            new OpenStringTag("oss.file_extension");

        public static readonly OpenDoubleTag TagKeyFileSize = new OpenDoubleTag("oss.file_size");
        public static readonly OpenStringTag TagKeyBucket = new OpenStringTag("oss.bucket");
        public static readonly OpenStringTag TagKeyObject = new OpenStringTag("oss.object");
        public static readonly OpenStringTag TagKeySessionId = new OpenStringTag("oss.session_id");
        public static readonly OpenStringTag TagKeyUploadKey = new OpenStringTag("oss.upload_key");
    }
}
