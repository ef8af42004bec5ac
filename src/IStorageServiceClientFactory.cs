/*
 * Builds a storage client from the given REST client options.
 */
using Autodesk.Http;

namespace Autodesk.Storage.Client
{
  public interface IStorageServiceClientFactory
  {
    IStorageServiceClient Create(RestClientOptions options);
  }
}
