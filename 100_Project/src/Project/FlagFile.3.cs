/*
 * Creates and removes marker files on disk, logging any exception at Error level instead of
 * throwing. Setting opens or creates the file exclusively and flushes it to disk. Deleting opens
 * an existing file with delete-on-close, so closing the handle removes it.
 */
namespace Project
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using PRIRORA.Severity;

	internal class FlagFile
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("FlagFile", SourceLevels.Warning);
		private const int BufferSize = 4096;
		/// <summary>
		/// Held per instance, so it serializes calls only on the same FlagFile object.
		/// </summary>
		private readonly object fileLock = new object();

		public void SetFlagFile(string path) {
			try {
				lock (fileLock) {
					// Existing content is left untouched; FileShare.None makes the open fail if
					// another handle is open, and that failure is logged.
					var fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, BufferSize, FileOptions.None);
					using (fs) {
						fs.Flush(true);
					}
				}
			}
			catch (Exception ex) {
				((TraceSource)FlagFile.trace).TraceEvent(TraceEventType.Error, 0, "SetFlagfile {0} exception {1}", new object[] { path, ex});
			}
		}

		public void DeleteFlagFile(string path) {
			try {
				lock (fileLock) {
					// If the file vanishes before the open below, the resulting exception is
					// caught and logged.
					if (!File.Exists(path)) {
						return;
					}
					// We open the file only to immediately delete it.
					var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None, BufferSize, FileOptions.DeleteOnClose);
					// Disposing closes the handle, which triggers the deletion.
					using (fs) { }
				}
			}
			catch (Exception ex) {
				((TraceSource)FlagFile.trace).TraceEvent(TraceEventType.Error, 0, "DeleteFlagfile exception {0}", new object[] { ex });
			}
		}
	}
}
