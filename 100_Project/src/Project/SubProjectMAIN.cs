/*
 * Creates and removes marker files on disk, with both methods guarded by one lock per instance so
 * calls on the same object never overlap. Setting opens the path, creating it if absent without
 * truncating it, flushes it to the device and closes it. Deleting opens an existing file
 * exclusively with delete-on-close, so the file vanishes when the handle is released. Both methods
 * catch and log every exception instead of rethrowing, so callers see no failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Project
{
    internal class FlagFile
    {
        const int BufferSize = 4096;
        readonly object syncLock = new object();
        public FlagFile()
        {
        }

        /// <summary>
        /// Shared by all instances; every exception caught below is reported through it at Error
        /// level.
        /// </summary>
        static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("FlagFile", SourceLevels.Warning, true, false);

        public void SetFlagFile(string path)
        {
            object syncLock = this.syncLock;
            bool lockTaken = false;
            try
            {
                try
                {
                    // Passing lockTaken by ref lets the finally block release the monitor only if
                    // it was actually acquired.
                    Monitor.Enter(syncLock, ref lockTaken);
                    // FileShare.None makes the open fail if any other handle holds the file; that
                    // failure is caught and logged.
                    FileStream fileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, FlagFile.BufferSize, FileOptions.None);
                    try
                    {
                        // Passing true also flushes operating-system buffers to the device.
                        fileStream.Flush(true);
                    }
                    finally
                    {
                        if (fileStream != null)
                        {
                            ((IDisposable)fileStream).Dispose();
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncLock);
                    }
                }
            }
            catch (Exception ex)
            {
                object[] array = new object[2];
                array[0] = path;
                array[1] = ex;
                trace.TraceEvent(TraceEventType.Error, 0, "SetFlagfile {0} exception {1}", array);
            }
        }

        public void DeleteFlagFile(string path)
        {
            object syncLock = this.syncLock;
            bool lockTaken = false;
            try
            {
                try
                {
                    Monitor.Enter(syncLock, ref lockTaken);
                    // If the file disappears between this check and the open, the resulting
                    // exception is caught and logged.
                    if (File.Exists(path))
                    {
                        // Deletion happens when this handle is disposed, not at open.
                        FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None, FlagFile.BufferSize, FileOptions.DeleteOnClose);
                        try
                        {
                        }
                        finally
                        {
                            if (fileStream != null)
                            {
                                ((IDisposable)fileStream).Dispose();
                            }
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncLock);
                    }
                }
            }
            catch (Exception ex)
            {
                object[] array = new object[1];
                array[0] = ex;
                trace.TraceEvent(TraceEventType.Error, 0, "DeleteFlagfile exception {0}", array);
            }
        }
    }

    internal enum FlagState : int
    {
        Cleared = 0,
        Set = 1
    }
}
