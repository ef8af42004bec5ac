/*
 * Exception type for storage REST failures. Each constructor passes its arguments to
 * FluentRestException, and the protected constructor supports serialization of this [Serializable]
 * type.
 */
using System;
using System.Net.Http;
using System.Runtime.Serialization;
using Autodesk.Http.Fluent.Implementation;

namespace Autodesk.Storage.Client
{
	[Serializable]
	public class StorageException : FluentRestException
	{
		public StorageException(HttpResponseMessage input, string message) : base(input, message) { }

		public StorageException(HttpResponseMessage input, string message, string errorSummary) : base(input, message, errorSummary) { }

		public StorageException(HttpResponseMessage input, string message, System.Exception innerException) : base(input, message, innerException) { }

		protected StorageException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
