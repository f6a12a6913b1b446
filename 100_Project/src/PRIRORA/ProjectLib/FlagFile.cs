/*
 * Creates and removes marker files on disk. Both operations take the same per-instance lock, so
 * calls on one instance never overlap. Calls on two different instances are not serialised against
 * each other. Any exception is traced at error level and never reaches the caller.
 */
using System;
using System.IO;
using PRIRORA.Severity;

namespace PRIRORA.ProjectLib
{
    internal class FlagFile
    {
        /// <summary>
        /// Buffer size for the FileStream: 4 KiB, which is 4096 bytes.
        /// </summary>
        private const int bufferSize = 4*1024;
        private readonly object syncObject = new object();

        #region Private Members
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(@"FlagFile", System.Diagnostics.SourceLevels.Warning);

        #endregion

        #region Public Methods
        public void SetFlagFile(string path)
        {
            try
            {
                lock (syncObject)
                {
                    // OpenOrCreate leaves any existing content in place. FileShare.None makes the
                    // open fail while another handle holds the file, and that failure is caught
                    // and traced below.
                    using (var fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite,
                        FileShare.None, bufferSize, FileOptions.None))
                    {
                        // Flush(true) asks the OS to write the file through to disk before the
                        // stream is closed.
                        fs.Flush(true);
                    }
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, @"SetFlagfile {0} exception {1}", path, ex);
            }
        }

        public void DeleteFlagFile(string path)
        {
            try
            {
                lock (syncObject)
                {
                    // A missing file is treated as already deleted, so no exception is traced for
                    // it.
                    if (!File.Exists(path))
                        return;
                    // FileOptions.DeleteOnClose removes the file when the empty using block
                    // disposes the stream. The exclusive share mode makes this fail while another
                    // process has the file open.
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None,
                        bufferSize, FileOptions.DeleteOnClose))
                    {
                    }
                }

            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, @"DeleteFlagfile exception {0}", ex);
            }
        }

        #endregion
    }
}
