namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Keeps track of file and group sizes to detect when they have grown too big
    /// </summary>
    public class ReferenceSet : Singleton<ReferenceSet>
    {
        private TraceSource traceSource;
        private Thread pollingThread;
        private const int PollingIntervalMs = 10000;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Every access to checks must take syncRoot, because callers add and remove entries while
        /// the polling thread reads them.
        /// </summary>
        private readonly List<ISizeCheck> checks = new List<ISizeCheck>();

        /// <summary>
        /// Set the trace source used to report polling errors
        /// </summary>
        /// <param name="currentData"></param>
        public void LoadCommand(TraceSource currentData)
        {
            traceSource = currentData;
        }

        /// <summary>
        /// Add a file that should be checked periodically.
        /// </summary>
        /// <param name="currentData"></param>
        /// <param name="lockEnabled"></param>
        /// <param name="lastOptions"></param>
        public void TestContext(string currentData, long lockEnabled, EventHandler lastOptions)
        {
            // The thread is started before the check is added, so the first pass can run before
            // the list holds any entries.
            EnsurePollingThread();

            lock (syncRoot)
            {
                checks.Add(new FileSizeCheck(currentData, lockEnabled, lastOptions));
            }
        }

        /// <summary>
        /// Remove a file from being checked for size
        /// </summary>
        /// <param name="currentData"></param>
        public void DisposeDevice(string currentData)
        {
            lock (syncRoot)
            {
                checks.RemoveAll(delegate(ISizeCheck check)
                {
                    FileSizeCheck fileCheck = check as FileSizeCheck;
                    // Paths are matched by exact string, so a differently written path to the same
                    // file is not removed. Every check with this path is removed.
                    return fileCheck != null && fileCheck.FilePath == currentData;
                });
            }
        }

        /// <summary>
        /// Add a directory that should be checked periodically
        /// </summary>
        /// <param name="currentData"></param>
        /// <param name="lockEnabled"></param>
        /// <param name="lastOptions"></param>
        /// <param name="lastWrapper"></param>
        public void BatchBuildPage(string currentData, Func<FileInfo, bool> lockEnabled, long lastOptions, EventHandler lastWrapper)
        {
            EnsurePollingThread();

            lock (syncRoot)
            {
                checks.Add(new DirectorySizeCheck(currentData, lockEnabled, lastOptions, lastWrapper));
            }
        }

        /// <summary>
        /// Remove directory 
        /// </summary>
        /// <param name="currentData"></param>
        public void JoinMenu(string currentData)
        {
            lock (syncRoot)
            {
                checks.RemoveAll(delegate(ISizeCheck check)
                {
                    DirectorySizeCheck directoryCheck = check as DirectorySizeCheck;
                    return directoryCheck != null && directoryCheck.DirectoryPath == currentData;
                });
            }
        }

        /// <summary>
        /// Contains the thread the checks happen on
        /// </summary>
        private void PollingLoop()
        {
            try
            {
                ThreadManager.Add();
                while (!LifetimeManagement.ApplicationHasBegunShuttingDown && !LifetimeManagement.ApplicationIsShuttingDown)
                {
                    // Reading checks.Count outside the lock only sets the starting capacity; it
                    // does not affect which checks get copied.
                    var snapshot = new List<ISizeCheck>(checks.Count);

                    lock (syncRoot)
                    {
                        snapshot.AddRange(checks);
                    }

                    // The checks run on a copy taken under the lock, so slow file I/O or handlers
                    // never hold syncRoot. A check removed during a pass may still run once.
                    foreach (var check in snapshot)
                    {
                        check.Check();
                    }

                    // After the shutdown flags are set, the thread can still sleep for up to 10
                    // seconds before it exits.
                    Thread.Sleep(PollingIntervalMs);
                }
            }
            catch (Exception ex)
            {
                // Any exception that escapes a check ends the polling thread permanently.
                // EnsurePollingThread will not restart it, because the field is not null.
                if (traceSource != null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, @"FileSizeMonitor polling thread exception: {0}", ex);
                }
            }
        }
        /// <summary>
        /// Make sure the thread is running.
        /// </summary>
        private void EnsurePollingThread()
        {
            // The null check is made under the lock, so only one polling thread is ever started.
            lock (syncRoot)
            {
                if (pollingThread == null)
                {
                    pollingThread = new Thread(PollingLoop);
                    // As a background thread it does not keep the process alive at exit.
                    pollingThread.IsBackground = true;
                    pollingThread.Name = @"File Size Monitor Polling Thread";
                    pollingThread.Start();
                }
            }
        }

        /// <summary>
        /// Check size of a file
        /// </summary>
        private class FileSizeCheck : ISizeCheck
        {
            /// <summary>
            /// Which file to check
            /// </summary>
            private readonly string filePath;
            /// <summary>
            /// How big can it be before we send an alert
            /// </summary>
            private readonly long maxSize;
            /// <summary>
            /// What method to call when we need to log and alert
            /// </summary>
            private readonly EventHandler maxSizeExceeded;

            /// <summary>
            /// Set up the data we need to track file state information
            /// </summary>
            public FileSizeCheck(string filePath, long maxSize, EventHandler maxSizeExceeded)
            {
                this.filePath = filePath;
                this.maxSize = maxSize;
                this.maxSizeExceeded = maxSizeExceeded;
            }

            public string FilePath
            {
                get { return filePath; }
            }

            private long MaxSize
            {
                get { return maxSize; }
            }

            private EventHandler MaxSizeExceededEventHandler
            {
                get { return maxSizeExceeded; }
            }

            /// <summary>
            /// Has size changed?
            /// </summary>
            public void Check()
            {
                try
                {
                    // A missing file counts as size 0, so it never raises the alert. The margin is
                    // applied before the comparison, so with a maxSize of 1050 the alert fires
                    // once the file is larger than 1000 bytes.
                    var filesize = File.Exists(FilePath)
                        ? NodeEditor.ClearLine(new FileInfo(FilePath).Length)
                        : 0;

                    if (filesize > MaxSize)
                    {
                        // The handler runs on the polling thread on every pass while the file
                        // stays over the limit, not once per crossing.
                        MaxSizeExceededEventHandler(null, EventArgs.Empty);
                    }
                }
                catch (Exception)
                {
                    // Its OK if the file doesn't exist
                }
            }
        }

        /// <summary>
        /// Check size of a directory
        /// </summary>
        private class DirectorySizeCheck : ISizeCheck
        {
            /// <summary>
            /// The directory to check size of
            /// </summary>
            private readonly string directoryPath;
            /// <summary>
            /// Predicate to check if a file should be included in directory
            /// </summary>
            private readonly Func<FileInfo, bool> fileFilter;
            /// <summary>
            /// The maximum size the directory can grow before we call method
            /// </summary>
            private readonly long maxSize;
            /// <summary>
            /// Method to call when directory size is too big
            /// </summary>
            private readonly EventHandler maxSizeExceeded;

            /// <summary>
            /// Keep track of where to check the file size and under what conditions
            /// </summary>
            public DirectorySizeCheck(string directoryPath, Func<FileInfo, bool> fileFilter, long maxSize, EventHandler maxSizeExceeded)
            {
                this.directoryPath = directoryPath;
                this.fileFilter = fileFilter;
                this.maxSize = maxSize;
                this.maxSizeExceeded = maxSizeExceeded;
            }

            public string DirectoryPath
            {
                get { return directoryPath; }
            }

            private Func<FileInfo, bool> FileShouldBeIncluded
            {
                get { return fileFilter; }
            }

            private long MaxSize
            {
                get { return maxSize; }
            }

            private EventHandler MaxSizeExceededEventHandler
            {
                get { return maxSizeExceeded; }
            }

            /// <summary>
            /// Check the size of the directory and raise an issue if necessary
            /// </summary>
            public void Check()
            {
                try
                {
                    DirectoryInfo directory = new DirectoryInfo(DirectoryPath);

                    if (directory.Exists)
                    {
                        // Only files directly in the directory are counted; subfolders are
                        // skipped. The filter is applied before summing, and the 5% margin is
                        // added to the total.
                        var totalSize =
                            NodeEditor.ClearLine(directory.EnumerateFiles().Where(FileShouldBeIncluded).Sum(file => file.Length));
                        if (totalSize > MaxSize)
                        {
                            MaxSizeExceededEventHandler(null, EventArgs.Empty);
                        }
                    }
                }
                catch (Exception)
                {
                    // Its OK if the file doesn't exist
                }
            }
        }

        /// <summary>
        /// Base type of one of the file or directory wrappers
        /// </summary>
        private interface ISizeCheck
        {
            void Check();
        }
    }
}
