using System;
using System.Diagnostics;
using System.IO;

using PRIRORA.Severity;

namespace Project
{
    internal class FlagFile
    {
        /// <summary>
        /// Opening with FileShare.None inside syncLock gives exclusive access both within this
        /// process and against other processes for the duration of each operation.
        /// </summary>
        private const int BufferSize = 4096;
        private readonly object syncLock = new object();
        public FlagFile() { }

        private static readonly SeverityTraceSource log = new SeverityTraceSource("FlagFile", SourceLevels.Warning);

        /// <summary>
        /// Given a full file name, will create the file,
        /// flushing the cache to ensure that disk
        /// has been updated fully.
        /// </summary>
        public void SetFlagfile(string fileName)
        {
            try
            {
                lock (syncLock)
                {
                    // OpenOrCreate leaves an existing flag file in place, so setting a flag twice
                    // is harmless. Errors are logged and swallowed, never thrown.
                    using (var stream = new FileStream(fileName, FileMode.OpenOrCreate,
                                    FileAccess.ReadWrite, FileShare.None, BufferSize, FileOptions.None))
                    {
                        // Flush so that Create actually puts the file on disk.
                        stream.Flush(true);
                    }
                }
            }
            catch (Exception e)
            {
                log.TraceEvent(TraceEventType.Error, 0,
                    "SetFlagfile {0} exception {1}", fileName, e);
            }
        }

        /// <summary>
        /// Removes a given flag file, if it exists.
        /// Does nothing if the file doesn't exist.
        /// </summary>
        public void DeleteFlagfile(string fileName)
        {
            try
            {
                lock (syncLock)
                {
                    // The existence check and the open are separate steps. A file removed by
                    // someone else between them makes the open throw, which is only logged.
                    if (!File.Exists(fileName))
                        return;

                    // Open in exclusive mode, and auto delete on close! (Neat :-).
                    using (new FileStream(fileName, FileMode.Open, FileAccess.Read,
                                                  FileShare.None, BufferSize, FileOptions.DeleteOnClose))
                    {
                    }
                }
            }
            catch (Exception e)
            {
                log.TraceEvent(TraceEventType.Error, 0,
                    "DeleteFlagfile exception {0}", e);
            }
        }
    }
}
