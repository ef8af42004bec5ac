/*
 * Runs the client end to end against a storage service at a given base address. It builds one
 * service provider and resolves from it the storage client, the seekable uploader and the
 * downloader. It then works on a fresh transient bucket holding one file. The bucket key, and the
 * file name used as object key, tie the create, upload, list and download calls together, and each
 * call is awaited before the next.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Autodesk.Storage.Client;
using Autodesk.Storage.Client.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Example
{
    /// <summary>
    /// Creates a bucket, uploads a file into it, lists the bucket and downloads the object back beside the file.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // Missing or blank arguments, or a path to no existing file, print usage instead of
            // calling the service.
            if (args.Length < 2 || string.IsNullOrWhiteSpace(args[0]) || string.IsNullOrWhiteSpace(args[1]) || !File.Exists(args[1]))
            {
                Console.WriteLine("Needs the storage service's base address and the path of a file to upload:");
                Console.WriteLine("  dotnet run --project example -- http://127.0.0.1:5080 path/to/file");
                return 0;
            }

            var path = Path.GetFullPath(args[1]);
            var services = new ServiceCollection();
            services.AddLogging().AddStorageClientTwoLegged();
            // Configure edits the options whenever they are built, so it can come after
            // AddStorageClientTwoLegged; new Uri throws UriFormatException on a relative address.
            services.Configure<StorageTwoLeggedOptions>(o => o.RestClientOptions.BaseAddress = new Uri(args[0]));
            // Disposing the provider as Main ends also disposes the disposable singletons it
            // created, the storage client among them.
            using var provider = services.BuildServiceProvider();
            var client = provider.GetRequiredService<IStorageClient>();

            // Guid format N gives 32 hex digits without hyphens; taking the first 8 makes keys
            // like example-1a2b3c4d, so repeated runs are unlikely to meet on one bucket.
            var bucketKey = "example-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var bucket = await client.CreateBucketAsync(new CreateBucketRequest { BucketKey = bucketKey, PolicyKey = PolicyKey.Transient });
            Console.WriteLine($"Created bucket {bucket.Body.BucketKey} ({bucket.Body.PolicyKey})");

            // The object key is the bare file name, and the download asks for that same key.
            var objectKey = Path.GetFileName(path);
            var uploaded = await provider.GetRequiredService<ISeekableStorageUploader>().UploadDiskFileAsync(new UploadFileRequest
            {
                Path = path,
                ObjectCreationData = new CommonUploadComponents { BucketKey = bucketKey, ObjectKey = objectKey }
            });
            Console.WriteLine($"Uploaded {uploaded.ObjectUploaded.ObjectKey}: {uploaded.ObjectUploaded.Size} bytes, {uploaded.ObjectUploaded.ContentType}");

            var listed = await client.ListObjectsAsync(new ListObjectRequest { BucketKey = bucketKey });
            foreach (var item in listed.Body.Items)
            {
                Console.WriteLine($"Listed {item.ObjectKey}: {item.Size} bytes, SHA-1 {item.Sha1}");
            }

            // File.Create overwrites any earlier .downloaded copy; await using closes it once the
            // download has written into it, before Main returns.
            var target = path + ".downloaded";
            await using (var destination = File.Create(target))
            {
                var downloaded = await provider.GetRequiredService<IStorageDownloader>().DownloadAsync(
                    new DownloadRequest { BucketKey = bucketKey, ObjectKey = objectKey }, destination);
                Console.WriteLine($"Downloaded {downloaded.Object.ObjectKey} to {target}: {downloaded.Object.Size} bytes, SHA-1 {downloaded.DownloadedSha1}");
            }

            return 0;
        }
    }
}
