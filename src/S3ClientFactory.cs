/*
 * Creates S3Client instances for its ClientFactoryBase. Each CreateBare call builds a new fluent
 * REST client from the given pipeline builder and options, and pairs it with a new logger and the
 * one shared part hasher.
 */
using System;
using Autodesk.Extensions;
using Autodesk.Http;
using Autodesk.Http.DevPortal;
using Autodesk.Http.Fluent;
using Autodesk.Http.Pipeline;
using Autodesk.Storage.Client.Internals;
using Microsoft.Extensions.Logging;

namespace Autodesk.Storage.Client
{
    public class S3ClientFactory : ClientFactoryBase<IS3Client>, IS3ClientFactory
    {
        private readonly IFluentRestClientFactory _fluentRestServiceClientFactory;

        private readonly ILoggerFactory _loggerFactory;

        private readonly IUploadPartHasher _partHasher;

        public S3ClientFactory(IServiceProvider serviceProvider,
            ILoggerFactory loggerFactory,
            IUploadPartHasher partHasher,
            IFluentRestClientFactory fluentRestServiceClientFactory) : base(serviceProvider, false)
        {
            Check.IsNotNull(loggerFactory, nameof(loggerFactory));
            Check.IsNotNull(fluentRestServiceClientFactory, nameof(fluentRestServiceClientFactory));
            Check.IsNotNull(partHasher, nameof(partHasher));

            _loggerFactory = loggerFactory;
            _fluentRestServiceClientFactory = fluentRestServiceClientFactory;
            _partHasher = partHasher;
        }

        public override IS3Client CreateBare(RestClientOptions options, IRestClientPipelineBuilder builder)
        {
            // Each returned S3Client owns the REST client made here and disposes it with itself,
            // while the part hasher is shared by every client this factory creates.
            return new S3Client(_loggerFactory.CreateLogger<S3Client>(), _fluentRestServiceClientFactory.Create(builder, options),
                _partHasher);
        }
    }
}
