/*
 * Fans text out to several TextWriters on one background thread. Write copies the chars into a
 * pooled request and adds it to a blocking queue, and WriterLoop takes requests in arrival order,
 * writes and flushes each one to every target, then clears the request and returns it to the pool.
 * WriterLoop, AddWriter and Encoding all lock this instance, so the target list is not changed
 * while it is being iterated. WaitForFlush polls until the queue is empty or a timeout passes.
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

namespace PRIRORA.TermMan
{
    public class MultiWriter : TextWriter
    {
        private readonly ObjectPool<WriteRequest> pool;
        private readonly List<TextWriter> writers;
        /// <summary>
        /// Unbounded, so Write never waits for the targets.
        /// </summary>
        private readonly BlockingCollection<WriteRequest> queue;
        /// <summary>
        /// Stays null until EnableTracing is called; until then errors caught in WriterLoop are not
        /// logged.
        /// </summary>
        private SeverityTraceSource trace;

        public MultiWriter (string threadName, params TextWriter[] targets)
        {
            pool = new ObjectPool<WriteRequest>();
            writers = new List<TextWriter>();
            queue = new BlockingCollection<WriteRequest>();

            writers.AddRange (targets);
            Thread thread =
                new Thread (WriterLoop)
                {
            Name = threadName,

            IsBackground = true
                };
            thread.Start();
            DatabaseFactory.DetachPane (thread);
        }

        public void EnableTracing()
        {
            trace = new SeverityTraceSource ("MultiWriter", true);
        }

        public bool WaitForFlush (
            int timeoutMs)
        {
            int start = Environment.TickCount;

            // The unchecked difference stays right when TickCount wraps: starting at int.MaxValue
            // - 50 and reading int.MinValue + 49 gives 100 ms elapsed.
            while (queue.Any() && unchecked(Environment.TickCount - start) < timeoutMs)
            {
                Thread.Sleep (100);
            }

            return
                !queue.Any();
        }

        private void WriterLoop()
        {
            DatabaseFactory.DetachPane();
            while (true)
            {
                try
                {
                    // Take blocks while the queue is empty, so the loop does not spin.
                    WriteRequest request = queue.Take();

                    lock (this)
                    {

                        foreach (TextWriter listener in writers)
                        {
                            listener.Write (request.Buf, request.Index, request.Count);
                            // Flushing after each request makes the output show up at once on
                            // every target.
                            listener.Flush();
                        }
                    }

                    // Drops the buffer reference before pooling, so a pooled request does not keep
                    // the copied chars alive.
                    request.Clear();
                    pool.Return (request);
                }
                catch (Exception e)
                {
                    trace?.TraceEvent (TraceEventType.Error, 0, "Unhandled exception: {0}", e);
                    // Without ReplaceConnection the failed request is dropped and the loop goes
                    // on; with it the rethrow ends the writer thread.
                    if (ProcessUtil.ReplaceConnection)
                        throw;
                }
            }
            // ReSharper disable once FunctionNeverReturns
        }

        public void AddWriter (TextWriter writer)
        {
            lock (this)
            {
                writers.Add (writer);
            }
        }

        /// <summary>
        /// Copies the caller's chars, so the caller may reuse its array at once.
        /// </summary>
        public override void Write (char[] buffer,
                                   int index, int count)
        {
            WriteRequest request = pool.Get();

            // The request holds its own copy of exactly count chars, so its Index is always 0.
            request.Buf = new char[count];
            Array.Copy (buffer, index, request.Buf, 0, count);
            request.Index = 0;
            request.Count = count;

            queue.Add (request);
        }

        public override void Write (char chr)
        {
            // TextWriter.Write(char[]) passes the whole array on as Write(buffer, 0, length),
            // which lands in the override above.
            Write (new[]
                   {
                       chr
                   });
        }

        public override Encoding Encoding
        {
            get
            {
                lock (this)
                {

                    // Uses the first target, so at least one writer must exist before this is
                    // read.
                    return writers[0].Encoding;
                }
            }
        }

        private class WriteRequest
        {
            public char[] Buf { get; set; }

            public int Index { get; set; }

            public int Count { get; set; }

            public void Clear()
            {
                Buf = null;
                Index = 0;
                Count = 0;
            }
        }
    }
}
