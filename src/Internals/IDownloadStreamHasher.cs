using System;
using System.IO;

namespace Autodesk.Storage.Client.Internals
{
    public interface IDownloadStreamHasher : IDisposable
    {
        /// <summary>
        /// Bytes written here are hashed on their way to the wrapped destination.
        /// </summary>
        Stream Destination { get; }

        /// <summary>
        /// The hex SHA-1 of all bytes written; throws when it differs from <paramref name="expectedHash"/>.
        /// </summary>
        string ValidateHash(string expectedHash);
    }
}
