/*
 * Disposes the given objects, skipping nulls, and returns false so an exception filter does not
 * catch.
 */
using System;

namespace Autodesk.Storage.Client.Internals
{
	public static class IgnoreCatch
	{
		public static bool AndDispose(params IDisposable[] args)
		{
			foreach (var a in args)
			{
				a?.Dispose();
			}

			return false;
		}
	}
}
