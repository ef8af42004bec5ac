// Stand-in for the outside library Autodesk.Http.Fluent.Implementation: a failed REST reply as an exception.
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;

namespace Autodesk.Http.Fluent.Implementation
{
    [Serializable]
    public class FluentRestException : Exception
    {
        public FluentRestException(HttpResponseMessage input, string message) : base(message)
        {
            StatusCode = input?.StatusCode;
        }

        public FluentRestException(HttpResponseMessage input, string message, string errorSummary) : this(input, message)
        {
            ErrorSummary = errorSummary;
        }

        public FluentRestException(HttpResponseMessage input, string message, Exception innerException) : base(message, innerException)
        {
            StatusCode = input?.StatusCode;
        }

        protected FluentRestException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            ErrorSummary = info.GetString(nameof(ErrorSummary));
            StatusCode = (HttpStatusCode?)(int?)info.GetValue(nameof(StatusCode), typeof(int?));
        }

        public HttpStatusCode? StatusCode { get; }

        public string ErrorSummary { get; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(ErrorSummary), ErrorSummary);
            info.AddValue(nameof(StatusCode), (int?)StatusCode, typeof(int?));
        }
    }
}
