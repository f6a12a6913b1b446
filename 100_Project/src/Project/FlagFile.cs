using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;

namespace Project
{
  class FlagFile
  {
    private const int BufferSize = 4096;

    // need an object to lock in order to ensure thread safety when needed
    private readonly object fileLock = new object();

    private static readonly SeverityTraceSource trace =
        new SeverityTraceSource("FlagFile", SourceLevels.Warning);
    public void SetFlagFile(string path)
    {
      try
      {
        // The lock only serializes callers on this instance; other processes are not blocked.
        lock (fileLock)
        {
            // OpenOrCreate with FileShare.None creates an empty flag file if missing and leaves
            // existing contents untouched.
            using (FileStream fileToReset = new FileStream(path, FileMode.OpenOrCreate,
              FileAccess.ReadWrite, FileShare.None, BufferSize, FileOptions.None))
            {
              // create the file if needed and flush it to disk
              fileToReset.Flush(true);
            }
        }
      }
      catch (Exception e)
      {
        // Failures are logged, not rethrown, so callers never see an exception.
        trace.TraceEvent(TraceEventType.Error, 0, "SetFlagfile {0} exception {1}", path, e);
      }
    }

    public void DeleteFlagFile(string path)
    {
      try
      {
        lock (fileLock)
        {
          // Ignore it if file doesn't exist.
          if (!File.Exists(path)) return;

          // DeleteOnClose removes the file when this stream is disposed; FileShare.None makes the
          // open fail if another handle holds the file.
          using (new FileStream(path, FileMode.Open, FileAccess.Read,
            FileShare.None, BufferSize, FileOptions.DeleteOnClose))
          {
          }
        }
      }
      catch (Exception e)
      {
        trace.TraceEvent(TraceEventType.Error, 0, "DeleteFlagfile exception {0}", e);
      }
    }
  }
}
