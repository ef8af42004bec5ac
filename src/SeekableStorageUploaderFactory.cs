/*
 * Builds a SeekableStorageUploader for a given storage client and S3 client pair. The
 * collaborators injected once into the factory are shared by every uploader it creates. Each
 * Create call makes a new StorageUploader and two new loggers. The URL-provider factory, part
 * hasher and session checker go only to that StorageUploader, and the part sizes come from
 * constants. So every uploader from this factory uses the recommended part size and resumable
 * minimum.
 */
using Autodesk.Extensions;
using Autodesk.Extensions.OpenTracing;
using Autodesk.Storage.Client.Internals;
using Autodesk.Storage.Client.Progress;
using Microsoft.Extensions.Logging;

namespace Autodesk.Storage.Client
{
    /// <inheritdoc />
    public class SeekableStorageUploaderFactory : ISeekableStorageUploaderFactory
    {
        /// <summary>
        /// Standard C'tor for creating a factory
        /// </summary>
        /// <param name="loggerFactory"></param>
        /// <param name="progressFactory"></param>
        /// <param name="subStreamWrapper"></param>
        /// <param name="contentDispositionCreator"></param>
        /// <param name="file"></param>
        /// <param name="mimeTypes"></param>
        /// <param name="urlProvider"></param>
        /// <param name="partHasher"></param>
        /// <param name="sessionChecker"></param>
        /// <param name="tracer"></param>
        public SeekableStorageUploaderFactory(ILoggerFactory loggerFactory,
            IUploadProgressWrapper progressFactory,
            ISubStreamWrapper subStreamWrapper,
            IFileContentDispositionCreator contentDispositionCreator,
            IFile file,
            IMimeTypes mimeTypes,
            IUploadPartsUrlProviderFactory urlProvider,
            IUploadPartHasher partHasher,
            IUploadSessionChecker sessionChecker,
            IOpenInternalTracer tracer)
        {
            Check.IsNotNull(loggerFactory, nameof(loggerFactory));
            Check.IsNotNull(progressFactory, nameof(progressFactory));
            Check.IsNotNull(subStreamWrapper, nameof(subStreamWrapper));
            Check.IsNotNull(contentDispositionCreator, nameof(contentDispositionCreator));
            Check.IsNotNull(file, nameof(file));
            Check.IsNotNull(mimeTypes, nameof(mimeTypes));
            Check.IsNotNull(tracer, nameof(tracer));
            Check.IsNotNull(urlProvider, nameof(urlProvider));
            Check.IsNotNull(partHasher, nameof(partHasher));
            Check.IsNotNull(sessionChecker, nameof(sessionChecker));

            _loggerFactory = loggerFactory;
            _progressFactory = progressFactory;
            _subStreamWrapper = subStreamWrapper;
            _contentDispositionCreator = contentDispositionCreator;
            _file = file;
            _mimeTypes = mimeTypes;
            _tracer = tracer;
            _urlProvider = urlProvider;
            _partHasher = partHasher;
            _sessionChecker = sessionChecker;
        }

        /// <summary>
        /// Used only to create one logger for each uploader type on every Create call.
        /// </summary>
        private readonly ILoggerFactory _loggerFactory;

        private readonly IUploadProgressWrapper _progressFactory;

        private readonly ISubStreamWrapper _subStreamWrapper;

        private readonly IFileContentDispositionCreator _contentDispositionCreator;

        /// <summary>
        /// A factory rather than a provider; it is handed unchanged to each new StorageUploader.
        /// </summary>
        private readonly IUploadPartsUrlProviderFactory _urlProvider;

        private readonly IUploadPartHasher _partHasher;

        private readonly IUploadSessionChecker _sessionChecker;

        private readonly IFile _file;

        private readonly IMimeTypes _mimeTypes;

        private readonly IOpenInternalTracer _tracer;

        /// <inheritdoc />
        public ISeekableStorageUploader Create(IStorageClient client, IS3Client s3Client)
        {
            // client and s3Client are not checked here and go straight into the new
            // StorageUploader. The two constants are matched by position to partSize and
            // minimumSingleSize. Swapping them would still pass the constructor's positivity
            // checks, so their order must be kept by hand.
            return new SeekableStorageUploader(_loggerFactory.CreateLogger<SeekableStorageUploader>(),
                new StorageUploader(_loggerFactory.CreateLogger<StorageUploader>(), client, s3Client, _urlProvider, _partHasher, _sessionChecker),
                _file,
                _mimeTypes,
                _progressFactory,
                _subStreamWrapper,
                _contentDispositionCreator,
                _tracer,
                Constants.RecommendedPartSize,
                Constants.RecommendedResumableMinimumPartSize);
        }
    }
}
