using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Autodesk.Http;

namespace Autodesk.Storage.Client
{
  public static class StreamExtensions
  {
    public static bool HasMoreParts(this Stream stream)
    {
      // Counts as done once the position reaches the final byte, not only after it.
      return stream.Position < (stream.Length - 1);
    }
  }
}
