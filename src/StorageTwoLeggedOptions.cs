/*
 * Two-legged options; they pass their OAuth2 pipeline options to the shared defaults.
 */
using Autodesk.Http;
using Autodesk.Http.DevPortal;

namespace Autodesk.Storage.Client
{
	public class StorageTwoLeggedOptions : StorageSharedOptions
	{
		public ClientDefaultsOptions GetDefaultOptions()
		{
			return GetDefaultOptions(OAuth2Options);
		}

		public PipelineOptions OAuth2Options { get; set; } = new PipelineOptions();
	}
}
