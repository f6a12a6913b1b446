using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;

namespace Project
{
	/// <summary>
	/// System for indicating that there is a file to generate build files for web browser.
	/// </summary>
	internal class AssistantEventArgsDatabaseEditor
	{
		/// <summary>
		/// The buffer is 4096 bytes, the FileStream default, written in hex.
		/// </summary>
		private const int BufferSize = 0x1000;

		private readonly object flagLock = new object();

		public AssistantEventArgsDatabaseEditor()
		{
		}

		private static readonly SeverityTraceSource log = 
			new SeverityTraceSource("FlagFile", SourceLevels.Warning);

		/// <summary>
		/// Create the empty flag file.
		/// </summary>
		/// <param Name="path"></param>
		public void InsertXmlFile(string path)
		{
			try
			{
				// lock because delete of existing flag file may happen on another thread
				lock (flagLock)
				{
					// OpenOrCreate leaves a flag file that already exists untouched; only its
					// existence matters. FileShare.None makes this fail if another handle holds
					// the file, and the error is logged, not thrown.
					using (FileStream flagFile = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, BufferSize, FileOptions.None))
					{
						// Flush(true) pushes the file to disk so the flag survives a crash
						// straight after.
						flagFile.Flush(true);
					}
				}
			}
			catch(Exception ex)
			{
				log.TraceEvent(TraceEventType.Error, 0, "SetFlagfile {0} exception {1}", path, ex);
			}
		}

		/// <summary>
		/// Delete the flag file, which is created when we want the projects system to generate files for the
		/// web service
		/// </summary>
		/// <param Name="path"></param>
		public void BatchBuildMemory(string path)
		{
			try
			{
				// lock because this might happen on a background thread
				lock (flagLock)
				{
					if (!File.Exists(path))
					{
						return;		// nothing to delete - flag is not set
					}

					// hold this file open until we can get an exclusive lock on it, 
					// which indicates it's no longer open for writing somewhere. 
					// Then close it and delete it.
					using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None,
						BufferSize, FileOptions.DeleteOnClose)) { }
				}
			}
			catch(Exception ex)
			{
				log.TraceEvent(TraceEventType.Error, 0, "DeleteFlagfile exception {0}", ex);
			}
		}
	}
}
