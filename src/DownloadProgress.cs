using Autodesk.Extensions.Comparison;
using System;

namespace Autodesk.Storage.Client
{
	/// <summary>
	/// Report the Progress of a download operation
	/// </summary>
	public struct DownloadProgress : IEquatable<DownloadProgress>
	{
		/// <summary>
		/// Creates a new DownloadProgress object
		/// </summary>
		/// <param name="pos">The position of the beginning of the chunk</param>
		/// <param name="total">The total length of the download</param>
		public DownloadProgress(long pos, long total)
		{
			Position = pos;
			TotalLength = total;
		}
		/// <summary>
		/// The position of the beginning of the chunk
		/// </summary>
		public long Position { get; }
		/// <summary>
		/// The total length of the download
		/// </summary>
		public long TotalLength { get; }
		/// <inheritdoc />
		public bool Equals(DownloadProgress other)
		{
			return Position == other.Position
				&& TotalLength == other.TotalLength;
		}
		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			// A boxed value of another type, or null, is never equal.
			if (obj is null)
			{
				return false;
			}

			if (obj is DownloadProgress)
			{
				DownloadProgress other = (DownloadProgress)obj;
				return Equals(other);
			}

			return false;
		}
		/// <inheritdoc />
		public override int GetHashCode()
		{
			// The hash combines the same two fields used by Equals, keeping equal values hashing
			// alike.
			return HashCodeHelper.GetHashCode(Position, TotalLength);
		}
		/// <inheritdoc />
		public static bool operator ==(DownloadProgress lhs, DownloadProgress rhs)
			 => lhs.Equals(rhs);
		/// <inheritdoc />
		public static bool operator !=(DownloadProgress lhs, DownloadProgress rhs)
			 => !(lhs == rhs);
	}
}
