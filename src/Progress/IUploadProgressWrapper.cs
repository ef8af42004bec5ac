using System;
using System.IO;

namespace Autodesk.Storage.Client.Progress
{
    public interface IUploadProgressWrapper
    {
        /// <summary>
        /// A stream that reports to <paramref name="reporter"/> as it is read; the input itself when there is no reporter.
        /// </summary>
        Stream WrapStreamWithReporting(Stream input, IProgress<UploadProgress> reporter, int streamOrder, long? totalLength);
    }
}
