/*
 * Builds a non-seekable uploader around a storage client and S3 client.
 */
namespace Autodesk.Storage.Client
{
    public interface INonSeekableStorageUploaderFactory
    {
        INonSeekableStorageUploader Create(IStorageClient client, IS3Client s3Client);
    }
}
