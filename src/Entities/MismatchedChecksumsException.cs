/*
 * A StorageException built from a message, reason and HTTP response; the protected constructor
 * restores it during deserialization, matching the Serializable attribute.
 */
using System;
using System.Net.Http;
using System.Runtime.Serialization;

namespace Autodesk.Storage.Client.Entities
{
    [Serializable]
    public class MismatchedChecksumsException : StorageException
    {
        public MismatchedChecksumsException(string message, string reason, HttpResponseMessage input)
            : base(input, message, reason)
        {
        }

        protected MismatchedChecksumsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
