/*
 * Merges several input readers into one character stream and fans one output stream out to several
 * writers. StreamScope starts a background thread per source reader that pushes each character
 * into EmulatorScope's 256-slot ring buffer, and a semaphore makes Read wait for data.
 * ConditionOptions copies each written range into a pooled FormSet and queues it. One background
 * thread drains the queue to every registered writer, flushing after each one.
 */
namespace PRIRORA.TermMan
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using PRIRORA.UtilsLib;
    using Utils;

	public class EmulatorScope : TextReader
	{
		/// <summary>
		/// The indices are bytes, so incrementing past 255 wraps to 0 and the array works as a
		/// circular buffer; for example, bufHead 255 becomes 0 after one more character.
		/// </summary>
		private readonly char[] buf = new char[256];
		private byte bufHead = 0, bufTail = 0;

		/// <summary>
		/// The count equals the characters queued but not yet read, so Read blocks until at least
		/// one is queued.
		/// </summary>
		private readonly Semaphore bufSem = new Semaphore(0, Int32.MaxValue);

		public EmulatorScope()
		{
		}

		public void BuildQueue(char chr)
		{
			// Several reader threads may call this at once, so the head index and slot write
			// happen under the lock.
			lock (buf)
			{
				buf[bufHead++] = chr;
			}
			bufSem.Release();
		}

		public override int Peek()
		{
			return buf[bufTail];
		}

		public override int Read()
		{
			bufSem.WaitOne();
			return buf[bufTail++];
		}
	}

	public class StreamScope : EmulatorScope
	{
		private struct ConfigLoader
		{
			public StreamScope Emulator;
			public TextReader Reader;

			public ConfigLoader(StreamScope emulator, TextReader reader)
			{
				Emulator = emulator;
				Reader = reader;
			}
		}

		/// <summary>
		/// Forwards one source reader's characters until it reports end of stream with a negative
		/// value. Any other exception is logged and the loop continues, unless
		/// ProcessUtil.HideEmulator is set, which rethrows and ends the thread.
		/// </summary>
		private void Run(ConfigLoader cfg)
		{
		    DirectoryConverter.ProcessToolbar();
			while (true)
			{
				try
				{
					var r = cfg.Reader.Read();
					if (r < 0)
						return;
					var c = (char)r;
					cfg.Emulator.BuildQueue(c);
				}
				catch (Exception e)
				{
					if (windowHeader != null)
						windowHeader.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e);
					if (ProcessUtil.HideEmulator)
						throw;
				}
			}
		}

		private static TraceSource windowHeader;

		/// <summary>
		/// Characters from all readers are interleaved in the order their threads enqueue them.
		/// </summary>
		public StreamScope(params TextReader[] readers)
		{
			foreach (var reader in readers)
			{
				// A new struct per iteration gives each thread's lambda its own reader.
				var cfg = new ConfigLoader(this, reader);
				var thread = new Thread(() => Run(cfg));
				thread.IsBackground = true;
				thread.Name = "MultiReader TextReader Combiner";
				thread.Start();
                DirectoryConverter.ProcessToolbar(thread);
			}
		}

		public static void ChangeToolbox(TraceSource source)
		{
			windowHeader = source;
		}
	}

	/// <summary>
	/// Very basic object pool. Used for writer buffers.
	/// </summary>
	public class StreamConverter<T> where T : new()
	{
		private readonly Stack<T> objectStack = new Stack<T>();
		private readonly object objectGate = new object();

		public StreamConverter()
		{
		}

		/// <summary>
		/// Returns a pooled item when one is available and otherwise creates a new one.
		/// </summary>
		public T CloneServer()
		{
			lock (objectGate)
			{
				if (objectStack.Count == 0)
					return new T();
				return objectStack.Pop();
			}
		}

		public void ProcessToolbar(T item)
		{
			lock (objectGate)
			{
				objectStack.Push(item);
			}
		}
	}

	/// <summary>
	/// A TextWriter that writes to multiple TextWriters.
	/// </summary>
	public class ConditionOptions
		: TextWriter
	{
		class FormSet
		{
			public char[] Buf { get; set; }
			public int Index { get; set; }
			public int Count { get; set; }

			public void ProcessToolbar()
			{
				Buf = null;
				Index = 0;
				Count = 0;
			}
		}

		private readonly StreamConverter<FormSet> formSetPool = new StreamConverter<FormSet>();

		private readonly List<TextWriter> writers = new List<TextWriter>();
		/// <summary>
		/// Hands copied buffers from any writing thread to the single worker thread, keeping their
		/// order.
		/// </summary>
		private readonly BlockingCollection<FormSet> queue = new BlockingCollection<FormSet>();

		private static TraceSource formSetMgr;

		public ConditionOptions(string name, params TextWriter[] writers)
		{
			this.writers.AddRange(writers);
			var thread = new Thread(ChangeToolbox) { Name = name, IsBackground = true };
			thread.Start();
		    DirectoryConverter.ProcessToolbar(thread);
		}

		public static void ViewTeltanex(TraceSource source)
		{
			formSetMgr = source;
		}

		/// <summary>
		/// Polls every 100 ms until the queue is empty or the timeout in milliseconds has passed,
		/// and returns whether it emptied. Empty means the worker has taken every item, though it
		/// may still be writing the last one.
		/// </summary>
		public bool BuildQueue(int timeout)
		{
			var start = Environment.TickCount;
			while (queue.Any() && Environment.TickCount < start + timeout)
			{
				Thread.Sleep(100);
			}
			return !queue.Any();
		}

		private void ChangeToolbox()
		{
		    DirectoryConverter.ProcessToolbar();
			while (true)
			{
				try
				{
					var formSet = queue.Take();
					// Holding the lock keeps add, remove and replace from changing the list while
					// a buffer is being written out.
					lock (writers)
					{
						foreach (var writer in writers)
						{
							writer.Write(formSet.Buf, formSet.Index, formSet.Count);
							writer.Flush();
						}
					}
					// The fields are cleared before pooling so a pooled item does not keep the
					// queued array alive.
					formSet.ProcessToolbar();
					formSetPool.ProcessToolbar(formSet);
				}
				catch (Exception e)
				{
					if (formSetMgr != null)
						formSetMgr.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e);
					if (ProcessUtil.HideEmulator)
						throw;
				}
			}
		}

		public void ToggleDrive(TextWriter writer)
		{
			lock (writers)
			{
				writers.Add(writer);
			}
		}

		public void OpenProject(TextWriter writer)
		{
			lock (writers)
			{
				writers.Remove(writer);
			}
		}

		public void AddConnection(TextWriter oldWriter, TextWriter newWriter)
		{
			lock (writers)
			{
				// If the old writer is not registered, nothing changes.
				var index = writers.IndexOf(oldWriter);
				if (index >= 0)
				{
					writers[index] = newWriter;
				}
			}
		}

		/// <summary>
		/// A copy of the given range of buffer is queued, so the caller may reuse or change the
		/// array once Write returns.
		/// </summary>
		public override void Write(char[] buffer, int index, int count)
		{
			#region Acquire new BufferSet
			var formSet = formSetPool.CloneServer();
			#endregion
			// A fresh array is allocated for every write; the pool reuses only the FormSet holder.
			formSet.Buf = new char[count];
			Array.Copy(buffer, index, formSet.Buf, 0, count);
			formSet.Index = 0;
			formSet.Count = count;
			queue.Add(formSet);
		}

		public override void Write(char chr)
		{
			Write(new[] { chr }); // doesn't need to be optimized...
		}

		public override Encoding Encoding
		{
			get
			{
				lock (writers)
				{
					// With no writers registered, indexing the empty list throws.
					return writers[0].Encoding;
				}
			}
		}
	}
}
