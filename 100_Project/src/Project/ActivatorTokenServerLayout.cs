/*
 * Creates and removes marker files on disk. Both operations share one per-instance lock, so calls
 * on the same object never overlap. Any I/O failure is written to a shared trace source and never
 * reaches the caller.
 */
using System;
using System.IO;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen;
using PRIRORA.Severity;
using System.Diagnostics;

namespace Project
{
    /// <summary>
    /// Utility class for creating and deleting flag files.
    /// </summary>
    internal class ActivatorTokenServerLayout
    {
        private const int bufferSize = 4096;

        /// <summary>
        /// Serializes creating and deleting within this instance; a second object, or another
        /// process, is not held back by it.
        /// </summary>
        private readonly object flagLock = new object();

        // Creates the flag file if it does not exist; an existing one is left as it is.
        public void DeployIcon(string path)
        {
            lock (flagLock)
            {
                try
                {
                    // OpenOrCreate creates a missing file and opens an existing one without
                    // truncating it. FileShare.None makes the open fail while any other handle is
                    // open on the file, and that failure is logged.
                    using (FileStream activeIndex = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, bufferSize))
                    {
                        // Flush(true) asks the OS to push the file to the device before the handle
                        // closes.
                        activeIndex.Flush(true);
                    }
                }
                catch (Exception ex)
                {
                    flagfileSource.TraceEvent(TraceEventType.Error, 0, "SetFlagfile {0} exception {1}", path, ex);
                }
            }
        }

        public void PrintStub(string path)
        {
            lock (flagLock)
            {
                try
                {
                    // A missing file is not an error: the method returns quietly and logs nothing.
                    if (!File.Exists(path))
                        return;

                    // DeleteOnClose removes the file when the empty using block disposes the
                    // stream. Opening with FileShare.None means the delete only happens when no
                    // one else holds the file open.
                    using (FileStream driveHandler = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None, bufferSize, FileOptions.DeleteOnClose))
                    {
                    }
                }
                catch (Exception ex)
                {
                    flagfileSource.TraceEvent(TraceEventType.Error, 0, "DeleteFlagfile exception {0}", ex);
                }
            }
        }

        private static readonly SeverityTraceSource flagfileSource = new SeverityTraceSource("FlagFile", SourceLevels.Warning, true, false);
    }
}
