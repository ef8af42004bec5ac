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
      // Counts as done once the position is past the final byte.
      return stream.Position < stream.Length;
    }
  }
}
