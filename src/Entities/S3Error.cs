/*
 * Maps an XML Error root element to its Code, Message, Resource and RequestId children.
 */
using System.Xml.Serialization;

namespace Autodesk.Storage.Client.Entities
{
    [XmlRoot("Error")]
    public class S3Error
    {
        public string Code { get; set; }

        public string Message { get; set; }

        public string Resource { get; set; }

        public string RequestId { get; set; }
    }
}
