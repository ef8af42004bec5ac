/*
 * Builds a seekable uploader around a storage client and S3 client.
 */
namespace Autodesk.Storage.Client
{
    public interface ISeekableStorageUploaderFactory
    {
        ISeekableStorageUploader Create(IStorageClient client, IS3Client s3Client);
    }
}
