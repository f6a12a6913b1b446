/*
 * Creates and deletes a marker file at a path the caller gives, opening it with FileShare.None so
 * the open fails while any other handle holds the file. Both methods log and swallow every
 * exception, so a caller cannot tell from the call whether the file now exists or not.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;
using PRIRORA.UtilsLib;

namespace Project
{
    class FlagFile
    {
        private const int BufferSize = 4096;
        /// <summary>
        /// Per-instance lock: it orders calls on one FlagFile object only, not calls from two
        /// objects on the same path.
        /// </summary>
        private readonly object fileLock = new object();


        #region Logs
        private static PRIRORA.Severity.SeverityTraceSource log =
            new PRIRORA.Severity.SeverityTraceSource("FlagFile", System.Diagnostics.SourceLevels.Warning);
        #endregion Logs

        #region Public methods
        // Create the file with an exclusive lock 
        public void SetFlagFile(string path)
        {
            try
            {
                lock (fileLock)
                {
                    // OpenOrCreate leaves an existing file and its contents as they are; if
                    // another handle has the file open, the open throws an IOException, which is
                    // logged below.
                    using (FileStream stream = new FileStream(path, FileMode.OpenOrCreate,
                                                         FileAccess.ReadWrite, FileShare.None, BufferSize,
                                                         FileOptions.None))
                    {
                        // Flush(true) asks the OS to write its buffers through to disk before the
                        // handle closes.
                        stream.Flush(true);
                    } // close completes operation and releases lock
                }
            }
            catch (Exception ex)
            {
                log.TraceEvent(TraceEventType.Error, 0, "SetFlagfile {0} exception {1}", path, ex);
            }
        }

        public void DeleteFlagFile(string path)
        {
            try
            {
                lock (fileLock)
                {
                    // A missing file is not an error; nothing is opened or logged.
                    if (File.Exists(path))
                    {
                        // DeleteOnClose removes the file when the handle is disposed at the end of
                        // the using block. If the file vanishes between the Exists check and this
                        // open, the resulting exception is logged below.
                        using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read,
                                                                FileShare.None, BufferSize, FileOptions.DeleteOnClose))
                        {
                            // close and delete the file
                        }
                    }
                }
            }
            catch (Exception ex)
            {
               log.TraceEvent(TraceEventType.Error, 0, "DeleteFlagfile exception {0}", ex);
            }
        }

        #endregion 
    }
}
