/*
 * Signals a corrupt download and carries only a message string.
 */
using System;

namespace Autodesk.Storage.Client.Entities
{
    public class CorruptDownloadException : Exception
    {
        public CorruptDownloadException(string message) : base(message)
        { }
    }
}
