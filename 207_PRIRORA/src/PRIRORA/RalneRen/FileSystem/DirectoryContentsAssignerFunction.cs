/*
 * Publishes the contents of a single directory, without its subdirectories, as a list of file
 * system entries sent to displays, and refreshes that list whenever the watcher reports a change.
 * The constructor routes every watcher event, errors included, to one rescan routine. Callers may
 * set a name filter, then set the directory path, which enables events and sends the first
 * snapshot. Each rescan lists the whole directory under a lock. Values passed to Input are
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.FileAssignerArgs.Display;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Options;

namespace PRIRORA.RalneRen.FileSystem
{
    public class DirectoryContentsAssignerFunction : DisableableAssignerFunction, IDisposable
	{
        private static SeverityTraceSource _traceSource = new SeverityTraceSource("DirectoryContentsAssignerFunction", SourceLevels.Warning);
        /// <summary>
        /// The default reacts to names, attributes and creation time but not to size or last write,
        /// so edits that change only a file's contents trigger no rescan.
        /// </summary>
        private const NotifyFilters DirectoryWatchNotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.CreationTime;
		private readonly FileSystemWatcher _watcher;
        private readonly object _syncObject = new object();


		public DirectoryContentsAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, NotifyFilters? customNotifyFilters = null)
			: base(name, regularity, regular, index,
			    DisplayAs.DisplayAsStringList, new FileSystemEntryListValueEventArgs(), InputValidity.InputValidUnknown, OutputValidity.OutputValidUnknown, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
			_watcher = new FileSystemWatcher
			{
				IncludeSubdirectories = false,
                NotifyFilter = customNotifyFilters ?? DirectoryWatchNotifyFilter
			};

            _watcher.Changed += FileSystemWatcherOnChanged;
            _watcher.Created += FileSystemWatcherOnChanged;
            _watcher.Deleted += FileSystemWatcherOnChanged;
            _watcher.Renamed += FileSystemWatcherOnChanged;
            _watcher.Error += FileSystemWatcherOnError;
        }

        /// <summary>
        /// The filter only limits which changes raise events; the rescan below still lists every
        /// entry in the directory.
        /// </summary>
        public void SetNameFilter(string nameFilterString)
		{
			_watcher.Filter = nameFilterString;
		}



        public void SetParentDirectoryPath(string dirPath)
		{
			_watcher.Path = dirPath;
			// Events start only after a path is set, and the immediate rescan sends the current
			// contents so displays need not wait for the first change.
			_watcher.EnableRaisingEvents = true;
			UpdateAndSendFileDetails();
		}

        private void FileSystemWatcherOnError(object sender, ErrorEventArgs e)
        {
			// A watcher error can mean events were lost, so a full rescan brings the sent list
			// back in line with the directory.
			_traceSource.TraceEvent(TraceEventType.Warning, 0, $"FileSystemWatcherOnError: encountered a monitoring error: {e.GetException()}");
			UpdateAndSendFileDetails();
        }

        private void FileSystemWatcherOnChanged(object sender, FileSystemEventArgs e)
        {
			UpdateAndSendFileDetails();
        }

        private void UpdateAndSendFileDetails()
        {
			_traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateAndSendFileDetails Starting...");
            try
            {
                ThreadManager.AddAndSetDebugName("DirectoryContentsAssignerFunction.UpdateAndSendFileDetails");

                // Watcher events can arrive on different threads at once; the lock keeps each
                // enumerate-and-send together so lists are built and sent one at a time.
                lock (_syncObject)
                {
                    var filesDetails = new List<FileSystemEntry>();

					var directoryInfo = new DirectoryInfo(_watcher.Path);
                    foreach (FileSystemInfo fileSystemInfo in directoryInfo.EnumerateFileSystemInfos())
                    {
                        var fileSystemEntry = new FileSystemEntry(fileSystemInfo.FullName, fileSystemInfo.Attributes);
						_traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateAndSendFileDetails Adding " + fileSystemEntry.Path + " (" + (fileSystemEntry.IsDirectory ? "D" : "F") + ")");

						filesDetails.Add(fileSystemEntry);
                    }

                    //Update value and display:
                    SendToDisplays(new FileSystemEntryListValueEventArgs(filesDetails));
                }
            }
            catch (Exception ex)
            {
				// Failures such as a missing or inaccessible directory are only logged, and the
				// previously sent list is left in place.
				_traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateAndSendFileDetails Exception : {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }


        protected override void Input(ValueEventArgs e)
		{
        }

		public void Dispose()
		{
            Dispose(true);
			GC.SuppressFinalize(this);
		}

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) 
            {
                // Disposing the watcher stops further events and rescans.
                _watcher?.Dispose();
            }
        }
	}
}
