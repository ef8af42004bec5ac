// Stand-in for the storage service: its JSON REST API over buckets and objects, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace StorageServer
{
    public static partial class StorageServerApp
    {
        private const int DefaultPageSize = 10;

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSingleton<Store>();
            var app = builder.Build();
            var store = app.Services.GetRequiredService<Store>();
            app.Use((http, next) =>
            {
                // ASP.NET Core decodes a path but for %2F, which stays in a route value: an object key is held
                // as the caller gave it, "/" and all.
                foreach (var name in new[] { "objectKey", "newObjectKey" })
                {
                    if (http.Request.RouteValues[name] is string key)
                    {
                        http.Request.RouteValues[name] = key.Replace("%2F", "/", StringComparison.OrdinalIgnoreCase);
                    }
                }

                return next(http);
            });
            MapBuckets(app, store);
            MapObjects(app, store);
            MapSignedUrls(app, store);
            app.MapFallback(() => Results.Json(new { message = "No such resource" }, statusCode: StatusCodes.Status404NotFound));
            return app;
        }

        private static void MapBuckets(WebApplication app, Store store)
        {
            app.MapPost("/buckets", (HttpContext http, BucketBody body) =>
            {
                // Only a null body or an empty or blank key is refused here; the real service also
                // answers 400 for a bucket key that is not 3 to 128 characters of lowercase
                // letters, digits, '-', '_' and '.'.
                if (string.IsNullOrWhiteSpace(body?.BucketKey))
                {
                    return Reason(400, "Invalid bucket key");
                }

                lock (store.Lock)
                {
                    if (store.Buckets.ContainsKey(body.BucketKey))
                    {
                        return Reason(409, "Bucket already exists");
                    }

                    var bucket = new Bucket
                    {
                        Key = body.BucketKey,
                        PolicyKey = body.PolicyKey ?? "transient",
                        Region = http.Request.Headers["x-ads-region"].FirstOrDefault() ?? "US",
                        Owner = Caller(http),
                        Created = DateTimeOffset.UtcNow
                    };
                    foreach (var permission in body.Allow ?? new List<PermissionBody>())
                    {
                        bucket.Grants[permission.AuthId] = permission.Access;
                    }

                    store.Buckets[bucket.Key] = bucket;
                    return Results.Json(BucketJson(bucket));
                }
            });

            app.MapGet("/buckets", (HttpContext http, string region, int? limit, string startAt) =>
            {
                var size = limit ?? DefaultPageSize;
                if (size < 1 || size > 100)
                {
                    return Reason(400, "Invalid limit");
                }

                lock (store.Lock)
                {
                    var keys = store.Buckets.Values
                        .Where(b => region == null || b.Region == region)
                        .Where(b => startAt == null || string.CompareOrdinal(b.Key, startAt) >= 0)
                        .Take(size + 1)
                        .ToList();
                    return Results.Json(new
                    {
                        items = keys.Take(size).Select(b => new { bucketKey = b.Key, createdDate = b.Created.ToUnixTimeMilliseconds(), policyKey = b.PolicyKey }),
                        next = keys.Count > size ? NextPage(http, "/buckets", keys[size].Key, ("limit", size.ToString()), ("region", region)) : null
                    });
                }
            });

            app.MapGet("/buckets/{bucketKey}/details", (string bucketKey) =>
            {
                lock (store.Lock)
                {
                    return store.Buckets.TryGetValue(bucketKey, out var bucket) ? Results.Json(BucketJson(bucket)) : BucketNotFound();
                }
            });

            app.MapDelete("/buckets/{bucketKey}", (string bucketKey) =>
            {
                lock (store.Lock)
                {
                    return store.Buckets.Remove(bucketKey) ? Results.Ok() : BucketNotFound();
                }
            });

            app.MapPost("/buckets/{bucketKey}/grant", (string bucketKey, GrantBody body) =>
            {
                lock (store.Lock)
                {
                    if (!store.Buckets.TryGetValue(bucketKey, out var bucket))
                    {
                        return BucketNotFound();
                    }

                    foreach (var permission in body?.Allow ?? new List<PermissionBody>())
                    {
                        bucket.Grants[permission.AuthId] = permission.Access;
                    }

                    return Results.Json(new { permissions = Permissions(bucket) });
                }
            });

            app.MapPost("/buckets/{bucketKey}/revoke", (string bucketKey, RevokeBody body) =>
            {
                lock (store.Lock)
                {
                    if (!store.Buckets.TryGetValue(bucketKey, out var bucket))
                    {
                        return BucketNotFound();
                    }

                    foreach (var revoked in body?.Revoke ?? new List<PermissionBody>())
                    {
                        bucket.Grants.Remove(revoked.AuthId);
                    }

                    return Results.Ok();
                }
            });
        }

        private static void MapObjects(WebApplication app, Store store)
        {
            app.MapGet("/buckets/{bucketKey}/objects", (HttpContext http, string bucketKey, int? limit, string beginsWith, string startAt) =>
            {
                var size = limit ?? DefaultPageSize;
                if (size < 1 || size > 100)
                {
                    return Reason(400, "Invalid limit");
                }

                lock (store.Lock)
                {
                    if (!store.Buckets.TryGetValue(bucketKey, out var bucket))
                    {
                        return BucketNotFound();
                    }

                    var objects = bucket.Objects.Values
                        .Where(o => beginsWith == null || o.Key.StartsWith(beginsWith, StringComparison.Ordinal))
                        .Where(o => startAt == null || string.CompareOrdinal(o.Key, startAt) >= 0)
                        .Take(size + 1)
                        .ToList();
                    return Results.Json(new
                    {
                        items = objects.Take(size).Select(o => ObjectJson(http, bucket, o)),
                        next = objects.Count > size
                            ? NextPage(http, $"/buckets/{Uri.EscapeDataString(bucketKey)}/objects", objects[size].Key, ("limit", size.ToString()), ("beginsWith", beginsWith))
                            : null
                    });
                }
            });

            app.MapGet("/buckets/{bucketKey}/objects/{objectKey}/details", (HttpContext http, string bucketKey, string objectKey) =>
            {
                lock (store.Lock)
                {
                    if (!TryGetObject(store, bucketKey, objectKey, out var bucket, out var stored, out var notFound))
                    {
                        return notFound;
                    }

                    var with = http.Request.Query["with"].ToHashSet();
                    var details = ObjectJson(http, bucket, stored);
                    details["contentType"] = stored.ContentType;
                    AddIf(details, with, "createdDate", stored.Created.ToUnixTimeMilliseconds());
                    AddIf(details, with, "lastModifiedDate", stored.Modified.ToUnixTimeMilliseconds());
                    AddIf(details, with, "lastAccessedDate", stored.Accessed.ToUnixTimeMilliseconds());
                    AddIf(details, with, "quarantined", false);
                    return Results.Json(details);
                }
            });

            app.MapDelete("/buckets/{bucketKey}/objects/{objectKey}", (string bucketKey, string objectKey) =>
            {
                lock (store.Lock)
                {
                    if (!TryGetObject(store, bucketKey, objectKey, out var bucket, out _, out var notFound))
                    {
                        return notFound;
                    }

                    bucket.Objects.Remove(objectKey);
                    return Results.Ok();
                }
            });

            app.MapPut("/buckets/{bucketKey}/objects/{objectKey}/copyto/{newObjectKey}", (HttpContext http, string bucketKey, string objectKey, string newObjectKey) =>
            {
                lock (store.Lock)
                {
                    if (!TryGetObject(store, bucketKey, objectKey, out var bucket, out var stored, out var notFound))
                    {
                        return notFound;
                    }

                    var copy = stored.CopyAs(newObjectKey);
                    bucket.Objects[newObjectKey] = copy;
                    return Results.Json(ObjectJson(http, bucket, copy));
                }
            });

            app.MapPost("/buckets/{bucketKey}/objects/{objectKey}/signed", (HttpContext http, string bucketKey, string objectKey, SignedResourceBody body) =>
            {
                lock (store.Lock)
                {
                    if (!TryGetObject(store, bucketKey, objectKey, out _, out _, out var notFound))
                    {
                        return notFound;
                    }

                    var expires = DateTimeOffset.UtcNow.AddMinutes(body?.MinutesExpiration > 0 ? body.MinutesExpiration : 60);
                    var token = store.Sign(new SignedTarget
                    {
                        Kind = SignedKind.Resource,
                        BucketKey = bucketKey,
                        ObjectKey = objectKey,
                        Expires = expires,
                        SingleUse = body?.SingleUse ?? false
                    });
                    return Results.Json(new
                    {
                        signedUrl = $"{Base(http)}/signed/{token}",
                        expiration = expires.ToUnixTimeMilliseconds(),
                        singleUse = (body?.SingleUse ?? false).ToString().ToLowerInvariant()
                    });
                }
            });
        }

        internal static IResult Reason(int status, string reason) => Results.Json(new { reason }, statusCode: status);

        private static IResult BucketNotFound() => Reason(404, "Bucket not found");

        internal static bool TryGetObject(Store store, string bucketKey, string objectKey, out Bucket bucket, out StoredObject stored, out IResult notFound)
        {
            stored = null;
            notFound = null;
            if (!store.Buckets.TryGetValue(bucketKey, out bucket))
            {
                notFound = BucketNotFound();
                return false;
            }

            if (!bucket.Objects.TryGetValue(objectKey, out stored))
            {
                notFound = Reason(404, "Object not found");
                return false;
            }

            return true;
        }

        internal static string Base(HttpContext http) => $"{http.Request.Scheme}://{http.Request.Host}";

        /// <summary>
        /// The caller's bearer token stands for the caller; there is no sign-in here.
        /// </summary>
        private static string Caller(HttpContext http)
        {
            var authorization = http.Request.Headers.Authorization.FirstOrDefault();
            // The token is never validated and, without the "Bearer " prefix, the caller becomes
            // "anonymous", unlike the real service, which answers 401 to a missing or invalid
            // token. Here the raw token string is what a new bucket stores as its owner.
            return authorization?.StartsWith("Bearer ", StringComparison.Ordinal) == true ? authorization.Substring(7) : "anonymous";
        }

        private static string NextPage(HttpContext http, string path, string startAt, params (string Name, string Value)[] query)
        {
            var items = query.Where(q => q.Value != null).Append((Name: "startAt", Value: startAt));
            return $"{Base(http)}{path}?" + string.Join("&", items.Select(q => $"{q.Name}={Uri.EscapeDataString(q.Value)}"));
        }

        private static object BucketJson(Bucket bucket) => new
        {
            bucketKey = bucket.Key,
            bucketOwner = bucket.Owner,
            createdDate = bucket.Created.ToUnixTimeMilliseconds(),
            policyKey = bucket.PolicyKey,
            permissions = Permissions(bucket)
        };

        private static IEnumerable<object> Permissions(Bucket bucket)
        {
            return new[] { new { authId = bucket.Owner, access = "full" } }
                .Concat(bucket.Grants.Select(g => new { authId = g.Key, access = g.Value }));
        }

        internal static Dictionary<string, object> ObjectJson(HttpContext http, Bucket bucket, StoredObject stored) => new Dictionary<string, object>
        {
            ["bucketKey"] = bucket.Key,
            ["objectKey"] = stored.Key,
            ["objectId"] = $"urn:adsk.objects:os.object:{bucket.Key}/{stored.Key}",
            ["sha1"] = stored.Sha1,
            ["size"] = stored.Data.LongLength,
            ["location"] = $"{Base(http)}/buckets/{Uri.EscapeDataString(bucket.Key)}/objects/{Uri.EscapeDataString(stored.Key)}"
        };

        private static void AddIf(Dictionary<string, object> details, ISet<string> with, string name, object value)
        {
            if (with.Contains(name))
            {
                details[name] = value;
            }
        }
    }

    public sealed class PermissionBody
    {
        public string AuthId { get; set; }

        public string Access { get; set; }
    }

    public sealed class BucketBody
    {
        public string BucketKey { get; set; }

        public string PolicyKey { get; set; }

        public List<PermissionBody> Allow { get; set; }
    }

    public sealed class GrantBody
    {
        public List<PermissionBody> Allow { get; set; }
    }

    public sealed class RevokeBody
    {
        public List<PermissionBody> Revoke { get; set; }
    }

    public sealed class SignedResourceBody
    {
        public int MinutesExpiration { get; set; }

        public bool? SingleUse { get; set; }
    }
}
