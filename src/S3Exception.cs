using System;
using System.Net.Http;
using System.Runtime.Serialization;
using Autodesk.Http.Fluent.Implementation;
using Autodesk.Storage.Client.Entities;

namespace Autodesk.Storage.Client
{
    /// <summary>
    /// S3 Exception
    /// </summary>
    [Serializable]
    public class S3Exception : FluentRestException
    {
        /// <summary>
        /// Public S3 Related Data
        /// </summary>
        public S3Error S3Error { get; set; }

        /// <inheritdoc />
        public S3Exception(HttpResponseMessage input, string message) : base(input, message)
        {
        }
        
        /// <inheritdoc />
        public S3Exception(HttpResponseMessage input, string message, string errorSummary) : 
            base(input, message, errorSummary)
        {
        }
        
        /// <inheritdoc />
        public S3Exception(HttpResponseMessage input, string message, Exception innerException) : 
            base(input, message, innerException)
        {
        }
        
        /// <inheritdoc />
        protected S3Exception(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
