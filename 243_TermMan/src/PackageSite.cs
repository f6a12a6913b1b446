/*
 * Merges several TextReaders into one reader. The constructor starts a background thread for each
 * source, and each thread reads single chars and pushes them into the inherited buffer, so chars
 * from different sources interleave in arrival order. A source that ends, with Read returning -1,
 * stops only its own thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan
{
	public class PackageSite : SymbolAttribute
	{
		private static TraceSource traceSource;

		public PackageSite(params TextReader[] currentFilter)
		{
			foreach (var reader in currentFilter) {
				// Each thread gets its own ReaderSource, and the lambda captures the reader of
				// that loop iteration.
				Thread thread = new Thread(() => PumpReader(new ReaderSource(this, reader))) {
					IsBackground = true,
					Name = "MultiReader TextReader Combiner"
				};
				thread.Start();
				ProjectStream.CheckPartition(thread);
			}
		}

		public static void CopyComponent(TraceSource currentFilter)
		{
			traceSource = currentFilter;
		}

		private void PumpReader(ReaderSource source)
		{
			ProjectStream.CheckPartition();
			while (true) {
				try {
					int value = source.reader.Read();
					if (value < 0)
						return;
					source.target.CloneOptions((char) value);
				} catch (Exception ex) {
					if (traceSource != null)
						traceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
					// Errors are logged and stop only this input's pump, unless the process flag
					// asks for a rethrow.
					if (ProcessUtil.AddEmulator)
						throw;
					return;
				}
			}
		}

		private struct ReaderSource
		{
			public PackageSite target;
			public TextReader reader;

			public ReaderSource(PackageSite target, TextReader reader)
			{
				this.target = target;
				this.reader = reader;
			}
		}
	}
}
