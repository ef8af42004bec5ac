/*
 * Uploads a disk file by path; SharingAccess defaults to FileShare.Read, with an optional parallel
 * flag and upload key.
 */
using System.IO;

namespace Autodesk.Storage.Client.Entities
{
    public class UploadFileRequest
    {
        public CommonUploadComponents ObjectCreationData { get; set; }

        public string Path { get; set; }

        public FileShare SharingAccess { get; set; } = FileShare.Read;

        public bool Parallel { get; set; }

        public string UploadKey { get; set; }
    }
}
