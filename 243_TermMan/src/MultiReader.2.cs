using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan
{
    /// <summary>
    /// Ring of 256 chars; producers take turns and wait while it is full. The byte positions wrap from 255 to 0 on their own,
    /// matching the buffer length.
    /// </summary>
    public class CharQueueReader : TextReader
    {
        private byte writePosition;
        private byte readPosition;
        private readonly char[] buffer = new char[256];
        /// <summary>
        /// Counts chars enqueued but not yet read, so Read blocks until Enqueue has released one.
        /// </summary>
        private readonly Semaphore available = new Semaphore (0, int.MaxValue);
        private readonly Semaphore free = new Semaphore (256, 256);
        private readonly object writeLock = new object();

        public CharQueueReader()
        { }

        public void Enqueue (char chr)
        {
            free.WaitOne();
            lock (writeLock)
            {
                buffer[writePosition++] = chr;
                available.Release (1);
            }
        }

        /// <summary>
        /// Waits until a char has been written, and leaves it to Read.
        /// </summary>
        public override int Peek()
        {
            available.WaitOne();
            available.Release (1);
            return buffer[readPosition];
        }

        public override int Read()
        {
            available.WaitOne();
            char chr = buffer[readPosition++];
            free.Release (1);
            return chr;
        }
    }

    /// <summary>
    /// Merges several readers into one char stream. Chars from different sources interleave in
    /// arrival order.
    /// </summary>
    public class MultiReader : CharQueueReader
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource ("MultiReader", true);

        public MultiReader (params TextReader[] readers)
        {
            foreach (TextReader reader in readers)
            {
                ReaderThreadState state = new ReaderThreadState
                {
                    Owner = this,

                    Binding = new ReaderBinding (this, reader)
                };
                // Background threads, so a pump blocked in Read does not keep the process alive.
                Thread thread = new Thread (state.Run)
                                       {
                                           IsBackground = true,
                                           Name = "MultiReader TextReader Combiner"
                                       };

                thread.Start();
                DatabaseFactory.DetachPane (thread);
            }
        }

        private struct ReaderBinding
        {
            public readonly MultiReader Target;

            public readonly TextReader Source;

            public ReaderBinding (MultiReader target, TextReader source)
            {
                Target = target;
                Source = source;
            }
        }

        private sealed class ReaderThreadState
        {
            public ReaderBinding Binding;

            public MultiReader Owner;

            public void Run()
            {
                Owner.PumpReader(Binding);
            }
        }

        /// <summary>
        /// Loops until the source reaches end of input. After an exception it logs and keeps reading, unless
        /// ProcessUtil.ReplaceConnection is set, in which case the exception ends this thread.
        /// </summary>
        private void PumpReader (ReaderBinding binding)
        {
            DatabaseFactory.DetachPane();
            while (true)
            {
                try
                {
                    int next = binding.Source.Read();
                    if (next == -1)
                        return;
                    char nextChar = (char)next;
                    binding.Target.Enqueue (nextChar);
                }
                catch (Exception e)
                {
                    trace.TraceEvent (TraceEventType.Error, 0, "Unhandled exception: {0}", e);
                    if (ProcessUtil.ReplaceConnection)
                        throw;
                }
            }
        }
    }
}
