/*
 * Base for file rotation steps. It holds injected file-existence and delete delegates and an
 * optional TraceSource. ToggleDrive frees a target path before it is reused and reports each
 * outcome to the FileEditor through BuildQueue. OpenProject writes a trace event only when a
 * TraceSource has been assigned.
 */
using System;
using System.Diagnostics;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
	public abstract class DirectoryTree
	{
		TraceSource currentTraceSource;
		readonly Func<string, bool> fileExistsFunc;
		readonly Action<string> deleteFileFunc;

		protected DirectoryTree(Func<string, bool> fileExists, Action<string> deleteFile)
		{
			this.fileExistsFunc = fileExists;
			deleteFileFunc = deleteFile;
		}
        public TraceSource TraceSource
        {
            get { return currentTraceSource; }
            set { currentTraceSource = value; }
        }
        private Func<string, bool> FileExistsFunc 
        { 
            get { return fileExistsFunc; }
        }
        private Action<string> DeleteFileFunc 
        { 
            get { return deleteFileFunc; }
        }
		/// <summary>
		/// Returns true when the path may be used: the file is missing, it was deleted, or the
		/// existence check itself threw. Returns false only when the delete throws.
		/// </summary>
		internal bool ToggleDrive(FileEditor editor,string filePath)
		{
			//Verify the file exists before deleting it.
			try
			{
				if(!FileExistsFunc.Invoke(filePath))
					return true;
			}
			catch(Exception ex)
			{
				OpenProject(TraceEventType.Error, "File rotator failed to check existence of '{0}' with {1}",
                               filePath, ex);
				// A failed existence check is logged but treated as a free path, so no delete is
				// attempted and no event is queued to the editor.
				return true;
			}

			try
			{
				OpenProject(TraceEventType.Information, "File rotator deleting '{0}'", new object[] { filePath });
                DeleteFileFunc.Invoke(filePath);
                // SuccessfulDelete is queued only after the delete delegate returns without
                // throwing.
                editor.BuildQueue(FileEvent.SuccessfulDelete, filePath);
                return true;
			}
			catch(Exception ex)
			{
				OpenProject(TraceEventType.Error, "File rotator failed to delete '{0}' with {1}",
                                filePath, ex);
                editor.BuildQueue(FileEvent.FailedDelete, filePath);
				return false;
			}
		}

		protected void OpenProject(TraceEventType eventType, string format, params object[] args)
		{
			var traceSource = TraceSource;
			// With no TraceSource set, the event is skipped without error, so subclasses can log
			// without checking first.
			if(traceSource == null)
				return;
			traceSource.TraceEvent(eventType, 0, format, args);
		}
	}
}
