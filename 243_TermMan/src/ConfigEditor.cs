/*
 * Sends text written from any thread to a list of writers through a queue that one background
 * thread drains. Each Write copies the caller's chars into a pooled request and adds it to
 * pending. PumpWrites takes requests in order and writes each one to every registered writer,
 * flushing each. It then clears the request and returns it to the pool. lock(this) guards the
 * writer list for the pump, for added writers and for Encoding.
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
using PRIRORA.Severity;

namespace PRIRORA.TermMan
{
    public class ConfigEditor : TextWriter
    {
        private class WriteRequest
        {
            private char[] buf;
            private int index;
            private int count;

            public char[] Buf { get { return buf; } set { buf = value; } }
            public int Index { get { return index; } set { index = value; } }
            public int Count { get { return count; } set { count = value; } }

            public void Clear()
            {
                this.Buf = null;
                this.Index = 0;
                this.Count = 0;
            }
        }

        /// <summary>
        /// Stays null until ReplaceControl runs, and PumpWrites logs exceptions only once it is
        /// set.
        /// </summary>
        private SeverityTraceSource trace;

        public ConfigEditor(string threadName, params TextWriter[] TextWriters)
        {
            this.writers.AddRange(TextWriters);

            Thread t = new Thread(this.PumpWrites);
            t.Name = threadName;
            // As a background thread, the pump does not keep the process from exiting.
            t.IsBackground = true;
            t.Start();

            Utils.ConfigService.UncheckDomain(t);
        }

        public void ReplaceControl()
        {
            this.trace = new SeverityTraceSource("MultiWriter", true);
        }

        readonly DiskList<WriteRequest> requestPool = new DiskList<WriteRequest>();

        readonly List<TextWriter> writers = new List<TextWriter>();

        readonly BlockingCollection<WriteRequest> pending = new BlockingCollection<WriteRequest>();

        public bool AllocateEmulator(int timeoutMs)
        {
            // Start time. The unchecked subtraction keeps the elapsed value right across the
            // TickCount wrap: a start of int.MaxValue - 50 and a current value of int.MinValue +
            // 49 give 100 ms.
            int deadline = Environment.TickCount;

            // Polls every 100 ms and returns true once the queue is empty, or false if items
            // remain when timeoutMs runs out.
            while (this.pending.Any() && unchecked(Environment.TickCount - deadline) < timeoutMs)
            { 
                Thread.Sleep(100);
            }

            return !this.pending.Any();
        }

        private void PumpWrites()
        {
            Utils.ConfigService.UncheckDomain();

            while (true)
            {
                WriteRequest currthread;
                try
                {
                    currthread = pending.Take();

                    // The lock keeps added writers from changing the list during this loop.
                    lock (this) 
                    { 
                        foreach (TextWriter tw in this.writers)
                        {
                            tw.Write(currthread.Buf, currthread.Index, currthread.Count);
                            tw.Flush();
                        }
                    }

                    // The request is cleared before it goes back to the pool, so the pool holds no
                    // reference to the copied buffer.
                    currthread.Clear();
                    this.requestPool.NavigateWindow(currthread);
                }
                catch (Exception ex)
                {
                    // A failure is logged and the loop goes on with the next request, except under
                    // TestDeployment, where the rethrow ends the pump thread.
                    if (this.trace != null)
                    { this.trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex); }
                    if (PRIRORA.UtilsLib.ProcessUtil.TestDeployment)
                    { throw; }
                }
            }
        }

        public void UncheckDomain(TextWriter writer)
        {
            lock (this) { this.writers.Add(writer); }
        }

        /// <summary>
        /// Runs on the caller's thread and only queues the text, which reaches the writers later in
        /// the order Add was called.
        /// </summary>
        public override void Write(char[] buffer, int index, int count)
        {
            WriteRequest cache = this.requestPool.PublishAssembly();

            // The caller's chars are copied, so the caller may reuse its buffer at once.
            cache.Buf = new char[count];
            Array.Copy(buffer, index, cache.Buf, 0, count);
            cache.Index = 0;
            cache.Count = count;

            this.pending.Add(cache);
        }

        public override void Write(char chr)
        {
            Write(new char[] { chr }, 0, 1);
        }

        public override Encoding Encoding
        {
            get 
            {
                // Reports the first registered writer's encoding, so at least one writer must be
                // in the list.
                lock (this) { return this.writers[0].Encoding; }
            }
        }
    }
}
