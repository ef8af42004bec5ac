/*
 * Creates a new NonSeekablePartsEnumerator for each input, all sharing the one progress wrapper
 * held since construction. Argument checks happen in the enumerator's constructor, and the
 * returned enumerator, which is IDisposable, disposes its parts when disposed.
 */
using System;
using Autodesk.Extensions;
using Autodesk.Storage.Client.Progress;
using System.IO;

namespace Autodesk.Storage.Client.Internals
{
    public class NonSeekablePartsEnumeratorFactory : INonSeekablePartsEnumeratorFactory
    {
        private readonly IUploadProgressWrapper _progressWrapper;

        public NonSeekablePartsEnumeratorFactory(IUploadProgressWrapper progressWrapper)
        {
            Check.IsNotNull(progressWrapper, nameof(progressWrapper));
            _progressWrapper = progressWrapper;
        }

        public IStorageAsyncEnumerator<Stream> Create(Stream input,
            IProgress<UploadProgress> progress,
            int partSize,
            long? totalSize)
        {
            return new NonSeekablePartsEnumerator(input, _progressWrapper, progress, partSize, totalSize);
        }
    }
}
