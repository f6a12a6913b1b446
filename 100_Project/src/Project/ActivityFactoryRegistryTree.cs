/*
 * Creates and removes an empty marker file at a given path. Both operations run under one lock per
 * instance, and any failure is logged as a warning instead of thrown.
 */
using System;
using System.IO;

namespace Project
{
    class ActivityFactoryRegistryTree
    {
        const int BufferSize = 4096;
        private readonly object syncRoot = new object();
        private static readonly PRIRORA.Severity.SeverityTraceSource trace =
        new PRIRORA.Severity.SeverityTraceSource("FlagFile", System.Diagnostics.SourceLevels.Warning, true, false);
        public ActivityFactoryRegistryTree()
        { }

        public void JoinAspect(string path)
        {
            try
            {
                lock (syncRoot)
                {
                    // OpenOrCreate keeps any existing contents, so the file is only created or
                    // opened, never written. Flush(true) pushes it through to disk before the
                    // handle closes.
                    using (var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, BufferSize, FileOptions.None))
                    {
                        stream.Flush(true);
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "SetFlagfile {0} exception {1}", path, ex);
            }
        }
        public void UnregisterEditor(string path)
        {
            try
            {
                lock (syncRoot)
                {
                    // A missing file counts as already removed and returns without logging.
                    if (!File.Exists(path))
                        return;

                    // DeleteOnClose removes the file when the empty using block disposes the
                    // stream. FileShare.None makes the open fail, and the failure be logged, while
                    // another handle holds the file.
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None, BufferSize, FileOptions.DeleteOnClose))
                    { }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "DeleteFlagfile exception {0}", ex);
            }
        }
    }
}
