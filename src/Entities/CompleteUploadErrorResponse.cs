/*
 * Describes a failed upload completion: reason, upload key, expected versus detected size, and
 * per-part details.
 */
using System.Collections.Generic;

namespace Autodesk.Storage.Client.Entities
{
    public class CompleteUploadErrorResponse
    {
        public string Reason { get; set; }

        public string UploadKey { get; set; }

        public UploadSize Size { get; set; }

        /// <summary>
        /// Parts starts as an empty array, not null.
        /// </summary>
        public IReadOnlyCollection<PartInfo> Parts { get; set; } = new PartInfo[0];
    }
}
