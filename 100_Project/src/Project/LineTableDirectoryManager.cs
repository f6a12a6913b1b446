/*
 * Creates and deletes a flag file on disk. SortStore opens the file, creating it if missing, and
 * flushes it so that it exists on the disk. DisconnectEditor removes the file, but only if it
 * exists. Both methods lock the same per-instance object, so one instance never creates and
 * deletes at the same time. Any exception, such as a bad path or the file being held open by
 * another handle, is logged as an error and is not rethrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA;
using PRIRORA.Severity;

namespace Project
{
    class LineTableDirectoryManager
    {
        // constants
        private const int BufferSize = 0x01000;

        // member variables
        private readonly object                 flagFileLock = new object();

        // ctor
        public LineTableDirectoryManager()
        {
        }
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("FlagFile", SourceLevels.Warning);

        // implementation
        public void SortStore(string flagFilePath)
        {
            try
            {
                // This lock only guards calls on this instance; FileShare.None is what keeps other
                // handles out while the stream is open.
                lock (flagFileLock)
                {
                    using (FileStream fs = new FileStream(flagFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, BufferSize, FileOptions.None))
                    {
                        // Flush(true) also flushes the operating system's buffers, so the new file
                        // reaches the disk and not just the cache.
                        fs.Flush(true);
                    }
                }
            }
            catch (Exception ex)
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "SetFlagfile {0} exception {1}", flagFilePath, ex);
            }
        }

        public void DisconnectEditor(string flagFilePath)
        {
            try
            {
                lock (flagFileLock)
                {
                    if (File.Exists(flagFilePath))
                    {
                        // FileOptions.DeleteOnClose deletes the file when the empty using block
                        // disposes the stream; if another handle has it open, the open throws and
                        // the file stays.
                        using (FileStream fs = new FileStream(flagFilePath, FileMode.Open, FileAccess.Read, FileShare.None, BufferSize, FileOptions.DeleteOnClose))
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "DeleteFlagfile exception {0}", ex);
            }
        }
    }
}
