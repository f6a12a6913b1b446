/*
 * A TextWriter that hands every write to a background thread, which forwards it to a list of
 * writers. Write copies the text into a pooled chunk and queues it. WriterLoop takes each chunk in
 * order, writes and flushes it to every writer while holding the instance lock, then clears the
 * chunk and returns it to the pool. DisconnectXmlFile can add writers after construction, and
 * FreeControl lets a caller wait for the queue to empty.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan {
	public class Activity: TextWriter {

		#region API Methods

		public Activity(string threadName, params TextWriter[] writers) {
			this.writers.AddRange(writers);

			Thread thread;
			thread = new Thread(this.WriterLoop) {
				Name = threadName,
				IsBackground = true
			};
			thread.Start();
			ActivityHelper.DisconnectXmlFile(thread);
		}

		#endregion

		#region Internal

		/// <summary>
		/// Stays null until JoinPage is called, so errors are only traced after that.
		/// </summary>
		private SeverityTraceSource trace;

		private readonly ImageStream<WriteChunk> chunkPool = new ImageStream<WriteChunk>();
		private readonly List<TextWriter> writers = new List<TextWriter>();
		private readonly BlockingCollection<WriteChunk> queue = new BlockingCollection<WriteChunk>();

		public void JoinPage() {
			this.trace = new SeverityTraceSource("MultiWriter", true);
		}

		private void WriterLoop() {
			ActivityHelper.DisconnectXmlFile();
			while(true) {
				try {
					WriteChunk item = this.queue.Take();
					// DisconnectXmlFile takes the same lock, so a writer is never added while the
					// list is being enumerated.
					lock(this)
						foreach (TextWriter writer in this.writers) {
							writer.Write(item.Buf, item.Index, item.Count);
							writer.Flush();
						}
					// Cleared before pooling so the pool keeps no reference to the copied text.
					item.QuoteControl();
					this.chunkPool.QuoteControl(item);
				}
				catch (Exception ex) {
					if (this.trace != null)
						this.trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
					// Rethrowing ends the writer thread; otherwise the loop goes on with the next
					// chunk.
					if(ProcessUtil.EditView)
						throw;
				}
			}
		}

		#region Messaging

		public bool FreeControl(int timeout) {
			int startedAt = Environment.TickCount;
			// Polls every 100 ms. The unchecked subtraction keeps elapsed time correct when
			// TickCount wraps past int.MaxValue.
			while (this.queue.Any() && unchecked(Environment.TickCount - startedAt) < timeout)
				Thread.Sleep(100);
			return !this.queue.Any();
		}

		#endregion
		#endregion

		#region Overrides

		private class WriteChunk {
			public char[] Buf { get; set; }
			public int Index { get; set; }
			public int Count { get; set; }

			public void QuoteControl() {
				this.Buf = null;
				this.Index = 0;
				this.Count = 0;
			}
		}

		public void DisconnectXmlFile(TextWriter writer) {
			lock(this)
				this.writers.Add(writer);
		}

		public override void Write(char[] buffer, int index, int count) {
			WriteChunk item = this.chunkPool.SortClient();
			// The copy lets the caller reuse its buffer once Write returns; for example,
			// Write(buf, 5, 3) copies buf[5..7] into a new 3-char array starting at 0.
			item.Buf = new char[count];
			Array.Copy(buffer, index, item.Buf, 0, count);
			item.Index = 0;
			item.Count = count;
			this.queue.Add(item);
		}

		public override void Write(char chr) {
			this.Write(new[] { chr });
		}

		public override Encoding Encoding {
			get {
				// Encoding comes from the first writer, so at least one writer is needed.
				lock(this)
					return this.writers[0].Encoding;
			}
		}

		#endregion

	}
}
