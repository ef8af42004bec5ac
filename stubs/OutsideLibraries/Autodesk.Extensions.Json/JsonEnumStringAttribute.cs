// Stand-in for the outside library Autodesk.Extensions.Json: the string an enum member has in JSON.
using System;

namespace Autodesk.Extensions.Json
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class JsonEnumStringAttribute : EnumStringAttribute
    {
        public JsonEnumStringAttribute(string value) : base(value)
        {
        }
    }
}
