/*
 * Options for desktop (three-legged) authentication, where requests are signed with tokens from
 * caller-supplied delegates.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions;
using Autodesk.Http.DevPortal;
using Autodesk.Http.OAuth.Implementation;

namespace Autodesk.Storage.Client
{
	public class StorageThreeLeggedOptions : StorageSharedOptions
	{
		public Func<CancellationToken, Task<string>> DesktopTokenProvider { get; set; }

		public Action DesktopTokenInvalidate { get; set; }

		public ClientDefaultsOptions GetDefaultOptions()
		{
			Check.IsNotNull(RestClientOptions, nameof(RestClientOptions));
			Check.IsNotNull(RestClientOptions.Authorization, nameof(RestClientOptions.Authorization));

			// Each call installs a new signer on the shared Authorization object. No OAuth2
			// pipeline options are passed.
			RestClientOptions.Authorization.CustomSigner = new DesktopRequestSigner(DesktopTokenProvider, DesktopTokenInvalidate);

			return GetDefaultOptions(null);
		}
	}
}
