/*
 * Maps a file name to its MIME type string.
 */
namespace Autodesk.Storage.Client.Internals
{
    public interface IMimeTypes
    {
        string GetMimeType(string filename);
    }
}
