/*
 * MultiWriter is a TextWriter that fans output out to a changeable list of targets on its own
 * background thread. Write copies the chars into a pooled Chunk, counts it as unwritten and queues
 * it. WriteLoop, the only consumer, takes chunks in queue order, writes and flushes each one to
 * every target under the writers lock, then decrements the count and returns the chunk to the
 * pool. WaitForOutputToBeWritten polls that count so callers can wait for the queue to drain.
 * AddWriter, RemoveWriter and ReplaceWriter take the same lock, so each change lands between
 * chunks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan
{
    public class MultiWriter : TextWriter
    {
        private class Chunk
        {
            public char[] Buf { get; set; }
            public int Index { get; set; }
            public int Count { get; set; }
            public void Reset() { Buf = null; Index = 0; Count = 0; }
        }
        readonly ObjectPool<Chunk> chunkPool = new ObjectPool<Chunk>();
        readonly List<TextWriter> writers = new List<TextWriter>();
        readonly BlockingCollection<Chunk> pending = new BlockingCollection<Chunk>();
        /// <summary>
        /// Number of chunks queued or still being written; Write raises it and WriteLoop lowers it.
        /// </summary>
        int unwritten;
        static TraceSource traceSource;
        public MultiWriter(string threadName, params TextWriter[] targets)
        {
            writers.AddRange(targets);
            var thr = new Thread(WriteLoop) {Name = threadName, IsBackground = true};
            thr.Start();
            ThreadManager.Add(thr);
        }
        public static void SetTraceSource(TraceSource source) { MultiWriter.traceSource = source; }
        public bool WaitForOutputToBeWritten(int timeout)
        {
            int start = Environment.TickCount;
            // The unchecked difference survives TickCount wrapping: a start of int.MaxValue-50 and
            // a reading of int.MinValue+49 give 100. The loop polls every 100 ms, and a timeout of
            // 0 checks just once.
            while (Thread.VolatileRead(ref unwritten) > 0 && unchecked(Environment.TickCount - start) < timeout)
            {
                Thread.Sleep(100);
            }
            // A chunk counts as unwritten until the loop has written it to every target.
            return Thread.VolatileRead(ref unwritten) == 0;
        }
        void WriteLoop()
        {
            ThreadManager.Add();
            for (; ; )
            {
                try
                {
                    // Take blocks until a chunk is queued; with one consumer, chunks reach targets
                    // in the order Write queued them.
                    Chunk update = pending.Take();
                    try
                    {
                        // Holding the lock across all targets means a writer list change waits
                        // until the current chunk has reached every target.
                        lock (writers)
                            foreach (TextWriter writer in writers)
                            {
                                writer.Write(update.Buf, update.Index, update.Count);
                                writer.Flush();
                            }
                    }
                    finally
                    {
                        // Runs even when a target throws, so a failed chunk stops counting as
                        // unwritten; that chunk is then not returned to the pool.
                        Interlocked.Decrement(ref unwritten);
                    }
                    // Clearing Buf drops the reference to the copied chars before the chunk is
                    // pooled.
                    update.Reset();
                    chunkPool.Return(update);
                }
                catch (Exception e) { if (traceSource != null) traceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e); if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw; }
            }
        }

        public void AddWriter(TextWriter writer) { lock (writers) writers.Add(writer); }
        public void RemoveWriter(TextWriter writer) { lock (writers) writers.Remove(writer); }
        /// <summary>
        /// The new writer keeps the old one's position; if oldWriter is not in the list, nothing
        /// changes.
        /// </summary>
        public void ReplaceWriter(TextWriter oldWriter, TextWriter newWriter) { lock (writers) { int index = writers.IndexOf(oldWriter); if (index >= 0) writers[index] = newWriter; } }
        public override void Write(char[] buffer, int index, int count)
        {
            Chunk update = chunkPool.Take();
            // Copies the caller's chars, so the caller may reuse its array at once.
            update.Buf = new char[count];
            // Bad index or count throws here, before the counter is raised, so nothing is queued.
            Array.Copy(buffer, index, update.Buf, 0, count);
            update.Index = 0;
            update.Count = count;
            // Raised before the chunk is queued, so the count cannot read zero while this chunk
            // waits.
            Interlocked.Increment(ref unwritten);
            pending.Add(update);
        }
        public override void Write(char chr)
        {
            // Each single char becomes its own chunk, with its own queue entry and flush.
            Write(new[] { chr }, 0, 1);
        }
        public override System.Text.Encoding Encoding
        {
            get
            {
                // The encoding comes from the first target; with no targets, the index throws.
                lock (writers)
                    return writers[0].Encoding;
            }
        }
    }
}
