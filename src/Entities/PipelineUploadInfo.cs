/*
 * Ties a part number and its MD5 hash to the provider that supplies part URLs.
 */
using Autodesk.Storage.Client.Internals;

namespace Autodesk.Storage.Client.Entities
{
    public class PipelineUploadInfo
    {
        public IUploadPartsUrlProvider PartsProvider { get; set; }
        public int PartNumber { get; set; }
        public string Md5Hash { get; set; }
    }
}
