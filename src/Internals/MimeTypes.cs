using MimeMapping;

namespace Autodesk.Storage.Client.Internals
{
    /// <summary>
    /// Provides access to consistent mime type determination across the product
    /// </summary>
    /// <seealso cref="Autodesk.Storage.Client.Internals.IMimeTypes" />
    public class MimeTypes : IMimeTypes
    {
        /// <summary>
        /// Gets the mime type for the supplied filename.
        /// </summary>
        /// <param name="filename">Should contain a file extension or a path with a file extension.</param>
        /// <returns>
        /// A string which corresponds to the right mime type. If none is found, apllication/octet-stream is returned as default.
        /// </returns>
        public string GetMimeType(string filename)
        {
            // MimeMapping's shared table is used, so every caller in the product maps a given file
            // extension to the same type.
            return MimeUtility.GetMimeMapping(filename);
        }
    }
}
