// Stand-in for the outside library Autodesk.Http: what the pipeline's handlers see of one request and its response.
using System.Net.Http;
using Autodesk.Http.Fluent;
using Autodesk.Http.Pipeline;

namespace Autodesk.Http
{
    public interface IRestClientContext
    {
        RequestContext RequestContext { get; }

        ResponseContext ResponseContext { get; }
    }

    public class RequestContext
    {
        public RestRequest Request { get; set; }

        public string RequestName { get; set; }

        public HttpRequestMessage HttpRequest { get; set; }
    }

    public class ResponseContext
    {
        public FluentResponse Response { get; set; }

        public HttpResponseMessage HttpResponse { get; set; }

        /// <summary>
        /// Whether the response came over HTTP; a handler may answer without sending.
        /// </summary>
        internal bool Sent { get; set; }
    }

    public class RestClientContext : IRestClientContext
    {
        public RestClientContext(RestRequest request)
        {
            RequestContext = new RequestContext { Request = request, RequestName = request?.Name };
        }

        public RequestContext RequestContext { get; }

        public ResponseContext ResponseContext { get; } = new ResponseContext();

        internal RestClientPipeline Pipeline { get; set; }
    }
}
