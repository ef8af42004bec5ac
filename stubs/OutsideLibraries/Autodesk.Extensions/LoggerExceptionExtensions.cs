// Stand-in for the outside library Autodesk.Extensions: logging an exception.
using System;
using Microsoft.Extensions.Logging;

namespace Autodesk.Extensions
{
    public static class LoggerExceptionExtensions
    {
        public static void LogException(this ILogger logger, string message, Exception ex)
        {
            logger.LogError(ex, message);
        }
    }
}
