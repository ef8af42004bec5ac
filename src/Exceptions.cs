using System;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Autodesk.Storage.Client
{
	/// <summary>
	/// Exception raised when attempting to upload an object whose resumable-upload sessions should be gracefully cleaned-up.
	/// </summary>
	[Serializable]
	public class ResumableUploadException : Exception
	{
		/// <summary>
		/// The Key of the object which has stagnant resumable-upload sessions.
		/// </summary>
		public string UploadKey { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ResumableUploadException" /> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="uploadKey">The upload key.</param>
		/// <param name="innerException">The inner exception.</param>
		public ResumableUploadException(string message, string uploadKey, Exception innerException) : base(message, innerException)
		{
			// UploadKey is not written by GetObjectData and the serialization constructor does not
			// restore it, so after deserialization it is null.
			this.UploadKey = uploadKey;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ResumableUploadException"/> class.
		/// </summary>
		/// <param name="info">The data needed to serialize or deserialize an object.</param>
		/// <param name="context">Describes the source and destination of a serialized stream</param>
		/// <exception cref="ArgumentNullException"/>
		protected ResumableUploadException(
		   SerializationInfo info,
		   StreamingContext context) : base(info, context)
		{
		}
	}

	/// <summary>
	/// Exception raised when attempting to combine chunks of an un-merged object.
	/// </summary>
	[Serializable]
	public class UnmergedObjectException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UnmergedObjectException" /> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public UnmergedObjectException(string message) : base(message) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="UnmergedObjectException" /> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public UnmergedObjectException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UnmergedObjectException"/> class.
		/// </summary>
		/// <param name="info">The data needed to serialize or deserialize an object.</param>
		/// <param name="context">Describes the source and destination of a serialized stream</param>
		/// <exception cref="ArgumentNullException"/>
		protected UnmergedObjectException(
		   SerializationInfo info,
		   StreamingContext context) : base(info, context)
		{
		}
	}



}
