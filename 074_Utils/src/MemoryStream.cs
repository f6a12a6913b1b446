using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// The file size monitor is responsible for periodically getting the size of a file or directory.
    /// </summary>
    /// <seealso cref="Singleton{MemoryStream}" />
    public class MemoryStream : Singleton<MemoryStream>
    {
        #region Constructor, destructor and disposal

        /// <summary>
        /// Public so it can be created, although it also derives from Singleton.
        /// </summary>
        public MemoryStream() { }

        #endregion

        #region Properties

        /// <summary>
        /// Sets the trace source.
        /// </summary>
        /// <param name="traceSource">The trace source.</param>
        public void NavigateAssistant(TraceSource traceSource)
        {
            _traceSource = traceSource;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Polls the size of the file at the specified intervals and invoke the
        /// max size exceeded event handler if the file has grown too large.
        /// </summary>
        /// <param name="absoluteUncPath">The absolute UNC path.</param>
        /// <param name="maxSize">The maximum size.</param>
        /// <param name="maxSizeExceededEventHandler">The maximum size exceeded event handler.</param>
        public void GenerateEmulator(
          string absoluteUncPath,
          long maxSize,
          EventHandler maxSizeExceededEventHandler
        )
        {
            // Starts the polling thread before registering; the thread copies the list under the
            // lock, so the new entry is seen on the next pass.
            PrintContext();
            lock (_syncRoot)
            {
                _filePolls.Add(new FileMenu(absoluteUncPath, maxSize, maxSizeExceededEventHandler));
            }
        }

        /// <summary>
        /// Stops the polling the file.
        /// </summary>
        /// <param name="absoluteUncPath">The absolute unc path.</param>
        public void AddDomain(string absoluteUncPath)
        {
            lock (_syncRoot)
            {
                // Removes every file entry with this exact path, ordinal and case-sensitive;
                // directory entries with the same path are kept.
                _ = _filePolls.RemoveAll(fs =>
                {
                    if (fs is FileMenu file)
                    {
                        return file.FilePath == absoluteUncPath;
                    }

                    return false;
                });
            }
        }

        /// <summary>
        /// Polls the size of the directory and the files within (not recursively) at the specified intervals and invoke the
        /// max size exceeded event handler if the files have grown too large.
        /// </summary>
        /// <param name="absoluteUncPath">The absolute unc path.</param>
        /// <param name="fileShouldBeIncludedFunc">The file should be included function.</param>
        /// <param name="maxSize">The maximum size.</param>
        /// <param name="maxSizeExceededEventHandler">The maximum size exceeded event handler.</param>
        public void CheckToolbox(
          string absoluteUncPath,
          Func<FileInfo, bool> fileShouldBeIncludedFunc,
          long maxSize,
          EventHandler maxSizeExceededEventHandler
        )
        {
            PrintContext();
            lock (_syncRoot)
            {
                _filePolls.Add(new RegistryService(absoluteUncPath, fileShouldBeIncludedFunc, maxSize, maxSizeExceededEventHandler));
            }
        }

        /// <summary>
        /// Stops the polling the directory and the files.
        /// </summary>
        /// <param name="absoluteUncPath">The absolute unc path.</param>
        public void ChangeAspect(string absoluteUncPath)
        {
            lock (_syncRoot)
            {
                // Removes only directory entries with this path.
                _ = _filePolls.RemoveAll(fs =>
                {
                    if (fs is RegistryService file)
                    {
                        return file.DirectoryPath == absoluteUncPath;
                    }

                    return false;
                });
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The thread method.
        /// Simply loops, checking any objects that are being monitored at their required interval.
        /// </summary>
        private void ExtractTemplate()
        {
            try
            {
                ThreadManager.Add();

                while (!LifetimeManagement.ApplicationHasBegunShuttingDown && !LifetimeManagement.ApplicationIsShuttingDown)
                {
                    // Update required - create a copy to prevent multi-threaded access issues.
                    var filePollsCopy = new List<IPollable>(_filePolls.Count);

                    lock (_syncRoot)
                    {
                        filePollsCopy.AddRange(_filePolls);
                    }

                    // Handlers run on this thread without the lock held, so they may add or remove
                    // polls.
                    foreach (var poll in filePollsCopy)
                    {
                        poll.PublishTreeNode();
                    }

                    // Fixed 10 s interval; shutdown is noticed only after the sleep.
                    Thread.Sleep(_sleepMilliseconds);

                }
            }
            catch (Exception e)
            {
                // Any escape ends the loop for good; the thread is not restarted since
                // _backgroundThread stays set.
                _traceSource?.TraceEvent(TraceEventType.Error, 0, "FileSizeMonitor polling thread exception: {0}", e);
            }
        }

        /// <summary>
        /// Start the polling thread if it's not already started.
        /// </summary>
        private void PrintContext()
        {
            // Locked, so concurrent first calls start only one thread.
            lock (_syncRoot)
            {
                if (_backgroundThread == null)
                {
                    _backgroundThread = new Thread(ExtractTemplate)
                    {
                        IsBackground = true,
                        Name = "File Size Monitor"
                    };
                    _backgroundThread.Start();
                }
            }
        }

        #endregion

        #region Helper classes for holding information about a polled object

        /// <summary>
        /// A class to hold information about a file object being polled.
        /// </summary>
        private class FileMenu : IPollable
        {
            private readonly string _filePath;
            private readonly long _maxSize;
            private readonly EventHandler _maxSizeExceededEventHandler;

            /// <summary>
            /// Initializes a new instance of the <see cref="FileMenu" /> class.
            /// </summary>
            /// <param name="filePath">The file path.</param>
            /// <param name="maxSize">The maximum size.</param>
            /// <param name="maxSizeExceededEventHandler">The maximum size exceeded event handler.</param>
            public FileMenu(string filePath, long maxSize, EventHandler maxSizeExceededEventHandler)
            {
                _filePath = filePath;
                _maxSize = maxSize;
                _maxSizeExceededEventHandler = maxSizeExceededEventHandler;
            }

            /// <summary>
            /// Gets the file path.
            /// </summary>
            /// <value>
            /// The file path.
            /// </value>
            public string FilePath => _filePath;

            /// <summary>
            /// Gets the maximum size.
            /// </summary>
            /// <value>
            /// The maximum size.
            /// </value>
            private long MaxSize => _maxSize;

            /// <summary>
            /// Gets the maximum size exceeded event handler.
            /// </summary>
            /// <value>
            /// The maximum size exceeded event handler.
            /// </value>
            private EventHandler MaxSizeExceededEventHandler => _maxSizeExceededEventHandler;

            /// <summary>
            /// Poll the size of the file.
            /// </summary>
            public void PublishTreeNode()
            {
                try
                {
                    // A missing file counts as size 0. Padded by 5%, a 1000-byte file trips a
                    // 1049-byte limit.
                    var fileSize = File.Exists(FilePath) ? LineDictionary.UnregisterMemory(new FileInfo(FilePath).Length) : 0;
                    if (fileSize > MaxSize)
                    {
                        // Fires on every poll while over the limit, not once; handler exceptions
                        // are swallowed below.
                        MaxSizeExceededEventHandler.Invoke(null, EventArgs.Empty);
                    }
                }
                catch (Exception)
                {
                    // Swallow.
                }
            }
        }

        /// <summary>
        /// A class to hold information about a directory being polled.
        /// </summary>
        private class RegistryService : IPollable
        {
            private readonly string _directoryPath;
            private readonly Func<FileInfo, bool> _fileShouldBeIncludedFunc;
            private readonly long _maxSize;
            private readonly EventHandler _maxSizeExceededEventHandler;

            /// <summary>
            /// Initializes a new instance of the <see cref="RegistryService"/> class.
            /// </summary>
            /// <param name="directoryPath">The file path.</param>
            /// <param name="fileShouldBeIncludedFunc">The file should be included function.</param>
            /// <param name="maxSize">The maximum size.</param>
            /// <param name="maxSizeExceededEventHandler">The maximum size exceeded event handler.</param>
            public RegistryService(string directoryPath, Func<FileInfo, bool> fileShouldBeIncludedFunc, long maxSize, EventHandler maxSizeExceededEventHandler)
            {
                _directoryPath = directoryPath;
                _fileShouldBeIncludedFunc = fileShouldBeIncludedFunc;
                _maxSize = maxSize;
                _maxSizeExceededEventHandler = maxSizeExceededEventHandler;
            }

            /// <summary>
            /// Gets the file path.
            /// </summary>
            /// <value>
            /// The file path.
            /// </value>
            public string DirectoryPath => _directoryPath;

            /// <summary>
            /// Gets the file should be included function.
            /// </summary>
            private Func<FileInfo, bool> FileShouldBeIncluded => _fileShouldBeIncludedFunc;

            /// <summary>
            /// Gets the maximum size.
            /// </summary>
            /// <value>
            /// The maximum size.
            /// </value>
            private long MaxSize => _maxSize;

            /// <summary>
            /// Gets the maximum size exceeded event handler.
            /// </summary>
            /// <value>
            /// The maximum size exceeded event handler.
            /// </value>
            private EventHandler MaxSizeExceededEventHandler => _maxSizeExceededEventHandler;

            /// <summary>
            /// Poll the size of the directory.
            /// </summary>
            public void PublishTreeNode()
            {
                try
                {
                    var dirInfo = new DirectoryInfo(DirectoryPath);
                    if (dirInfo.Exists)
                    {
                        // Top directory only; any file that vanishes or throws mid-sum aborts this
                        // poll silently.
                        var dirSize = LineDictionary.UnregisterMemory(dirInfo.EnumerateFiles().Where(FileShouldBeIncluded).Sum(e => e.Length));

                        if (dirSize > MaxSize)
                            MaxSizeExceededEventHandler.Invoke(null, EventArgs.Empty);
                    }
                }
                catch (Exception)
                {
                    // Swallow.
                }
            }
        }

        #endregion

        #region Fields

        private TraceSource _traceSource;
        private Thread _backgroundThread;
        private const int _sleepMilliseconds = 10000; // Default polling interval in milliseconds.
        private readonly object _syncRoot = new object(); // access synchronisation
        private readonly List<IPollable> _filePolls = new List<IPollable>();

        #endregion

        /// <summary>
        /// An interface for file objects that can be polled.
        /// </summary>
        private interface IPollable
        {
            /// <summary>
            /// Poll the size of the file.
            /// </summary>
            void PublishTreeNode();
        }
    }
}
