/*
 * Logs at debug level with an EventId whose number and name come from the LogId value's attribute.
 */
using Autodesk.Extensions;
using Microsoft.Extensions.Logging;

namespace Autodesk.Storage.Client.Logging
{
	public static class LoggerExtensions
	{
		public static void LogDebug(this ILogger logger, LogId id, string message, params object[] args)
		{
			Check.IsNotNull(logger, nameof(logger));
			Microsoft.Extensions.Logging.LoggerExtensions.LogDebug(logger, new EventId(EventIdEnum<LogId>.GetId(id), EventIdEnum<LogId>.GetName(id)), message, args);
		}
	}
}
