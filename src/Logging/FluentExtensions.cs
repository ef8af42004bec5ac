using Autodesk.Extensions;
using Autodesk.Extensions.Logging;
using Autodesk.Http.Fluent;
using Microsoft.Extensions.Logging;

namespace Autodesk.Storage.Client.Logging
{
	public static class FluentExtensions
	{
		/// <summary>
		/// Prepare a fluent-style rest command for sending
		/// </summary>
		/// <param name="client">a fluent-style client</param>
		/// <param name="logId">a logId that specifies the url from <see cref="LogId"/></param>
		/// <returns>A fluent command that must be completed</returns>
		public static ISelectMethod BuildRequest(this IExtendableFluentRestClient client, LogId logId)
		{
			Check.IsNotNull(client, nameof(client));
			// The name passed on comes from the LoggingIdAttribute lookup for the LogId, not from
			// the enum member name.
			return client.BuildRequest(Enum<LogId>.ToString<LoggingIdAttribute>(logId));
		}

		/// <summary>
		/// Prepare a fluent-style rest command for sending, with logging
		/// </summary>
		/// <param name="client">a fluent-style client</param>
		/// <param name="callerLocation">the source code location of the calling function</param>
		/// <param name="logger">the logger to use</param>
		/// <param name="logId">a logId. This must be one that specifies the url from <see cref="LogId"/></param>
		/// <param name="logMessageTemplate">the message template to write, uses placeholders from the logArgs</param>
		/// <param name="logArgs">the logging arguments. Should match the placeholders/fields in the message template.</param>
		/// <returns>A fluent command that must be completed</returns>
		public static ISelectMethod BuildRequest(this IExtendableFluentRestClient client, CallerLocation callerLocation, ILogger logger, LogId logId, string logMessageTemplate, params object[] logArgs)
		{
			Check.IsNotNull(client, nameof(client));
			Check.IsNotNull(callerLocation, nameof(callerLocation));
			// The debug entry is written under the caller's location scope before the request is
			// built, so it is logged even if sending fails later.
			logger.WithScope(callerLocation).LogDebug(logId, logMessageTemplate, logArgs);
			return client.BuildRequest(logId);
		}
	}
}
