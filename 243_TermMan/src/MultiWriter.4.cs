/*
 * Fans text out to a list of writers from a single background thread. Write copies the caller's
 * chars into a pooled chunk and adds it to a blocking queue, and the pump thread takes chunks in
 * order, then writes and flushes each one to every writer, so callers return without waiting for
 * the targets. The writer list is guarded by a lock on this instance, shared by the pump,
 * AddWriter and Encoding, so writers can be added while the pump runs. WaitUntilFlushed lets a
 * caller poll until the queue is empty.
 */
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace PRIRORA.TermMan
{
    public class MultiWriter : TextWriter
    {
        private SeverityTraceSource trace;
        private readonly ObjectPool<WriteChunk> chunkPool = new ObjectPool<WriteChunk>();
        private readonly List<TextWriter> writers = new List<TextWriter>();
        private readonly BlockingCollection<WriteChunk> pending = new BlockingCollection<WriteChunk>();

        public MultiWriter(string threadName, params TextWriter[] targets)
        {
            this.writers.AddRange(targets);
            Thread thread1 = new Thread(new ThreadStart(this.PumpWrites));
            thread1.Name = threadName;
            thread1.IsBackground = true;
            Thread thread2 = thread1;
            thread2.Start();
            Utils.CommandTableAspectToken.ExitXmlFile(thread2);
        }

        /// <summary>
        /// Until this is called, trace stays null and the pump's errors go unlogged.
        /// </summary>
        public void EnableTracing()
        {
            this.trace = new SeverityTraceSource("MultiWriter", true);
        }

        /// <summary>
        /// Polls every 100 ms while any chunk is still queued and the elapsed time is under timeout
        /// milliseconds; the unchecked subtraction keeps the elapsed count right when TickCount
        /// wraps to negative. With timeout 250 and a queue that never empties, it sleeps three
        /// times (at about 0, 100 and 200 ms elapsed) and returns false. Only the queue is checked,
        /// so a chunk already taken by the pump counts as done.
        /// </summary>
        public bool WaitUntilFlushed(int timeout)
        {
            int num1 = Environment.TickCount;
            while (this.pending.Any<WriteChunk>() && (unchecked(Environment.TickCount - num1) < timeout))
            {
                Thread.Sleep(100);
            }
            return !this.pending.Any<WriteChunk>();
        }

        private void PumpWrites()
        {
            Utils.CommandTableAspectToken.ExitXmlFile();
            WriteChunk chunk1;
            MultiWriter writer2 = null;
            while (true)
            {
                try
                {
                    // Take blocks until a chunk is queued, so the loop idles without spinning.
                    chunk1 = this.pending.Take();
                    bool flag1 = false;
                    try
                    {
                        Monitor.Enter(writer2 = this, ref flag1);
                        // Holding the lock across the loop keeps AddWriter from changing the list
                        // mid-enumeration; a writer added later gets only chunks taken after it
                        // joined.
                        foreach (TextWriter writer1 in this.writers)
                        {
                            writer1.Write(chunk1.Buf, chunk1.Index, chunk1.Count);
                            writer1.Flush();
                        }
                    }
                    finally
                    {
                        if (flag1)
                        {
                            Monitor.Exit(writer2);
                        }
                    }
                    // Clearing drops the copied array before the chunk goes back to the pool.
                    chunk1.Clear();
                    this.chunkPool.Return(chunk1);
                }
                catch (Exception exception1)
                {
                    if (this.trace != null)
                    {
                        this.trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", new object[] { exception1 });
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
            bool flag1 = false;
            try
            {
                Monitor.Enter(this, ref flag1);
                this.writers.Add(writer);
            }
            finally
            {
                if (flag1)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// The caller's chars are copied, so the caller may reuse its array at once.
        /// </summary>
        public override void Write(char[] buffer, int index, int count)
        {
            // Each call allocates a fresh array of exactly count chars, so only the chunk objects
            // are reused; Index is always 0 here.
            WriteChunk chunk1 = this.chunkPool.Take();
            chunk1.Buf = new char[count];
            Array.Copy(buffer, index, chunk1.Buf, 0, count);
            chunk1.Index = 0;
            chunk1.Count = count;
            this.pending.Add(chunk1);
        }

        public override void Write(char chr)
        {
            // TextWriter.Write(char[]) passes the whole array to the three-argument Write, so a
            // single char also travels as its own one-char chunk.
            this.Write(new char[] { chr });
        }

        public override Encoding Encoding
        {
            get
            {
                bool flag1 = false;
                try
                {
                    Monitor.Enter(this, ref flag1);
                    // With no writers in the list, this indexer throws.
                    return this.writers[0].Encoding;
                }
                finally
                {
                    if (flag1)
                    {
                        Monitor.Exit(this);
                    }
                }
            }
        }

        private class WriteChunk
        {
            public char[] Buf
            {
                get
                {
                    return this.buf;
                }
                set
                {
                    this.buf = value;
                }
            }

            public int Index
            {
                get
                {
                    return this.index;
                }
                set
                {
                    this.index = value;
                }
            }

            public int Count
            {
                get
                {
                    return this.count;
                }
                set
                {
                    this.count = value;
                }
            }

            public void Clear()
            {
                this.Buf = null;
                this.Index = 0;
                this.Count = 0;
            }

            private char[] buf;
            private int index;
            private int count;
        }
    }
}
