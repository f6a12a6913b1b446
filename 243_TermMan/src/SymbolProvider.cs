/*
 * Merges several TextReaders into one blocking reader. The constructor starts one background
 * thread per reader. Each thread reads one char at a time and stores it through the inherited
 * AllocateEmulator, so chars from different sources interleave in arrival order and Read on this
 * object returns them. With no readers given, no thread starts and nothing is ever stored.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.TermMan
{
    public class SymbolProvider : VectorDictionary
    {
        public SymbolProvider(params TextReader[] Readers)
        {
            foreach (TextReader tr in Readers)
            {
                ReaderContext vea = new ReaderContext(this, tr);
                // vea is declared inside the loop, so each lambda captures its own context and not
                // the last one.
                Thread process = new Thread(new ThreadStart(() => this.PumpReader(vea)));
                process.IsBackground = true;
                process.Name = "MultiReader TextReader Combiner";
                process.Start();
                Utils.ConfigService.UncheckDomain(process);
            }
        }

        private struct ReaderContext
        {
            public SymbolProvider Target;
            public TextReader Reader;

            public ReaderContext(SymbolProvider target, TextReader reader)
            {
                this.Target = target;
                this.Reader = reader;
            }
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MultiReader", true);

        private void PumpReader(ReaderContext context)
        {
            Utils.ConfigService.UncheckDomain();

            // The loop exits on its own only at end of stream. An exception is logged and reading continues,
            // except under TestDeployment, where the rethrow ends this thread.
            while (true)
            {
                try
                {
                    int read = context.Reader.Read();
                    // -1 marks end of stream: this reader's thread ends while the other threads
                    // keep running.
                    if (read == -1)
                    { return; }
                    char c = (char)read;

                    context.Target.AllocateEmulator(c);
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
                    if (PRIRORA.UtilsLib.ProcessUtil.TestDeployment)
                    { throw; }
                }
            }
        }
    }
}
