/*
 * Registers as singletons the factories and helpers used by the storage client's upload, download
 * and hashing code, plus the REST client factory, tracer and stream copier from outside libraries.
 * AddStorageService is private, so only members of this partial class can call it. Because every
 * registration uses TryAdd, a caller's registration made before this call wins. One made after
 * this call is added as a second registration, and single resolution then returns that later one.
 */
using Autodesk.Extensions;
using Autodesk.Extensions.OpenTracing;
using Autodesk.Http;
using Autodesk.Http.Fluent;
using Autodesk.Http.Fluent.Implementation;
using Autodesk.Storage.Client;
using Autodesk.Storage.Client.Internals;
using Autodesk.Storage.Client.Progress;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Microsoft.Extensions.DependencyInjection
{
	public static partial class ServiceCollectionExtensions
	{
		/// <summary>
		/// Registers the services that the factories and the clients' constructors ask for. Each is
		/// added only when none is registered yet, so a caller's own registration stays.
		/// </summary>
		private static IServiceCollection AddStorageService(this IServiceCollection services)
		{
			Check.IsNotNull(services, nameof(services));

			// A singleton is one instance per provider, shared by every client built from it, so
			// any of these may serve several transfers at once.
			services.TryAddSingleton<IStorageClientFactory, StorageClientFactory>();
			services.TryAddSingleton<ISeekableStorageUploaderFactory, SeekableStorageUploaderFactory>();
			services.TryAddSingleton<INonSeekableStorageUploaderFactory, NonSeekableStorageUploaderFactory>();
			services.TryAddSingleton<IStorageDownloaderFactory, StorageDownloaderFactory>();
			services.TryAddSingleton<IUploadPartHasher, UploadPartHasher>();
			services.TryAddSingleton<IUploadSessionChecker, UploadSessionChecker>();
			services.TryAddSingleton<IUploadProgressWrapper, UploadProgressWrapper>();
			services.TryAddSingleton<ISubStreamWrapper, SubStreamWrapper>();
			services.TryAddSingleton<IFileContentDispositionCreator, FileContentDispositionCreator>();
			// File must resolve to an IFile implementation from the imported namespaces; System.IO
			// is not imported here, so System.IO.File is not meant.
			services.TryAddSingleton<IFile, File>();
			services.TryAddSingleton<IMimeTypes, MimeTypes>();
			services.TryAddSingleton<INonSeekablePartsEnumeratorFactory, NonSeekablePartsEnumeratorFactory>();
			services.TryAddSingleton<IDownloadStreamHasherFactory, DownloadStreamHasherFactory>();

			// TryAdd keeps any of these that a host has already registered, for example its own
			// IOpenInternalTracer.
			services.TryAddSingleton<IFluentRestClientFactory, FluentRestClientFactory>();
			services.TryAddSingleton<IOpenInternalTracer, OpenInternalTracer>();
			services.TryAddSingleton<IResumableStreamCopier, ResumableStreamCopier>();

			return services;
		}
	}
}
