/*
 * Merges several text sources into one readable stream. The constructor starts one background
 * thread per source, and each thread reads its source a char at a time and enqueues each char into
 * this reader's own inherited queue. A consumer then reads the chars through the TextReader
 * methods, with chars from different sources mixed one by one in arrival order. When the queue is
 * full, pump threads block in Enqueue until the consumer reads.
 */
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace PRIRORA.TermMan
{
    public class MultiReader : CharQueueReader
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MultiReader", true);

        public MultiReader(params TextReader[] sources)
        {
            // The source variable is declared inside the loop, so each lambda captures its own
            // copy rather than the last one.
            foreach (TextReader reader1 in sources)
            {
                ReaderSource source = new ReaderSource(this, reader1);
                Thread thread1 = new Thread(new ThreadStart(() => this.PumpSource(source)));
                thread1.IsBackground = true;
                thread1.Name = "MultiReader TextReader Combiner";
                thread1.Start();
                Utils.CommandTableAspectToken.ExitXmlFile(thread1);
            }
        }

        private void PumpSource(ReaderSource source)
        {
            Utils.CommandTableAspectToken.ExitXmlFile();
            while (true)
            {
                try
                {
                    // Read returns -1 at end of stream, which ends this pump thread.
                    int num1 = source.Reader.Read();
                    if (num1 == -1)
                    {
                        return;
                    }
                    source.Target.Enqueue((char) num1);
                }
                catch (Exception exception1)
                {
                    MultiReader.trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", new object[] { exception1 });
                    // When this is false, the loop goes on and calls Read again on the same
                    // source; when true, the rethrow ends the thread with an unhandled exception.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }
        }

        private struct ReaderSource
        {
            public MultiReader Target;
            public TextReader Reader;
            public ReaderSource(MultiReader target, TextReader reader)
            {
                this.Target = target;
                this.Reader = reader;
            }
        }
    }
}
