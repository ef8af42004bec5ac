// Stand-in for the outside library Autodesk.Extensions: argument checks.
using System;

namespace Autodesk.Extensions
{
    public static class Check
    {
        public static void IsNotNull<T>(T value, string name)
        {
            if (value is null) throw new ArgumentNullException(name);
        }

        public static void IsNotNullOrWhitespace(string value, string name)
        {
            if (value is null) throw new ArgumentNullException(name);
            if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException("Value must not be empty or white space.", name);
        }

        public static void IsPositive(long value, string name)
        {
            if (value <= 0) throw new ArgumentOutOfRangeException(name, value, "Value must be positive.");
        }

        public static void IsPositiveOrZero(long value, string name)
        {
            if (value < 0) throw new ArgumentOutOfRangeException(name, value, "Value must not be negative.");
        }

        public static void IsLessThan(long value, long bound, string name)
        {
            if (value >= bound) throw new ArgumentOutOfRangeException(name, value, $"Value must be less than {bound}.");
        }

        public static void IsFalse(bool value, string name)
        {
            if (value) throw new ArgumentException("Condition must be false.", name);
        }
    }
}
