// Stand-in for the outside library Autodesk.Extensions: an optional value.
using System;

namespace Autodesk.Extensions
{
    public readonly struct Maybe<T>
    {
        private readonly T _value;

        private Maybe(T value)
        {
            _value = value;
            HasValue = value is not null;
        }

        public bool HasValue { get; }

        public bool HasNoValue => !HasValue;

        public T Value => HasValue ? _value : throw new InvalidOperationException("Maybe has no value.");

        public static implicit operator Maybe<T>(T value) => new Maybe<T>(value);
    }

    public static class Maybe
    {
        public static Maybe<T> Empty<T>() => default;
    }
}
