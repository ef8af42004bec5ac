/*
 * State of one upload part: its number, size, ETag and PartStatus.
 */
namespace Autodesk.Storage.Client.Entities
{
    public class PartInfo
    {
        public int Part { get; set; }

        public long Size { get; set; }

        public string ETag { get; set; }

        public PartStatus Status { get; set; }
    }
}
