using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace PRIRORA.TermMan
{
    public class MultiWriterTextWriter : TextWriter
    {
        /// <summary>
        /// Effectively a copy of ArraySegment
        /// </summary>
        private class WriteSegment
        {
            public WriteSegment()
            {
            }
            public char[] Buf { get; set; }
            public int Index { get; set; }
            public int Count { get; set; }
            public void Reset()
            {
                Buf = null;
                Index = 0;
                Count = 0;
            }
        }
        #region member vars
        private PRIRORA.Severity.SeverityTraceSource traceSource = null;
        // Pool of reusable segments holding the write calls to process below:
        private readonly ObjectPool<WriteSegment> segmentPool
            = new ObjectPool<WriteSegment>();
        readonly List<TextWriter> activeWriters = new List<TextWriter>();
        /// <summary>
        /// Holds segments in call order; WriteLoop is the only consumer.
        /// </summary>
        private readonly BlockingCollection<MultiWriterTextWriter.WriteSegment> pendingWrites = new BlockingCollection<WriteSegment>();
        #endregion // member vars

        public MultiWriterTextWriter(string threadName, params TextWriter[] writers)
        {
            activeWriters.AddRange(writers);

            // start thread:
            Thread t = new Thread(WriteLoop)
            {
                Name = threadName,
                IsBackground = true
            };
            t.Start();
            Utils.ToolbarEventArgsServerLayout.UncheckMethod(t);
        }
        public void EnableTracing()
        {
            traceSource = new PRIRORA.Severity.SeverityTraceSource("MultiWriter", true /* log unhandled exceptions */);
        }
        public bool WaitForPendingWrites(int timeoutMilliseconds)
        {
            int ticksStart = System.Environment.TickCount;
            // Polls every 100 ms; with a 250 ms timeout the queue is checked at about 0, 100, 200
            // and 300 ms.
            while (pendingWrites.Any() && unchecked(System.Environment.TickCount - ticksStart) < timeoutMilliseconds)
            {
                Thread.Sleep(100);
            }
            // Take removes a segment before it is written, so true can come while the last segment
            // is still being written.
            return (!pendingWrites.Any());
        }
        private void WriteLoop() // forwards queued writes to all writers
        {
            Utils.ToolbarEventArgsServerLayout.UncheckMethod();
            while (true)
            {
                try
                {
                    var w = pendingWrites.Take();
                    // Shared with AddWriter and Encoding so the list is not changed while being
                    // enumerated.
                    lock (this)
                    {
                        foreach (var tw in activeWriters)
                        {
                            tw.Write(w.Buf, w.Index, w.Count);
                            // Flushing each write lets every output see the text without waiting
                            // for more.
                            tw.Flush();
                        }
                    }
                    // Clearing Buf drops the pool's reference to the copied array. If a write
                    // throws, the segment is neither reset nor returned, and Get will create
                    // another.
                    w.Reset();
                    segmentPool.Return(w);
                }
                catch (Exception exc)
                {
                    if (traceSource != null)
                        traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unhandled exception: {0}", exc);
                    // Rethrowing leaves the exception unhandled on this thread; otherwise the loop
                    // takes the next segment.
                    if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
            }
        }
        public void AddWriter(TextWriter writer)
        {
            lock (this)
            {
                activeWriters.Add(writer);
            }
        }

        public override void Write(char[] buffer, int index, int count)
        {
            WriteSegment write = segmentPool.Get();
            // The caller's chars are copied, so the caller may reuse its array at once.
            write.Buf = new char[count];
            System.Array.Copy(buffer, index, write.Buf, 0, count);
            write.Index = 0;
            write.Count = count;
            pendingWrites.Add(write);
        }
        public override void Write(char chr)
        {
            // A new one-char array per call, so queued characters never share a buffer.
            Write(new char[] { chr }); // could be more optimized, but is this part of the most common use cases?
        }

        public override System.Text.Encoding Encoding
        {
            get 
            {
                // Throws if no writer was given or added.
                lock (this)
                    return activeWriters[0].Encoding;
            }
        }
    }
}
