// Stand-in for the storage service: its buckets, objects, open uploads and signed URLs, held in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace StorageServer
{
    /// <summary>
    /// All state of the service; every read and change takes <see cref="Lock"/>.
    /// </summary>
    public sealed class Store
    {
        public object Lock { get; } = new object();

        public SortedDictionary<string, Bucket> Buckets { get; } = new SortedDictionary<string, Bucket>(StringComparer.Ordinal);

        public Dictionary<string, Upload> Uploads { get; } = new Dictionary<string, Upload>();

        public Dictionary<string, SignedTarget> Signed { get; } = new Dictionary<string, SignedTarget>();

        /// <summary>
        /// How many parts have been sent to signed upload URLs.
        /// </summary>
        public int PartUploads { get; set; }

        public string Sign(SignedTarget target)
        {
            var token = NewKey();
            Signed[token] = target;
            return token;
        }

        /// <summary>
        /// The target of a signed URL that has not expired; a single-use one is spent by this call.
        /// </summary>
        public SignedTarget Resolve(string token, SignedKind kind)
        {
            if (!Signed.TryGetValue(token, out var target) || target.Kind != kind || target.Expires < DateTimeOffset.UtcNow)
            {
                return null;
            }

            if (target.SingleUse)
            {
                Signed.Remove(token);
            }

            return target;
        }

        public static string NewKey() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
    }

    public sealed class Bucket
    {
        public string Key { get; set; }

        public string PolicyKey { get; set; }

        public string Region { get; set; }

        public string Owner { get; set; }

        public DateTimeOffset Created { get; set; }

        /// <summary>
        /// Access granted to others, by auth id; the owner has full access besides.
        /// </summary>
        public Dictionary<string, string> Grants { get; } = new Dictionary<string, string>();

        public SortedDictionary<string, StoredObject> Objects { get; } = new SortedDictionary<string, StoredObject>(StringComparer.Ordinal);
    }

    public sealed class StoredObject
    {
        public StoredObject(string key, byte[] data)
        {
            Key = key;
            Created = Accessed = DateTimeOffset.UtcNow;
            Write(data);
        }

        public string Key { get; }

        public byte[] Data { get; private set; }

        /// <summary>
        /// Taken when the bytes are stored; it also serves as the object's ETag.
        /// </summary>
        public string Sha1 { get; private set; }

        public string ContentType { get; set; } = "application/octet-stream";

        public string ContentDisposition { get; set; }

        public string ContentEncoding { get; set; }

        public string CacheControl { get; set; }

        public DateTimeOffset Created { get; set; }

        public DateTimeOffset Modified { get; set; }

        public DateTimeOffset Accessed { get; set; }

        /// <summary>
        /// Replaces the object's bytes; its size, SHA-1 and modified date follow.
        /// </summary>
        public void Write(byte[] data)
        {
            Data = data;
            Sha1 = Convert.ToHexStringLower(SHA1.HashData(data));
            Modified = DateTimeOffset.UtcNow;
        }

        public StoredObject CopyAs(string key) => new StoredObject(key, Data)
        {
            ContentType = ContentType,
            ContentDisposition = ContentDisposition,
            ContentEncoding = ContentEncoding,
            CacheControl = CacheControl
        };
    }

    public sealed class Upload
    {
        public string Key { get; set; }

        public string BucketKey { get; set; }

        public string ObjectKey { get; set; }

        public SortedDictionary<int, byte[]> Parts { get; } = new SortedDictionary<int, byte[]>();

        public Dictionary<int, string> PartMd5 { get; } = new Dictionary<int, string>();

        public long Received => Parts.Values.Sum(p => (long)p.Length);
    }

    public enum SignedKind
    {
        Part,
        Object,
        Resource
    }

    public sealed class SignedTarget
    {
        public SignedKind Kind { get; set; }

        public string BucketKey { get; set; }

        public string ObjectKey { get; set; }

        public string UploadKey { get; set; }

        public int Part { get; set; }

        public DateTimeOffset Expires { get; set; }

        public bool SingleUse { get; set; }

        /// <summary>
        /// What a download URL serves in place of the object's own headers; null keeps the object's.
        /// </summary>
        public string ContentType { get; set; }

        public string ContentDisposition { get; set; }

        public string CacheControl { get; set; }
    }
}
