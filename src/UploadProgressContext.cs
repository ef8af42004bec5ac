/*
 * Progress values for uploads. UploadProgress pairs a byte position with an UploadProgressContext
 * that describes the stream: its order, its length and the total length. Both types have value
 * equality, and their hash codes are built from the same fields used by Equals. A default
 * UploadProgress has a null context; the constructor rejects null.
 */
using System;
using Autodesk.Extensions;
using Autodesk.Extensions.Comparison;

namespace Autodesk.Storage.Client
{
    public struct UploadProgress : IEquatable<UploadProgress>
    {
        public UploadProgress(long pos, UploadProgressContext context)
        {
            Check.IsNotNull(context, nameof(context));
            Position = pos;
            Context = context;
        }

        public long Position { get; }

        public UploadProgressContext Context { get; }

        /// <summary>
        /// The contexts are compared with the context's == operator, which compares values, so
        /// separate but equal contexts match.
        /// </summary>
        public bool Equals(UploadProgress other) => Position == other.Position && Context == other.Context;

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (obj is UploadProgress x)
            {
                return Equals(x);
            }

            return false;
        }

        public override int GetHashCode() => HashCodeHelper.GetHashCode(Position, Context);
        
        public static bool operator==(UploadProgress lhs, UploadProgress rhs) => lhs.Equals(rhs);

        public static bool operator !=(UploadProgress lhs, UploadProgress rhs) => !(lhs == rhs);
    }
    
    public sealed class UploadProgressContext : IEquatable<UploadProgressContext>
    {
        public UploadProgressContext(int streamOrder, long streamLength, long? totalLength)
        {
            StreamOrder = streamOrder;
            StreamLength = streamLength;
            TotalLength = totalLength;
        }
        public int StreamOrder { get; }
        public long StreamLength { get; }
        public long? TotalLength { get; }

        public bool Equals(UploadProgressContext other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // A null TotalLength equals only another null, so (1, 100, null) and (1, 100, 300)
            // differ.
            return this.StreamOrder == other.StreamOrder && this.StreamLength == other.StreamLength && this.TotalLength == other.TotalLength;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The class is sealed, so the type test accepts only UploadProgressContext instances.
            return obj.GetType() == GetType() && Equals((UploadProgressContext)obj);
        }

        public override int GetHashCode() => HashCodeHelper.GetHashCode(StreamOrder, StreamLength, TotalLength); 

        /// <summary>
        /// With a null left side, the result is true only when the right side is also null.
        /// </summary>
        public static bool operator==(UploadProgressContext lhs, UploadProgressContext rhs) => lhs?.Equals(rhs) ?? rhs is null;

        public static bool operator !=(UploadProgressContext lhs, UploadProgressContext rhs) => !(lhs == rhs);
    }
}
