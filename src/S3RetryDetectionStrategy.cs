using System;
using System.Net;
using System.Threading;
using Autodesk.Http;
using Autodesk.Http.Retry;
using Autodesk.Storage.Client.Entities;

namespace Autodesk.Storage.Client
{
    /// <inheritdoc />
    public class S3RetryDetectionStrategy : HttpRetryDetectionStrategy
    {
        /// <inheritdoc />
        public S3RetryDetectionStrategy()
        {
            // Forbidden is retried because S3 can return it for transient problems such as a
            // checksum mismatch on the uploaded part.
            RetryOnCodes.Add(HttpStatusCode.Forbidden); //s3 tends to return forbidden when something bad happens, for example an md5 check that didn't match the uploaded data. Can be retried.
        }
        
        /// <inheritdoc />
        public override bool ShouldRetry(IRestClientContext context, Exception ex, CancellationToken cancellationToken)
        {
            //if the md5 of the uploaded stream does not match the e-tag header, we should retry.
            if (ex is MismatchedChecksumsException)
                return true;

            // Anything else falls back to the standard HTTP retry rules.
            return base.ShouldRetry(context, ex, cancellationToken);
        }
    }
}
