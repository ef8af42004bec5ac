/*
 * Identifies a session by bucket key, object key and session id.
 */
namespace Autodesk.Storage.Client.Entities
{
    public class GetSessionStatusRequest
    {
        public string BucketKey { get; set; }

        public string ObjectKey { get; set; }

        public string SessionId { get; set; }

    }
}
