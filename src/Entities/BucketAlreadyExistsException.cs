/*
 * Exception that adds a bucket name to the base storage exception's data and keeps that name
 * through runtime serialization by writing and reading it under one key.
 */
using System.Net.Http;
using System.Runtime.Serialization;
using Autodesk.Extensions;

namespace Autodesk.Storage.Client.Entities
{
    [System.Serializable]
    public class BucketAlreadyExistsException : StorageException
    {
        public BucketAlreadyExistsException(
            string bucketName,
            string reason,
            HttpResponseMessage input,
            string message) : base(input, message, reason)
        {
            BucketName = bucketName;
        }

        public string BucketName { get; }

        /// <exclude />
        protected BucketAlreadyExistsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Check.IsNotNull(info, nameof(info));

            // Reads the same key that GetObjectData writes; renaming it on one side only loses the
            // name on deserialization.
            BucketName = info.GetString("BucketName");
        }
        
        /// <exclude />
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            Check.IsNotNull(info, nameof(info));
            
            // The bucket name is added first, then the base class adds its own fields to the same
            // info.
            info.AddValue("BucketName", BucketName);
            base.GetObjectData(info, context);
        }
    }
}
