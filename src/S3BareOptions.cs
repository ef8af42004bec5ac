using Autodesk.Http;
using Autodesk.Http.Pipeline;

namespace Autodesk.Storage.Client
{
	/// <summary>
	/// Options class for configuring RestClientOptions, Builder(s) and (Optional) HTTP client.
	/// </summary>
	public class S3BareOptions
	{
		/// <summary>
		/// Gets or sets the Rest client options.
		/// </summary>
		/// <value>
		/// The Rest client options.
		/// </value>
		public RestClientOptions RestClientOptions { get; set; } = new RestClientOptions();
		/// <summary>
		/// Gets or sets the default rest client pipeline builder (required). Build configuration can still be changed on a per-built-client level.
		/// </summary>
		/// <value>
		/// Gets or sets the builder.
		/// </value>
		public IRestClientPipelineBuilder Builder { get; set; }
	}
}
