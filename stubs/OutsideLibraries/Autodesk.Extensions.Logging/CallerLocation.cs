// Stand-in for the outside library Autodesk.Extensions.Logging: where a call came from, as a logging scope.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;

namespace Autodesk.Extensions.Logging
{
    public sealed class CallerLocation
    {
        public CallerLocation([CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        {
            Member = member;
            File = file;
            Line = line;
        }

        public string Member { get; }

        public string File { get; }

        public int Line { get; }
    }

    public static class CallerLocationLoggerExtensions
    {
        /// <summary>
        /// A logger whose entries carry the caller's member, file and line.
        /// </summary>
        public static ILogger WithScope(this ILogger logger, CallerLocation location)
        {
            Check.IsNotNull(logger, nameof(logger));
            Check.IsNotNull(location, nameof(location));
            return new ScopedLogger(logger, new Dictionary<string, object>
            {
                ["CallerMember"] = location.Member,
                ["CallerFile"] = location.File,
                ["CallerLine"] = location.Line
            });
        }

        private sealed class ScopedLogger : ILogger
        {
            private readonly ILogger _inner;
            private readonly IReadOnlyDictionary<string, object> _scope;

            public ScopedLogger(ILogger inner, IReadOnlyDictionary<string, object> scope)
            {
                _inner = inner;
                _scope = scope;
            }

            public IDisposable BeginScope<TState>(TState state) where TState : notnull => _inner.BeginScope(state);

            public bool IsEnabled(LogLevel logLevel) => _inner.IsEnabled(logLevel);

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                using (_inner.BeginScope(_scope))
                {
                    _inner.Log(logLevel, eventId, state, exception, formatter);
                }
            }
        }
    }
}
