/*
 * Pairs an expected size with the size actually detected.
 */
namespace Autodesk.Storage.Client.Entities
{
    public class UploadSize
    {
        public long Expected { get; set; }

        public long Detected { get; set; }
    }
}
