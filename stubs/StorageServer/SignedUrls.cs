// Stand-in for the storage service: uploads and downloads through S3-style signed URLs that point back at this service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;

namespace StorageServer
{
    public static partial class StorageServerApp
    {
        private const int MaximumUrlsPerRequest = 25;
        private const int MaximumParts = 10000;
        /// <summary>
        /// The upload and download URLs signed here always live one hour, while the storage
        /// service's signed upload and download endpoints take a minutesExpiration query value (1
        /// to 60 minutes, two by default), which no handler in this stub reads.
        /// </summary>
        private static readonly TimeSpan UrlLifetime = TimeSpan.FromHours(1);

        private static void MapSignedUrls(WebApplication app, Store store)
        {
            app.MapGet("/buckets/{bucketKey}/objects/{objectKey}/signeds3upload", (HttpContext http, string bucketKey, string objectKey, int? parts, int? firstPart, string uploadKey) =>
            {
                var count = parts ?? 1;
                var first = firstPart ?? 1;
                if (count < 1 || count > MaximumUrlsPerRequest || first < 1 || first + count - 1 > MaximumParts)
                {
                    return Reason(400, "Invalid parts");
                }

                lock (store.Lock)
                {
                    if (!store.Buckets.ContainsKey(bucketKey))
                    {
                        return Reason(404, "Bucket not found");
                    }

                    Upload upload;
                    if (uploadKey == null)
                    {
                        upload = new Upload { Key = Store.NewKey(), BucketKey = bucketKey, ObjectKey = objectKey };
                        store.Uploads[upload.Key] = upload;
                    }
                    else if (!TryGetUpload(store, bucketKey, objectKey, uploadKey, out upload))
                    {
                        return Reason(404, "Upload not found");
                    }

                    var expires = DateTimeOffset.UtcNow + UrlLifetime;
                    var urls = Enumerable.Range(first, count).Select(part => $"{Base(http)}/s3/{store.Sign(new SignedTarget
                    {
                        Kind = SignedKind.Part,
                        UploadKey = upload.Key,
                        Part = part,
                        Expires = expires
                    })}").ToList();
                    return Results.Json(new
                    {
                        uploadKey = upload.Key,
                        uploadExpiration = DateTimeOffset.UtcNow.AddDays(1),
                        urlExpiration = expires,
                        urls
                    });
                }
            });

            app.MapPost("/buckets/{bucketKey}/objects/{objectKey}/signeds3upload", (HttpContext http, string bucketKey, string objectKey, CompleteBody body) =>
            {
                lock (store.Lock)
                {
                    if (body?.UploadKey == null || !TryGetUpload(store, bucketKey, objectKey, body.UploadKey, out var upload))
                    {
                        return Reason(404, "Upload not found");
                    }

                    if (!store.Buckets.TryGetValue(bucketKey, out var bucket))
                    {
                        return Reason(404, "Bucket not found");
                    }

                    var eTags = body.ETags ?? new List<string>();
                    bool Fits(int part) => part <= eTags.Count && upload.PartMd5.TryGetValue(part, out var md5) && md5 == eTags[part - 1];
                    var complete = eTags.Count > 0
                        && eTags.Count == upload.Parts.Count
                        && Enumerable.Range(1, eTags.Count).All(Fits)
                        && upload.Received == body.Size;
                    if (!complete)
                    {
                        return Results.Json(new
                        {
                            reason = "MissingOrInvalidParts",
                            uploadKey = upload.Key,
                            size = new { expected = body.Size, detected = upload.Received },
                            parts = upload.Parts.Select(p => new
                            {
                                part = p.Key,
                                size = p.Value.LongLength,
                                eTag = upload.PartMd5[p.Key],
                                // With no ETags to check against, every part that the service holds fits.
                                status = eTags.Count == 0 || Fits(p.Key) ? "Ok" : "Unexpected"
                            })
                        }, statusCode: 400);
                    }

                    var stored = new StoredObject(objectKey, upload.Parts.Values.SelectMany(p => p).ToArray())
                    {
                        ContentType = Meta(http, "Content-Type") ?? "application/octet-stream",
                        ContentDisposition = Meta(http, "Content-Disposition"),
                        ContentEncoding = Meta(http, "Content-Encoding"),
                        CacheControl = Meta(http, "Cache-Control")
                    };
                    bucket.Objects[objectKey] = stored;
                    store.Uploads.Remove(upload.Key);
                    var result = ObjectJson(http, bucket, stored);
                    result["contentType"] = stored.ContentType;
                    return Results.Json(result);
                }
            });

            app.MapGet("/buckets/{bucketKey}/objects/{objectKey}/status/{uploadKey}", (HttpContext http, string bucketKey, string objectKey, string uploadKey) =>
            {
                lock (store.Lock)
                {
                    if (!TryGetUpload(store, bucketKey, objectKey, uploadKey, out var upload))
                    {
                        return Reason(404, "Upload not found");
                    }

                    // The upload is still open: 202, with the bytes received so far.
                    http.Response.Headers["x-ads-upload-size"] = upload.Received.ToString();
                    return Results.Json(new { uploadKey, size = upload.Received }, statusCode: 202);
                }
            });

            app.MapGet("/buckets/{bucketKey}/objects/{objectKey}/signeds3download", (HttpContext http, string bucketKey, string objectKey) =>
            {
                lock (store.Lock)
                {
                    if (!TryGetObject(store, bucketKey, objectKey, out _, out var stored, out var notFound))
                    {
                        return notFound;
                    }

                    var headers = http.Request.GetTypedHeaders();
                    var modifiedSince = headers.IfModifiedSince;
                    if (headers.IfNoneMatch.Any(e => e.Tag.Value.Trim('"') == stored.Sha1)
                        || (modifiedSince != null && TruncateToSeconds(stored.Modified) <= modifiedSince))
                    {
                        return Results.StatusCode(304);
                    }

                    return Results.Json(DownloadJson(http, store, bucketKey, stored));
                }
            });

            app.MapPost("/buckets/{bucketKey}/objects/batchsigneds3download", (HttpContext http, string bucketKey, BatchBody body) =>
            {
                lock (store.Lock)
                {
                    if (!store.Buckets.ContainsKey(bucketKey))
                    {
                        return Reason(404, "Bucket not found");
                    }

                    var results = new Dictionary<string, object>();
                    foreach (var request in body?.Requests ?? new List<BatchItem>())
                    {
                        results[request.ObjectKey] = TryGetObject(store, bucketKey, request.ObjectKey, out _, out var stored, out _)
                            ? DownloadJson(http, store, bucketKey, stored)
                            : new { reason = "Object not found" };
                    }

                    return Results.Json(new { results });
                }
            });

            app.MapPut("/s3/{token}", async (HttpContext http, string token) =>
            {
                var data = await ReadBody(http.Request);
                lock (store.Lock)
                {
                    var target = store.Resolve(token, SignedKind.Part);
                    if (target == null)
                    {
                        return S3Error(403, "AccessDenied", "Request has expired or is not signed");
                    }

                    if (!store.Uploads.TryGetValue(target.UploadKey, out var upload))
                    {
                        return S3Error(404, "NoSuchUpload", "The specified upload does not exist");
                    }

                    var md5 = Convert.ToHexStringLower(MD5.HashData(data));
                    upload.Parts[target.Part] = data;
                    upload.PartMd5[target.Part] = md5;
                    store.PartUploads++;
                    http.Response.Headers.ETag = $"\"{md5}\"";
                    return Results.Ok();
                }
            });

            app.MapGet("/s3/{token}", (HttpContext http, string token) => ServeObject(http, store, token, SignedKind.Object));

            app.MapGet("/signed/{token}", (HttpContext http, string token) => ServeObject(http, store, token, SignedKind.Resource));

            // A signed resource is read and written: a PUT replaces the object's bytes.
            app.MapPut("/signed/{token}", async (HttpContext http, string token) =>
            {
                var data = await ReadBody(http.Request);
                lock (store.Lock)
                {
                    var refused = ResolveObject(store, token, SignedKind.Resource, out _, out var stored);
                    if (refused != null)
                    {
                        return refused;
                    }

                    stored.Write(data);
                    return Results.Ok();
                }
            });
        }

        /// <summary>
        /// The object's bytes with the headers stored with it, where the signed URL names none in their place.
        /// </summary>
        private static IResult ServeObject(HttpContext http, Store store, string token, SignedKind kind)
        {
            lock (store.Lock)
            {
                var refused = ResolveObject(store, token, kind, out var target, out var stored);
                if (refused != null)
                {
                    return refused;
                }

                stored.Accessed = DateTimeOffset.UtcNow;
                http.Response.Headers.ContentDisposition = target.ContentDisposition ?? stored.ContentDisposition;
                http.Response.Headers.ContentEncoding = stored.ContentEncoding;
                http.Response.Headers.CacheControl = target.CacheControl ?? stored.CacheControl;
                return Results.Bytes(stored.Data, target.ContentType ?? stored.ContentType, lastModified: stored.Modified,
                    entityTag: new EntityTagHeaderValue($"\"{stored.Sha1}\""), enableRangeProcessing: true);
            }
        }

        /// <summary>
        /// The object that a signed URL names, or the S3 error that refuses it (null when there is none). The caller holds the lock.
        /// </summary>
        private static IResult ResolveObject(Store store, string token, SignedKind kind, out SignedTarget target, out StoredObject stored)
        {
            stored = null;
            target = store.Resolve(token, kind);
            if (target == null)
            {
                return S3Error(403, "AccessDenied", "Request has expired or is not signed");
            }

            return TryGetObject(store, target.BucketKey, target.ObjectKey, out _, out stored, out _)
                ? null
                : S3Error(404, "NoSuchKey", "The specified key does not exist");
        }

        private static object DownloadJson(HttpContext http, Store store, string bucketKey, StoredObject stored)
        {
            var token = store.Sign(new SignedTarget
            {
                Kind = SignedKind.Object,
                BucketKey = bucketKey,
                ObjectKey = stored.Key,
                Expires = DateTimeOffset.UtcNow + UrlLifetime,
                // A download URL's response-… values are served in place of the object's own.
                ContentType = http.Request.Query["response-content-type"],
                ContentDisposition = http.Request.Query["response-content-disposition"],
                CacheControl = http.Request.Query["response-cache-control"]
            });
            return new
            {
                status = "complete",
                url = $"{Base(http)}/s3/{token}",
                size = stored.Data.LongLength,
                sha1 = stored.Sha1,
                @params = new Dictionary<string, string>()
            };
        }

        private static bool TryGetUpload(Store store, string bucketKey, string objectKey, string uploadKey, out Upload upload)
        {
            return store.Uploads.TryGetValue(uploadKey, out upload) && upload.BucketKey == bucketKey && upload.ObjectKey == objectKey;
        }

        private static string Meta(HttpContext http, string name) => http.Request.Headers["x-ads-meta-" + name].FirstOrDefault();

        private static DateTimeOffset TruncateToSeconds(DateTimeOffset date) => DateTimeOffset.FromUnixTimeSeconds(date.ToUnixTimeSeconds());

        private static IResult S3Error(int status, string code, string message)
        {
            var xml = $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><Error><Code>{SecurityElement.Escape(code)}</Code><Message>{SecurityElement.Escape(message)}</Message></Error>";
            return Results.Content(xml, "application/xml", statusCode: status);
        }

        private static async Task<byte[]> ReadBody(HttpRequest request)
        {
            using var buffer = new MemoryStream();
            await request.Body.CopyToAsync(buffer);
            return buffer.ToArray();
        }
    }

    public sealed class CompleteBody
    {
        public string UploadKey { get; set; }

        public long Size { get; set; }

        public List<string> ETags { get; set; }
    }

    public sealed class BatchItem
    {
        public string ObjectKey { get; set; }
    }

    public sealed class BatchBody
    {
        public List<BatchItem> Requests { get; set; }
    }
}
