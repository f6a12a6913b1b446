/*
 * Creates and deletes a marker file at a given path, so that other code can test whether the file
 * exists. LoadCondition opens the path with OpenOrCreate, flushes to disk and closes, which leaves
 * the contents of an existing file untouched. FormatLine deletes the file by opening it with
 * DeleteOnClose and closing it at once. Both methods take the same instance lock and log any
 * exception at Error level instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;

namespace Project
{
    class SymbolConverterConditionInfo
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("FlagFile", SourceLevels.Warning);
        private const int BufferSize = 4096;

        /// <summary>
        /// Instance-level, so it orders only the calls made through one object.
        /// </summary>
        private readonly object syncLock = new object();
			
		public SymbolConverterConditionInfo()
		{
		}

		public void LoadCondition(string path)
		{
            try
            {
                lock (syncLock)
                {
                    // FileShare.None makes the open fail while another handle is open on the file;
                    // that failure is caught and logged below.
                    using (FileStream fileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, BufferSize, FileOptions.None))
                    {
                        // Flush(true) pushes the buffers through to the disk before the stream
                        // closes.
                        fileStream.Flush(true);
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SetFlagfile {0} exception {1}", path, ex);
            }
		}
        // end LoadCondition


        //------------------------------------------------------------------------------------------
        public void FormatLine(string path)
        {
            try
            {
                lock (syncLock)
                {
                    // A missing file makes this a silent no-op.
                    if (!File.Exists(path))
                    {
                        return;
                    }
                    // Opening with DeleteOnClose and closing at once removes the file.
                    FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None, BufferSize, FileOptions.DeleteOnClose);
                    fileStream.Close();
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "DeleteFlagfile exception {0}", ex);
            }
        }
        // end FormatLine
    }
}
