/*
 * A StorageException built from a message, reason and HTTP response; the protected constructor
 * restores it during deserialization, as the Serializable attribute requires.
 */
using System;
using System.Net.Http;
using System.Runtime.Serialization;

namespace Autodesk.Storage.Client.Entities
{
    [Serializable]
    public class OverlappingRangesException : StorageException
    {
        public OverlappingRangesException(string message, string reason, HttpResponseMessage input)
            : base(input, message, reason)
        {
        }

        protected OverlappingRangesException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
