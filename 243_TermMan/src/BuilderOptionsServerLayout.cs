using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace PRIRORA.TermMan
{
    /// <summary>
    /// Concatenates multiple TextReader streams into one.
    /// http://stackoverflow.com/questions/28532422/create-a-multireader-to-allows-combining-multiple-textreader
    /// </summary>
    public class RingBufferTextReader : TextReader
    {
        #region member vars
        private char[] cb = new char[256];
        /// <summary>
        /// Byte indices wrap from 255 to 0 on increment, matching the 256-slot buffer, so no modulo
        /// is needed.
        /// </summary>
        private byte idxTop, idxBottom;
        /// <summary>
        /// Counts characters pushed but not yet read; Read blocks on it.
        /// </summary>
        private Semaphore sem = new Semaphore(0, Int32.MaxValue);
        private Semaphore free = new Semaphore(256, 256);
        #endregion // member vars

        #region "producer" methods called by MRTR's combing thread
        public void Push(char ch)
        {
            // After slot 255 the index wraps to 0; a push waits while 256 unread characters fill the ring.
            free.WaitOne();
            // The combining threads of several sources push at once: one at a time, or two take one slot.
            lock (cb)
            {
                cb[idxTop++] = ch;
            }
            sem.Release(1);
        }
        #endregion // "producer" methods called by MRTR's combing thread

        #region "consumer" methods called by MRTR's client(s)
        public override int Peek()
        {
            // Waits until a character is pushed, and does not advance idxBottom.
            sem.WaitOne();
            sem.Release(1);
            return cb[idxBottom];
        }

        public override int Read()
        {
            // Blocks until a character is pushed; this reader never returns -1.
            sem.WaitOne();
            char ch = cb[idxBottom++];
            free.Release(1);
            return ch;
        }
        #endregion // "consumer" methods called by MRTR's client(s)
    }


    public class MultiReaderTextReader : RingBufferTextReader
    {
        /// <summary>
        /// Simple struct which permits combing an input TextReader with the combiner (output)
        /// MultiReaderTextReader.
        /// 
        /// This is used to get around closure limitations in Linq.
        /// 
        /// </summary>
        private struct ReaderCombiner
        {
            public MultiReaderTextReader target;
            public TextReader reader;

            public ReaderCombiner(MultiReaderTextReader target, TextReader reader)
            {
                this.target = target;
                this.reader = reader;
            }
        }
        #region static vars
        private static readonly PRIRORA.Severity.SeverityTraceSource SourceInternal = new PRIRORA.Severity.SeverityTraceSource("MultiReader", true /* log unhandled exceptions */);
        #endregion // static vars

        /// <summary>
        /// Create one MultiReaderTextReader which reads from multiple inputs without concatenating
        /// the streams in memory at any time.
        /// 
        /// 
        /// </summary>
        /// <param name="readers">any number of TextReader instances.</param>
        public MultiReaderTextReader(params TextReader[] readers)
        {
            // To return the right number of MRTR (wrapped) TextReaders and respond to IsDataAvailable()
            // correctly, a separate combining thread per input TextReader is a good idea.
            foreach (var m in readers) // iterator, not select: do not procrastinate on thread creation
            {   // specially-defined-struct instance to avoid closure issues:
                // Declared inside the loop, so each thread's delegate captures its own reader.
                var mrtrDefinedIndex_ReaderTuple = new ReaderCombiner(this, m);

                // init thread to read from this reader into this MultiReaderTextReader:
                ThreadStart t_run = delegate
                {
                    CombineReader(mrtrDefinedIndex_ReaderTuple);
                };
                Thread t = new Thread(t_run);
                // Background threads do not keep the process alive while a source blocks on Read.
                t.IsBackground = true;
                t.Name = "MultiReader TextReader Combiner";
                t.Start();
                Utils.ToolbarEventArgsServerLayout.UncheckMethod(t);
            }
        }

        private void CombineReader(ReaderCombiner combiner)
        {
            Utils.ToolbarEventArgsServerLayout.UncheckMethod();
            while (true)
            {
                try
                {
                    int ch = combiner.reader.Read();
                    // A negative value ends this source only; this thread stops and the others
                    // keep pushing.
                    if (ch < 0)
                        break;
                    // Characters from different sources interleave in arrival order.
                    combiner.target.Push((char)ch);
                }
                catch (Exception exc)
                {
                    SourceInternal.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unhandled exception: {0}", exc);
                    // Rethrowing leaves the exception unhandled on this thread, which ends the
                    // process; otherwise the loop reads the same source again.
                    if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
            }
        }
    }
}
