// Stand-in for the outside library Autodesk.Extensions.Comparison: hash codes of several values.
using System;

namespace Autodesk.Extensions.Comparison
{
    public static class HashCodeHelper
    {
        public static int GetHashCode(params object[] values)
        {
            var hash = new HashCode();
            foreach (var value in values)
            {
                hash.Add(value);
            }

            return hash.ToHashCode();
        }
    }
}
