// Stand-in for the outside library MimeMapping: handed on to the MimeTypesMap package.
using HeyRed.Mime;

namespace MimeMapping
{
    public static class MimeUtility
    {
        public static string GetMimeMapping(string fileName)
        {
            return MimeTypesMap.GetMimeType(fileName);
        }
    }
}
