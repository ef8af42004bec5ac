// Stand-in for the outside library Autodesk.Extensions.OpenTracing: internal spans, handed on to System.Diagnostics.ActivitySource.
using System;
using System.Diagnostics;

namespace Autodesk.Extensions.OpenTracing
{
    public sealed class OpenStringTag
    {
        public OpenStringTag(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }

    public sealed class OpenDoubleTag
    {
        public OpenDoubleTag(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }

    public interface IOpenInternalTracer
    {
        IOpenTracingScope CreateActiveInternalSpan(string name);
    }

    public interface IOpenTracingScope : IDisposable
    {
        void TagWith(OpenStringTag tag, string value);

        void TagWith(OpenDoubleTag tag, double value);

        /// <summary>
        /// Marks the span as failed with <paramref name="ex"/>; always false, for use as an exception filter.
        /// </summary>
        bool IgnoreAndTag(Exception ex);
    }

    public sealed class OpenInternalTracer : IOpenInternalTracer
    {
        private static readonly ActivitySource Source = new ActivitySource("Autodesk.Storage.Client");

        public IOpenTracingScope CreateActiveInternalSpan(string name)
        {
            return new ActivityScope(Source.StartActivity(name, ActivityKind.Internal));
        }

        private sealed class ActivityScope : IOpenTracingScope
        {
            private readonly Activity _activity;

            public ActivityScope(Activity activity)
            {
                _activity = activity;
            }

            public void TagWith(OpenStringTag tag, string value) => _activity?.SetTag(tag.Key, value);

            public void TagWith(OpenDoubleTag tag, double value) => _activity?.SetTag(tag.Key, value);

            public bool IgnoreAndTag(Exception ex)
            {
                _activity?.SetStatus(ActivityStatusCode.Error, ex.Message);
                _activity?.AddException(ex);
                return false;
            }

            public void Dispose() => _activity?.Dispose();
        }
    }
}
