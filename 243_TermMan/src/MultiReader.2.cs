using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan
{
    /// <summary>
    /// Single-producer ring of 256 chars. The byte positions wrap from 255 to 0 on their own,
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

        public CharQueueReader()
        { }

        public void Enqueue (char chr)
        {
            buffer[writePosition++] = chr;
            available.Release (1);
        }

        /// <summary>
        /// Does not wait on the semaphore. It returns whatever sits at the read position, written
        /// or not.
        /// </summary>
        public override int Peek()
        {
            return buffer[readPosition];
        }

        public override int Read()
        {
            available.WaitOne();
            return buffer[readPosition++];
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
        /// Loops forever. After an exception it logs and keeps reading, unless
        /// ProcessUtil.ReplaceConnection is set, in which case the exception ends this thread.
        /// </summary>
        private void PumpReader (ReaderBinding binding)
        {
            DatabaseFactory.DetachPane();
            while (true)
            {
                try
                {
                    char nextChar = (char)binding.Source.Read();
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
