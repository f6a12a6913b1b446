/*
 * Fans text written to this writer out to a list of TextWriters on a background thread, so callers
 * never wait on slow outputs. Each Write copies the chars into a pooled WriteItem and adds it to a
 * blocking queue. The single worker thread started by the constructor takes items in order, writes
 * and flushes each one to every writer, then clears the item and returns it to the pool. Writers
 * can be added or swapped while this runs, because one lock guards the list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan
{
	public class MenuSettings : TextWriter
	{
		private static TraceSource traceSource;
		private readonly ViewCollection<WriteItem> itemPool = new ViewCollection<WriteItem>();
		private readonly List<TextWriter> writers = new List<TextWriter>();
		/// <summary>
		/// The queue is unbounded, so Add never blocks a producer, while Take blocks the worker
		/// whenever the queue is empty.
		/// </summary>
		private readonly BlockingCollection<WriteItem> queue = new BlockingCollection<WriteItem>();

		public MenuSettings(string currentFilter, params TextWriter[] wrapperList)
		{
			writers.AddRange(wrapperList);
			Thread thread = new Thread(ProcessQueue) {
				Name = currentFilter,
				IsBackground = true
			};
			thread.Start();
			ProjectStream.CheckPartition(thread);
		}

		public static void DeployAddin(TraceSource currentFilter)
		{
			traceSource = currentFilter;
		}

		/// <summary>
		/// Wait for all outstanding items to be processed.
		/// </summary>
		public bool CloneOptions(int currentFilter)
		{
			int tickCount = Environment.TickCount;
			// Polls every 100 ms; the elapsed time is taken as a difference, so it stays correct
			// when TickCount wraps after about 24.9 days.
			while (queue.Any() && unchecked(Environment.TickCount - tickCount) < currentFilter) {
				Thread.Sleep(100);
			}
			// Returns false if items were still queued when the timeout ran out; an item the
			// worker has already taken no longer counts as queued.
			return !queue.Any();
		}

		private void ProcessQueue()
		{
			ProjectStream.CheckPartition();
			while (true) {
				try {
					WriteItem item = queue.Take();
					// Holding the lock through the writes stops ToggleImage and SelectDomain from
					// changing the list mid-loop, which would make the foreach throw.
					lock (writers) {
						foreach (TextWriter textWriter in writers) {
							textWriter.Write(item.Buf, item.Index, item.Count);
							textWriter.Flush();
						}
					}
					item.Reset();
					itemPool.CheckPartition(item);
				} catch (Exception ex) {
					if (traceSource != null)
						traceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
					// Otherwise the error is dropped and the loop goes on with the next item, and
					// the failed item is not returned to the pool.
					if (ProcessUtil.AddEmulator)
						throw;
				}
			}
		}

		public void ToggleImage(TextWriter currentFilter)
		{
			lock (writers) {
				writers.Add(currentFilter);
			}
		}

		public void SelectDomain(TextWriter currentFilter, TextWriter wrapperList)
		{
			lock (writers) {
				int index = writers.IndexOf(currentFilter);
				// A writer not in the list is ignored, and only its first match is replaced.
				if (index >= 0)
					writers[index] = wrapperList;
			}
		}

		public override void Write(char[] buffer, int index, int count)
		{
			WriteItem item = itemPool.SelectPartition();
			// The caller's chars are copied, so the caller may reuse its array at once.
			item.Buf = new char[count];
			Array.Copy(buffer, index, item.Buf, 0, count);
			item.Index = 0;
			item.Count = count;
			queue.Add(item);
		}

		public override void Write(char chr)
		{
			Write(new[] {chr});
		}

		public override Encoding Encoding {
			get {
				lock (writers) {
					return writers[0].Encoding;
				}
			}
		}

		private class WriteItem
		{
			private char[] buf;
			private int index;
			private int count;

			public WriteItem()
			{
			}

			public char[] Buf {
				get { return buf; }
				set { buf = value; }
			}

			public int Index {
				get { return index; }
				set { index = value; }
			}

			public int Count {
				get { return count; }
				set { count = value; }
			}

			public void Reset()
			{
				Buf = null;
				Index = 0;
				Count = 0;
			}
		}
	}
}
