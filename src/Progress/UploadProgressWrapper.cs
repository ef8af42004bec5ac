/*
 * Adds upload progress reporting to a stream when a reporter is given. The stream is wrapped in a
 * ProgressReadingStream whose byte positions are tagged with an UploadProgressContext (stream
 * order, stream length, total length) and forwarded as UploadProgress values. With no reporter,
 * the input is returned unchanged.
 */
using System;
using System.IO;
using Autodesk.Extensions;

namespace Autodesk.Storage.Client.Progress
{
	public class UploadProgressWrapper : IUploadProgressWrapper
	{
		public Stream WrapStreamWithReporting(Stream input, IProgress<UploadProgress> reporter, int streamOrder, long? totalLength)
		{
			if (reporter != null)
			{
				var progressReporter = new ContextualProgress(reporter, streamOrder, input.Length, totalLength);
				// Reports the starting position before any read, so the receiver sees where this
				// stream begins.
				progressReporter.Report(input.Position);
				return new ProgressReadingStream(input, progressReporter, true);
			}
			else
			{
				return input;
			}
		}

		/// <summary>
		/// Reuses one context object for every report from this stream.
		/// </summary>
		private class ContextualProgress : IProgress<long>
		{
			private readonly IProgress<UploadProgress> _higherReporter;
			private readonly UploadProgressContext _streamContext;

			public ContextualProgress(IProgress<UploadProgress> higherReporter, int streamOrder, long streamLength, long? totalLength)
			{
				Check.IsNotNull(higherReporter, nameof(higherReporter));
				_higherReporter = higherReporter;
				_streamContext = new UploadProgressContext(streamOrder, streamLength, totalLength);
			}

			public void Report(long value)
			{
				_higherReporter.Report(new UploadProgress(value, _streamContext));
			}
		}
	}
}
