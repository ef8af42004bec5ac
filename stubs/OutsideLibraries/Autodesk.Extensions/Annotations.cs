// Stand-in for the outside library Autodesk.Extensions: nullness annotations, for readers and analysers only.
using System;

namespace Autodesk.Extensions
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class CanBeNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ItemNotNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ItemCanBeNullAttribute : Attribute { }
}
