using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan
{
	/// <summary>
	/// This class provides a write interface for writing the same output to
	/// N separate TextWriter instances.
	/// 
	/// It launches one thread for handling Write calls and manages
	/// a queue to pass the data of each Write call on to the
	/// internal N writers.
	/// </summary>
	public class MultiWriter : TextWriter
	{
		private SeverityTraceSource trace = null;
		
		private readonly ObjectPool<WriteRequest> requestPool = new ObjectPool<WriteRequest>();
		private readonly List<TextWriter> writers = new List<TextWriter>();
		private readonly BlockingCollection<WriteRequest> queue = new BlockingCollection<WriteRequest>();

		public MultiWriter(string threadName, params TextWriter[] writers) : base()
		{
			this.writers.AddRange(writers);
			Thread thread = new Thread(ProcessQueue);
			thread.Name = threadName;
			thread.IsBackground = true;
			Thread deadlockWorkaround = thread;
			// The thread starts before the constructor returns, so queued writes can be processed
			// as soon as they are added.
			deadlockWorkaround.Start();

			Utils.ControlProviderPaneSite.DisconnectServer(deadlockWorkaround);
		}

		public void EnableTracing()
		{
			trace = new SeverityTraceSource("MultiWriter", true);
		}

		/// <summary>
		/// Waits up to a maximum time for the queue to drain.
		/// </summary>
		/// <param name="timeout">How long to wait in milliseconds</param>
		/// <returns>True if the queue drained, otherwise false</returns>
		public bool WaitForDrain(int timeout)
		{
			// Environment.TickCount wraps after about 24.9 days, so the elapsed time is compared,
			// which stays right across the wrap.
			var startTime = Environment.TickCount;
			while (queue.Any() && unchecked(Environment.TickCount - startTime) < timeout)
			{
				Thread.Sleep(100);
			}

			// Returns true as soon as the queue is empty, even while the last taken request is
			// still being written.
			return !queue.Any();
		}

		private void ProcessQueue()
		{
			Utils.ControlProviderPaneSite.DisconnectServer();
			while (true)
			{
				try
				{
					WriteRequest request = queue.Take();
					// Locking on this keeps AddWriter and the Encoding getter from touching the
					// list while it is enumerated.
					lock (this)
					{
						foreach (TextWriter textWriter in writers)
						{
							textWriter.Write(request.Buf, request.Index, request.Count);
							textWriter.Flush();
						}
					}

					// Clearing drops the copied buffer reference before the request goes back to
					// the pool for reuse.
					request.Clear();

					requestPool.Return(request);
				}
				catch (Exception ex)
				{
					if (trace != null)
					{
						trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
					}

					if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					{
						throw;
					}
				}
			}
		}

		public void AddWriter(TextWriter writer)
		{
			lock (this)
			{
				this.writers.Add(writer);
			}
		}

		/// <summary>
		/// Queues the chars to be written to all internal writers.
		/// </summary>
		/// <param name="buffer">Buffer to write to all writers</param>
		/// <param name="index">Start index in buffer to start writing from</param>
		/// <param name="count">Number of chars to write</param>
		public override void Write(char[] buffer, int index, int count)
		{
			WriteRequest request = requestPool.Get();
			// The caller's chars are copied, so the caller may reuse its array at once.
			request.Buf = new char[count];
			Array.Copy(buffer, index, request.Buf, 0, count);
			request.Index = 0;
			request.Count = count;

			queue.Add(request);
		}

		public override void Write(char chr)
		{
			// A new one-char array each time, because the queued request keeps the array until the
			// worker writes it.
			char[] t = { chr };

			Write(t);
		}

		public override System.Text.Encoding Encoding
		{
			get
			{
				lock (this)
				{
					// Throws while no writer has been added; the first writer's encoding stands
					// for all of them.
					return this.writers[0].Encoding;
				}
			}
		}

		private class WriteRequest
		{
			private char[] buf;
			private int index;
			private int count;

			public char[] Buf
			{
				get { return this.buf; }
				set { this.buf = value; }
			}

			public int Index
			{
				get { return this.index; }
				set { this.index = value; }
			}

			public int Count
			{
				get { return this.count; }
				set { this.count = value; }
			}

			public void Clear()
			{
				Buf = null;
				Index = 0;
				Count = 0;
			}
		}
	}
}
