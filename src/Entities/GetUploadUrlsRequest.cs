/*
 * Asks for upload URLs for an object; part count, first part and upload key may be left unset, and
 * acceleration defaults on.
 */
namespace Autodesk.Storage.Client.Entities
{
    public class GetUploadUrlsRequest
    {
        public string BucketKey { get; set; }
        
        public string ObjectKey { get; set; }
        
        public int? Parts { get; set; }

        public int? FirstPart { get; set; }

        public string UploadKey { get; set; }

        public bool UseAcceleration { get; set; } = true;
    }
}
