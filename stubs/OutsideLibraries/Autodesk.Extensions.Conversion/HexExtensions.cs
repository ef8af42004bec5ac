// Stand-in for the outside library Autodesk.Extensions.Conversion: bytes as hex.
using System;

namespace Autodesk.Extensions.Conversion
{
    public static class HexExtensions
    {
        public static string ToHexString(this byte[] bytes)
        {
            return Convert.ToHexStringLower(bytes);
        }
    }
}
