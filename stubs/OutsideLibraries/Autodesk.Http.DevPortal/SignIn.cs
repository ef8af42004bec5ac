// Stand-in for the outside library Autodesk.Http.DevPortal: the sign-in and access-control parts, which are not rebuilt.
// Two-legged sign-in and ACM sessions belong to services that can't be had here: requests go out without them.
using Autodesk.Http.Fluent;

namespace Autodesk.Http.DevPortal
{
    /// <summary>
    /// The two-legged sign-in's settings: a plain stand-in with none.
    /// </summary>
    public class PipelineOptions
    {
    }

    /// <summary>
    /// A user's access-control session: a plain stand-in with no contents.
    /// </summary>
    public class AcmSession
    {
    }

    public static class AcmSessionExtensions
    {
        /// <summary>
        /// Carries <paramref name="session"/> with the request; left out when null.
        /// </summary>
        public static IInvoke WithAcmSession(this IInvoke builder, AcmSession session)
        {
            return session == null ? builder : builder.WithProperties(new System.Collections.Generic.Dictionary<string, object> { [nameof(AcmSession)] = session });
        }
    }
}
