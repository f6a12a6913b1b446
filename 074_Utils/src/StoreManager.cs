/*
 * Runs a single background thread that, every ten seconds, checks the size of each registered file
 * or set of directory files and invokes the caller's handler when a limit is exceeded. The
 * registration methods add watchers to a shared list under _lock and start the thread on first
 * use, and the removal methods drop watchers by exact path string. The thread works on a copy of
 * the list, so changes made during a check take effect on the next pass, and it stops once
 * LifetimeManagement reports that shutdown has begun.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    public class StoreManager : Singleton<StoreManager>
    {
        private TraceSource _tracer;

        /// <summary>
        /// Setting a tracer is optional; without one, an exception that ends the polling thread
        /// goes unreported.
        /// </summary>
        public void ShowTeltanex(TraceSource tracer)
        {
            _tracer = tracer;
        }
        public void GenerateStore(string fileToWatch, long maximumFileSize, EventHandler onFileGrewTooBig)
        {
            // The thread is started before the watcher is added, so the first pass may miss the
            // new watcher and pick it up one interval later.
            SetupWatchBackgroundThreadIfNecessary();

            lock (_lock)
            {
                _registeredWatchers.Add(new FileSizeWatcher(fileToWatch, maximumFileSize, onFileGrewTooBig));
            }
        }
        public void ViewMemory(string fileToWatch)
        {
            lock (_lock)
            {
                // Removes every file watcher whose path equals fileToWatch by ordinal,
                // case-sensitive comparison, so the same file registered under a differently
                // written path stays registered; directory watchers are never touched.
                _registeredWatchers.RemoveAll(watcher =>
                                                  {
                                                      var watcherValue = watcher as FileSizeWatcher;
                                                      return watcherValue != null && watcherValue.GetFileName() == fileToWatch;
                                                  });
            }
        }

        public void IncreaseBitmap(string directoryToWatch, string fileFilter, long maximumFileSize, EventHandler onFileGrewTooBig)
        {
            SetupWatchBackgroundThreadIfNecessary();

            lock (_lock)
            {
                _registeredWatchers.Add(new DirectorySizeWatcher(directoryToWatch, fileFilter, maximumFileSize, onFileGrewTooBig));
            }
        }
        public void NavigateAddin(string directoryToWatch)
        {
            lock (_lock)
            {
                // Follows the same rule as ViewMemory, but for directory watchers only.
                _registeredWatchers.RemoveAll(watcher =>
                                                  {
                                                      var watcherValue = watcher as DirectorySizeWatcher;
                                                      return watcherValue != null && watcherValue.GetDirectoryName() == directoryToWatch;
                                                  });
            }
        }

        /// <summary>
        /// Milliseconds between polling passes.
        /// </summary>
        private const int WatchPollingInterval = 10000;

        private readonly object _lock = new object();
        private readonly List<IFileSizeWatcher> _registeredWatchers = new List<IFileSizeWatcher>();
        private Thread _fileSizeMonitorThread;

        private void BackgroundPoll()
        {
            try
            {
                ThreadManager.Add();

                // The flags are checked once per pass, so the thread can take up to one polling
                // interval to notice shutdown.
                while (!LifetimeManagement.ApplicationHasBegunShuttingDown && !LifetimeManagement.ApplicationIsShuttingDown)
                {
                    // The count read outside the lock only sizes the copy. The copy itself is
                    // taken under the lock, so the checks and handlers run without holding it and
                    // other threads can register or remove watchers meanwhile.
                    var registeredWatchersCopy = new List<IFileSizeWatcher>(_registeredWatchers.Count);
                    lock (_lock)
                    {
                        registeredWatchersCopy.AddRange(_registeredWatchers);
                    }

                    foreach (var watcher in registeredWatchersCopy)
                    {
                        // CheckSize swallows its own exceptions, so one failing watcher does not
                        // stop the others.
                        watcher.CheckSize();
                    }

                    Thread.Sleep(WatchPollingInterval);
                }
            }
            catch (Exception exception)
            {
                // This is reached only by exceptions raised outside CheckSize; the thread then
                // ends and, since _fileSizeMonitorThread stays set, it is not started again.
                if (_tracer != null)
                {
                    _tracer.TraceEvent(TraceEventType.Error, 0, "FileSizeMonitor polling thread exception: {0}",
                                       exception);
                }
            }
        }

        /// <summary>
        /// The null check is made under the lock, so only one polling thread is ever started.
        /// </summary>
        private void SetupWatchBackgroundThreadIfNecessary()
        {
            lock (_lock)
            {
                if (_fileSizeMonitorThread == null)
                {
                    // It is a background thread, so it does not keep the process alive.
                    _fileSizeMonitorThread = new Thread(BackgroundPoll)
                    {
                        IsBackground = true,
                        Name = "File Size Monitor"
                    };

                    _fileSizeMonitorThread.Start();
                }
            }
        }

        private class FileSizeWatcher : IFileSizeWatcher
        {
            private readonly string _fileName;
            private readonly long _maxSize;
            private readonly EventHandler _onFileGrewTooBigDelegate;

            public FileSizeWatcher(string fileName, long maxSize, EventHandler onFileGrewTooBigDelegate)
            {
                _fileName = fileName;
                _maxSize = maxSize;
                _onFileGrewTooBigDelegate = onFileGrewTooBigDelegate;
            }

            #region Implementation of IFileSizeWatcher

            public string GetFileName()
            {
                return _fileName;
            }

            public long GetMaximumFileSize()
            {
                return _maxSize;
            }

            public EventHandler GetOnFileGrewTooBigHandler()
            {
                return _onFileGrewTooBigDelegate;
            }

            public void CheckSize()
            {
                try
                {
                    // A missing file counts as size 0, so it never exceeds a non-negative limit;
                    // the length is passed through VectorProvider.RemoveImage before the
                    // comparison.
                    long fileSize = File.Exists(GetFileName())
                                        ? VectorProvider.RemoveImage(new FileInfo(GetFileName()).Length)
                                        : 0L;

                    // The comparison is strict and repeats on every pass, so a file that stays
                    // above the limit triggers the handler every ten seconds.
                    if (fileSize > GetMaximumFileSize())
                    {
                        GetOnFileGrewTooBigHandler().Invoke(null, EventArgs.Empty);
                    }
                }
                catch (Exception)
                {
                }
            }

            #endregion
        }

        private class DirectorySizeWatcher : IFileSizeWatcher
        {
            private readonly string _dirName;
            private readonly string _fileFilter;
            private readonly long _maxSize;
            private readonly EventHandler _onFileGrewTooBigDelegate;

            public DirectorySizeWatcher(string directoryName, string fileFilter, long maxSize, EventHandler onFileGrewTooBigDelegate)
            {
                _dirName = directoryName;
                _fileFilter = fileFilter;
                _maxSize = maxSize;
                _onFileGrewTooBigDelegate = onFileGrewTooBigDelegate;
            }

            #region Implementation of IFileSizeWatcher

            public string GetDirectoryName()
            {
                return _dirName;
            }

            public string GetFileFilter()
            {
                return _fileFilter;
            }

            public long GetMaximumFileSize()
            {
                return _maxSize;
            }

            public EventHandler GetOnFileGrewTooBigHandler()
            {
                return _onFileGrewTooBigDelegate;
            }

            public void CheckSize()
            {
                try
                {
                    var dirInfo = new DirectoryInfo(GetDirectoryName());

                    // A missing directory triggers nothing.
                    if (dirInfo.Exists)
                    {
                        // EnumerateFiles with a pattern only looks at the top directory; for
                        // example, files of 600 and 500 bytes against a 1000-byte limit sum to
                        // 1100 and trigger the handler.
                        long dirSize = VectorProvider.RemoveImage(dirInfo.EnumerateFiles(GetFileFilter()).Sum(file => file.Length));

                        if (dirSize > GetMaximumFileSize())
                        {
                            GetOnFileGrewTooBigHandler().Invoke(null, EventArgs.Empty);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            #endregion
        }

        /// <summary>
        /// A simple private interface definition to abstract the various file size watcher patterns
        /// </summary>
        private interface IFileSizeWatcher
        {
            /// <summary>
            /// Only the size check is shared; the name getters live on the concrete classes, which
            /// is why removal casts with as.
            /// </summary>
            void CheckSize();
        }
    }
}
