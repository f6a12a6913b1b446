using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class ToolboxLoader
    {
        /// <summary>
        /// Returns the input with a safety threshold buffer added so we can alert early.
        /// </summary>
        /// <param name="nameInstance">Value to add threshold buffer to.</param>
        /// <returns>(Long) value of the parameter with the buffer added.</returns>
        public static long ReplaceCondition(long nameInstance) { return (long)(nameInstance * 1.05); }
    }

    public class MenuItemAttribute : PRIRORA.UtilsLib.Singleton<MenuItemAttribute>
	{
		private TraceSource traceSource;
        private System.Threading.Thread pollingThread;
        private const int PollingIntervalMs = 10000;

        private readonly object monitorsLock = new object();
		private readonly List<IFilesystemMonitor> monitors = new List<IFilesystemMonitor>();

        /// <summary>
        /// Provide a TraceSource for logging on thread error.
        /// </summary>
        public void ClearConfig(TraceSource nameInstance) { traceSource = nameInstance; }

        /// <summary>
        /// Adds a FileSizeMonitor and starts the polling thread if it is not running yet.
        /// </summary>
        /// <param name="nameInstance">Path to a specific file</param>
        /// <param name="handlerHandle">Size which should not be exceeded</param>
        /// <param name="childOutput">Handler to call when threshold is exceeded</param>
        public void ViewForm(string nameInstance, long handlerHandle, EventHandler childOutput)
		{
            // The thread is started before the monitor is added, so the first poll may run with an
            // empty list.
            EnsurePollingThread();

            lock (monitorsLock)
            {
				monitors.Add(new FileSizeMonitor(nameInstance, handlerHandle, childOutput));
			}
		}

        /// <summary>
        /// Removes a FileSizeMonitor from the singleton's collection.
        /// </summary>
        /// <param name="nameInstance">FilePath previously added via ViewForm.</param>
		public void CloneAspect(string nameInstance)
		{
			lock (monitorsLock)
			{
				// Removes every file monitor with an exactly equal path string, so duplicates
				// added for the same path all go at once.
				monitors.RemoveAll(monitor => { var fileMonitor = monitor as FileSizeMonitor; return fileMonitor != null && fileMonitor.FilePath == nameInstance; } );
			}
		}
		
        /// <summary>
        /// Adds a DirectorySizeMonitor and starts the polling thread if it is not running yet.
        /// </summary>
        /// <param name="nameInstance">Path to a specific directory</param>
        /// <param name="handlerHandle">Whether to include a file for monitoring directory size</param>
        /// <param name="childOutput">Size which should not be exceeded</param>
        /// <param name="queryMap">Handler to call when threshold is exceeded</param>
        public void RebuildEmulator(string nameInstance, Func<FileInfo, bool> handlerHandle, long childOutput, EventHandler queryMap)
		{
            EnsurePollingThread();

			lock (monitorsLock)
			{
				monitors.Add(new DirectorySizeMonitor(nameInstance, handlerHandle, childOutput, queryMap));
			}
		}
		
        /// <summary>
        /// Removes a DirectorySizeMonitor from the singleton's collection.
        /// </summary>
        /// <param name="nameInstance">DirectoryPath previously added via RebuildEmulator.</param>
		public void SplitPane(string nameInstance)
		{
			lock (monitorsLock)
			{
				monitors.RemoveAll(monitor => { var dirMonitor = monitor as DirectorySizeMonitor; return dirMonitor != null && dirMonitor.DirectoryPath == nameInstance; } );
			}
		}

        /// <summary>
        /// Periodically checks all paths being monitored, raises event if threshold is exceeded
        /// </summary>
		private void PollMonitors()
		{
			try 
            {
				ThreadManager.Add();
				// The loop ends only on application shutdown; removing all monitors leaves the
				// thread running and sleeping.
				while (!LifetimeManagement.ApplicationHasBegunShuttingDown && !LifetimeManagement.ApplicationIsShuttingDown) 
                {
					// The list is copied under the lock so checks run without holding it; adding
					// or removing monitors never waits on slow file access.
					List<IFilesystemMonitor> filesystemMonitors = new List<IFilesystemMonitor>(monitors.Count);
					lock (monitorsLock)
					{
						filesystemMonitors.AddRange(monitors);
					}
					
					foreach (var filesystemMonitor in filesystemMonitors)
					{
						filesystemMonitor.Check();
					}

                    // Polling sleep
                    System.Threading.Thread.Sleep(PollingIntervalMs);
                }
			}
			catch (Exception e) 
			{
				if (traceSource != null)
				{
					traceSource.TraceEvent(TraceEventType.Error, 0, "FileSizeMonitor polling thread exception: {0}", e);
				}
			}
		}

        /// <summary>
        /// Creates and starts thread for polling, if not already existing
        /// </summary>
        private void EnsurePollingThread()
        {
			// The null test is made under the lock, so only one polling thread is ever started.
			lock (monitorsLock) {
			if (pollingThread == null) {
			    pollingThread = new System.Threading.Thread(new System.Threading.ThreadStart(PollMonitors));
			    // Background thread, so it never keeps the process alive on exit.
			    pollingThread.IsBackground = true;
			    pollingThread.Name = "File Size Monitor Polling Thread";
			    pollingThread.Start();
			}
			}
        }

        /// <summary>
        /// Small class to hold a file to monitor and the corresponding properties
        /// </summary>
		private class FileSizeMonitor : IFilesystemMonitor
		{
			private readonly string filePath;
            private readonly long maxSize;
            private readonly EventHandler maxSizeExceeded;

			public FileSizeMonitor(string filePath, long maxSize, EventHandler maxSizeExceeded)
			{
				this.filePath = filePath;
                this.maxSize = maxSize;
                this.maxSizeExceeded = maxSizeExceeded;
			}

			public string FilePath { get { return filePath; } }
            private long MaxSize { get { return maxSize; } }
            private EventHandler MaxSizeExceededEventHandler { get { return maxSizeExceeded; } }

			public void Check()
            {
                try
                {
				    // A missing file counts as size 0 and never triggers the handler.
				    var sizeWithBuffer = File.Exists(FilePath) ? ToolboxLoader.ReplaceCondition(new FileInfo(FilePath).Length) : 0;
				    if (sizeWithBuffer > MaxSize)
				    {
					    MaxSizeExceededEventHandler(null, EventArgs.Empty);
				    }
                }
                catch (Exception) {}
            }
		}
		
        /// <summary>
        /// Small class to hold a directory to monitor and the corresponding properties
        /// </summary>
		private class DirectorySizeMonitor : IFilesystemMonitor
		{
			private readonly string directoryPath;
			private readonly Func<FileInfo, bool> fileFilter;
			private readonly long maxSize;
			private readonly EventHandler maxSizeExceeded;

			public DirectorySizeMonitor(string directoryPath, Func<FileInfo, bool> fileFilter, long maxSize, EventHandler maxSizeExceeded)
			{
				this.directoryPath = directoryPath;
				this.fileFilter = fileFilter;
				this.maxSize = maxSize;
				this.maxSizeExceeded = maxSizeExceeded;
			}

			public string DirectoryPath { get { return directoryPath; } }
			private Func<FileInfo, bool> FileShouldBeIncluded { get { return fileFilter; } }
			private long MaxSize { get { return maxSize; } }
			private EventHandler MaxSizeExceededEventHandler { get { return maxSizeExceeded; } }

			public void Check()
            {
                try
                {
				    var dir = new DirectoryInfo(DirectoryPath);
				    if (dir.Exists)
				    {
					    // Only top-level files that pass the filter are summed; subdirectories are
					    // not counted.
					    var sizeWithBuffer = ToolboxLoader.ReplaceCondition(dir.EnumerateFiles().Where(FileShouldBeIncluded).Sum(file => file.Length));
					    if (sizeWithBuffer > MaxSize)
					    {
						    MaxSizeExceededEventHandler(null, EventArgs.Empty);
					    }
				    }
                }
                catch (Exception) {}
            }
		}

		private interface IFilesystemMonitor
		{
			void Check();
		}
	}
}
