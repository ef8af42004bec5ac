using Autodesk.Http;
using Autodesk.Http.Pipeline;

namespace Autodesk.Storage.Client
{
    /// <summary>
    /// Bare Options for overriding some pipeline features after the fact.
    /// </summary>
    public class StorageBareOptions
    {
        /// <summary>
        /// Rest Client Options
        /// </summary>
        public RestClientOptions RestClientOptions { get; set; } = new RestClientOptions();
        
        /// <summary>
        /// Override the Builder for the HTTP Pipeline
        /// </summary>
        public IRestClientPipelineBuilder Builder { get; set; }
    }
}
