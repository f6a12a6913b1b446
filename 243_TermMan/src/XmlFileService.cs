namespace PRIRORA.TermMan
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Characters from all source readers land in one 256-slot ring. Both indexes are bytes, so
    /// they wrap from 255 back to 0 exactly at the end of the buffer.
    /// </summary>
    public class XmlFileManager : TextReader
    {
        #region Fields (4)
        private byte writeIndex = 0;
        private char[] buffer = new char[256];
        private byte readIndex = 0;
        /// <summary>
        /// Counts characters written but not yet read. It starts at zero, so Read blocks until the
        /// first character arrives.
        /// </summary>
        private Semaphore available = new Semaphore(0, int.MaxValue);
        private Semaphore free = new Semaphore(256, 256);
        #endregion Fields

        #region Constructors (1)
        public XmlFileManager()
        {

        }

        #endregion Constructors

        #region Methods (3)
        public void JoinMemory(char c)
        {
            // Waits while 256 unread characters fill the ring.
            free.WaitOne();
            lock (buffer)
            {
                buffer[writeIndex++] = c;
            }
            available.Release();
        }

        /// <summary>
        /// Waits until a character is written, and returns the slot at the read position.
        /// </summary>
        public override int Peek()
        {
            available.WaitOne();
            available.Release();
            return buffer[readIndex];
        }

        public override int Read()
        {
            // Take one permit per character. This pairs each Read with exactly one earlier
            // JoinMemory.
            available.WaitOne();
            char c = buffer[readIndex++];
            free.Release();
            return c;
        }

        #endregion Methods
    }

    public class XmlFileInvoker : XmlFileManager
    {
        #region Fields (1)
        private static TraceSource logger;
        #endregion Fields

        #region Constructors (1)
        /// <summary>
        /// Starts one background thread per source reader. Each thread copies its reader's
        /// characters into this shared buffer, so input from all sources is merged in arrival
        /// order.
        /// </summary>
        public XmlFileInvoker(params TextReader[] trs)
        {
            foreach (var tr in trs)
            {
                var binding = new ReaderBinding(this, tr);
                Thread thread = new Thread(() => ForwardReader(binding));
                thread.IsBackground = true;
                thread.Name = "MultiReader TextReader Combiner";
                thread.Start();
                Utils.ToolboxList.ListView(thread);
            }
        }

        #endregion Constructors

        #region Methods (2)
        public static void UpdateDirectory(TraceSource logger)
        {
            XmlFileInvoker.logger = logger;
        }

        private void ForwardReader(ReaderBinding binding)
        {
            Utils.ToolboxList.ListView();
            while (true)
            {
                try
                {
                    // Blocks on the source reader. Its end-of-stream -1 ends this thread.
                    int read = binding.reader.Read();
                    if (read == -1)
                        return;
                    char c = (char)read;
                    binding.target.JoinMemory(c);
                }
                catch (Exception ex)
                {
                    if (XmlFileInvoker.logger != null)
                        XmlFileInvoker.logger.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
                    // Errors are logged, and the loop keeps going unless ProcessUtil.EnablePath is
                    // set, in which case the exception ends this thread.
                    if (PRIRORA.UtilsLib.ProcessUtil.EnablePath)
                        throw;
                }
            }
        }

        #endregion Methods

        private struct ReaderBinding
        {
            #region Fields (2)

            public TextReader reader;
            public XmlFileInvoker target;

            #endregion Fields

            #region Constructors (1)

            public ReaderBinding(XmlFileInvoker target, TextReader reader)
            {
                this.target = target;
                this.reader = reader;
            }

            #endregion Constructors
        }
    }
}
