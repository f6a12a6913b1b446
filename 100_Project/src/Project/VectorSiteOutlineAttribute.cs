/*
 * Creates and deletes a flag file under one per-instance lock, and logs any exception at error
 * level instead of throwing it. AttachWindow opens the file with OpenOrCreate and exclusive
 * sharing, then flushes it. That creates an empty file if none exists and leaves an existing
 * file's contents untouched. CopyBuilder returns early when the file is missing; otherwise it
 * opens the file with DeleteOnClose, so disposing the stream removes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;

namespace Project
{
    internal class VectorSiteOutlineAttribute
    {
        /// <summary>
        /// The lock serialises only callers of this instance; FileShare.None additionally refuses
        /// other handles while the file is open.
        /// </summary>
        private readonly object fileLock = new object();
        /// <summary>
        /// Buffer size for file stream
        /// </summary>
        private const int BufferSize = 4096;
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("FlagFile", SourceLevels.Warning);

        /// <summary>
        /// Create the flag file if it does not exist.
        /// </summary>
        public void AttachWindow(string flagFile)
        {
            try
            {
                lock (fileLock)
                {
                    using (FileStream fs = new FileStream(flagFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, BufferSize, FileOptions.None))
                    {
                        // Flush(true) also clears intermediate operating-system buffers, pushing a
                        // newly created file out to disk.
                        fs.Flush(true);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "SetFlagfile {0} exception {1}", flagFile, ex);
            }
        }

        /// <summary>
        /// Delete the flag file.  It should not exist afterwards.
        /// </summary>
        public void CopyBuilder(string flagFile)
        {
            try
            {
                lock (fileLock)    
                {
                    if(!File.Exists(flagFile))
                    {
                        return; 
                    }

                    // If another handle holds the file, this open throws, the catch logs it and
                    // the file stays in place.
                    using (FileStream fs = new FileStream(flagFile, FileMode.Open, FileAccess.Read, FileShare.None, BufferSize, FileOptions.DeleteOnClose))
                    {
                        // Just delete it on close.
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "DeleteFlagfile exception {0}", ex);
            }
        }
    }
}
