/*
 * MultiReader merges several text sources into one reader by starting one background thread per
 * source in its constructor, and each thread's ReadLoop copies chars one at a time into the
 * inherited WriteableReader ring, where a consumer reads them. Chars from different sources are
 * interleaved in whatever order their threads push them. ObjectPool is a locked stack that reuses
 * returned instances and makes a new one when it is empty.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan
{
    public class MultiReader : WriteableReader
    {
        static TraceSource traceSource;
        public MultiReader(params TextReader[] readers)
        {
            foreach (TextReader reader in readers)
            {
                // Each foreach iteration has its own reader variable, so each thread's lambda
                // captures a different source.
                var thr = new Thread(() => ReadLoop(new ReaderContext(this, reader))) {IsBackground = true, Name = "MultiReader TextReader Combiner"};
                thr.Start();
                ThreadManager.Add(thr);
            }
        }
        public static void SetTraceSource(TraceSource source) { traceSource = source; }
        struct ReaderContext
        {
            public MultiReader target;
            public TextReader source;
            public ReaderContext(MultiReader target, TextReader source) { this.target = target; this.source = source; }
        }
        void ReadLoop(ReaderContext context)
        {
            ThreadManager.Add();
            // Runs until its source ends; a background thread does not keep the process alive.
            for (; ; )
            {
                try
                {
                    // Read returns -1 at end of stream: that source is done, and this thread
                    // stops while the other sources keep pushing.
                    int ch = context.source.Read();
                    if (ch < 0)
                        break;
                    // Push blocks while the ring holds 256 unread chars, so a slow consumer also
                    // stalls reading from this source.
                    context.target.Push((char)ch);
                }
                catch (Exception e) { if (traceSource != null) traceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e); if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw; }
            }
        }
    }
    public class ObjectPool<T> where T : new()
    {
        readonly Stack<T> items = new Stack<T>();
        readonly object sync = new object();
        public T Take()
        {
            lock (sync)
            {
                // An empty pool never blocks; Take builds a new instance, so the pool grows only
                // through Return.
                if (items.Count == 0) return new T();
                return items.Pop();
            }
        }

        public void Return(T item)
        {
            lock (sync)
                items.Push(item);
        }
    }

}
