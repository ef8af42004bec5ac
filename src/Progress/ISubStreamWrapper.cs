using System.IO;

namespace Autodesk.Storage.Client.Progress
{
    public interface ISubStreamWrapper
    {
        /// <summary>
        /// A read-only window of <paramref name="length"/> bytes from <paramref name="offset"/> in <paramref name="stream"/>.
        /// </summary>
        Stream WrapToSubset(Stream stream, long offset, long length, bool disposeOriginal);
    }
}
