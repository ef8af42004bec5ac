using System;
using System.IO;

namespace Autodesk.Storage.Client.Internals
{
    public interface INonSeekablePartsEnumeratorFactory
    {
        /// <summary>
        /// Parts of at most <paramref name="partSize"/> bytes read from <paramref name="input"/> in turn.
        /// </summary>
        IStorageAsyncEnumerator<Stream> Create(Stream input, IProgress<UploadProgress> progress, int partSize, long? totalSize);
    }
}
