using System;
using System.IO;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan
{
	/// <summary>
	/// Combines the output of N input TextReader instances, reading each
	/// one on its own background thread.
	/// </summary>
	public class MultiReader : CharBufferReader
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("MultiReader", true);

		public MultiReader(params TextReader[] readers)
		{
			foreach (TextReader reader in readers)
			{
				ReaderSource source = new ReaderSource(this, reader);

				// The lambda captures the per-iteration local, so each thread gets its own reader.
				Thread thread = new Thread(() => ReadLoop(source));
				// Background threads do not keep the process alive when a reader blocks forever.
				thread.IsBackground = true;
				thread.Name = "MultiReader TextReader Combiner";
				thread.Start();
				Thread deadlockWorkaround = thread;
				Utils.ControlProviderPaneSite.DisconnectServer(deadlockWorkaround);
			}
		}

		private void ReadLoop(ReaderSource source)
		{
			Utils.ControlProviderPaneSite.DisconnectServer();
			while (true)
			{
				try
				{
					// A reader at end of stream returns -1, which ends the loop for that reader.
					int c = source.Reader.Read();
					if (c == -1)
					{
						return;
					}
					source.Owner.Append((char)c);
				}
				catch (Exception ex)
				{
					trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
					// When exceptions do not terminate the process, the loop keeps reading from
					// the same reader after logging.
					if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					{
						throw;
					}
				}
			}
		}

		private struct ReaderSource
		{
			public MultiReader Owner;
			public TextReader Reader;

			public ReaderSource(MultiReader owner, TextReader reader)
			{
				this.Owner = owner;
				this.Reader = reader;
			}
		}
	}
}
