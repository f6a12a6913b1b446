/*
 * Merges several TextReaders into one reader. The constructor starts one background thread per
 * source. Each thread reads one character at a time and passes it to the base buffer through
 * FreeControl, which blocks while that buffer is full. Characters from different sources are
 * interleaved in the order they arrive.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan {
	public class BitmapSite: BuilderFactory {

		private struct ReaderPair {
			public BitmapSite target;
			public TextReader source;
			public ReaderPair(BitmapSite target, TextReader source) {
				this.target = target;
				this.source = source;
			}
		}
		private void ReadLoop(ReaderPair pair) {
			ActivityHelper.DisconnectXmlFile();
			while(true) {
				try {
					int read = pair.source.Read();
					// At end of stream this source's thread exits, and the other sources keep
					// running.
					if(read == -1)
						return;
					char ch = (char)read;
					pair.target.FreeControl(ch);
				} catch(Exception ex) {
					trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
					if(ProcessUtil.EditView)
						throw;
				}
			}
		}

		public BitmapSite(params TextReader[] readers) {
			foreach(TextReader textReader in readers) {
				// A new pair is declared on each pass, so each lambda captures its own reader.
				ReaderPair pair = new ReaderPair(this, textReader);
				Thread thread = new Thread(() => this.ReadLoop(pair)) {IsBackground = true,
					Name = "MultiReader TextReader Combiner"
				};
				thread.Start();
				ActivityHelper.DisconnectXmlFile(thread);
			}
		}

		#region Internal

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("MultiReader", true);

		#endregion

	}
}
