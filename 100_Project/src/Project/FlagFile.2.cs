using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;

namespace Project
{
    class FlagFile
    {
        /// <summary>
        /// This class sets and deletes a flag file.
        /// </summary>

        private const int bufferSize = 0x1000; 
        /// <summary>
        /// One lock per instance, so set and delete calls on this object never overlap; other
        /// instances are not covered.
        /// </summary>
        private readonly object fileLock = new object();

        public FlagFile()
        {
        }

        static readonly SeverityTraceSource trace = new SeverityTraceSource("FlagFile", SourceLevels.Warning);

        /// <summary>
        /// Sets the flag file.  Creates it if it is not present.
        /// </summary>
        public void SetFlagFile(string path)
        {
            try
            {
                lock (fileLock)
                {
                    // OpenOrCreate leaves an existing flag file's contents untouched; only its
                    // presence matters to readers of the flag.
                    using (var fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, bufferSize, FileOptions.None))
                    {
                        // Flush(true) forces the new file entry through to the disk before
                        // returning, so the flag survives a power loss right after it is set.
                        fs.Flush(true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are traced, not thrown, so a caller cannot tell whether the flag was
                // set.
                FlagFile.trace.TraceEvent(TraceEventType.Error, 0, "SetFlagfile {0} exception {1}", path, ex);
            }
        }


        /// <summary>
        /// Deletes the flag file if it exists.
        /// </summary>
        public void DeleteFlagFile(string path)
        {
            try
            {
                lock (fileLock)
                {
                    // A file deleted between this check and the open below raises an exception
                    // that is traced and swallowed.
                    if (!File.Exists(path))
                    {
                        return;
                    }
                    // FileShare.None makes the open fail while another handle is open, and the
                    // catch below then leaves the file in place.
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.DeleteOnClose))
                    {
                        // nothing to do as the auto delete (FileOptions.DeleteOnClose) deletes the file when it is closed.
                    }
                }
            }
            catch (Exception ex)
            {
                FlagFile.trace.TraceEvent(TraceEventType.Error, 0, "DeleteFlagfile exception {0}", ex);
            }
        }

    }
}
