/*
 * A StorageException built from message, reason and HTTP response, with a parsed completion error
 * attachable through ErrorResponse; the protected constructor supports deserialization.
 */
using System;
using System.Net.Http;
using System.Runtime.Serialization;

namespace Autodesk.Storage.Client.Entities
{
    [Serializable]
    public class MissingOrInvalidPartsException : StorageException
    {
        public MissingOrInvalidPartsException(string message, string reason, HttpResponseMessage input)
            : base(input, message, reason)
        {
        }

        protected MissingOrInvalidPartsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public CompleteUploadErrorResponse ErrorResponse { get; set; }
    }
}
