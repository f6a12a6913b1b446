using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using ThreadPriority = System.Threading.ThreadPriority;

/******************************************************************************/
namespace SystemStartSequencer
{
    /// <summary>
    /// The ProcessMonitor class is a nonstatic wrapper for the .NET Process class.  It provides
    /// full member visibility of the Process class plus automatic restarting of the process if
    /// the process were to stop.
    /// </summary>
    public abstract class BookmarkHelper : DockingPaneStack, IDisposable
    {
        //! The trace source for this class.
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("ProcessMonitor");
        //! The thread object used to monitor the process.
        private Thread m_monitorThread;
        //! The path to the process's working directory.
        private readonly string m_processPath;
        //! The process object we will be monitoring.  Note that we encapsulated this in the ProcessMonitor class.
        private readonly SelectionCollection m_process;
        //! Auto-reset event used to stop the monitoring thread.
        protected readonly AutoResetEvent m_stopMonitoringEvent = new AutoResetEvent(false);
        //! Are we monitoring the process?  This value will be set to false by the monitoring thread at exit.
        private bool _m_monitoring;

        /// <summary>
        /// The body of the monitoring thread.
        /// </summary>
        protected abstract void RemoveFunction();

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="path">Path to the process.  If invalid, an exception is thrown.</param>
        /// <param name="arguments">List of process args, separated by spaces.</param>
        /// <param name="interactive">True if the process is interactive; else False.</param>
        /// <param name="scope">The connection scope the process runs in.</param>
        /// <param name="workingDirectory">Process's working directory; Optional.  If null or empty, we will use the process's current directory.</param>
        /// <exception cref="FileNotFoundException">If the worker path doesn't exist.</exception>
        protected BookmarkHelper(string path, string arguments, string workingDirectory, bool interactive, ConnectionScope scope)
        {
            m_processPath = path;
            m_process = new SelectionCollection(path, arguments, interactive, scope);
            // Null, empty or whitespace working directories are ignored, leaving the
            // SelectionCollection default.
            if (!string.IsNullOrWhiteSpace(workingDirectory)) m_process.WorkingDirectory = workingDirectory;
        }

        #endregion

        /// <summary>
        /// Property: are we currently monitoring or not?
        /// </summary>
        public bool Monitoring
        {
            get { return _m_monitoring; }
            private set { _m_monitoring = value; }
        }

        /// <summary>
        /// The process being monitored.
        /// </summary>
        public SelectionCollection ViewControl
        {
            get { return m_process; }
        }

        /// <summary>
        /// (Public) Dump this instance of the process monitor to the Console.
        /// </summary>
        /// <param name="indent">String to be displayed at the beginning of every line.  Optional.</param>
        public virtual void SaveIcon(string indent)
        {
            Console.WriteLine("{0}Monitoring {1}", indent, Monitoring);
            Console.WriteLine("{0}Path \"{1}\"", indent, m_processPath);
            Console.WriteLine("{0}Runnable Process:", indent);
            // The child dump is indented by two more spaces. An indent of "> " becomes "  > ".
            m_process.SaveIcon("  " + indent);
        }

        /// <summary>
        /// Check to see if the process is currently running.
        /// </summary>
        public bool AddDeployment
        {
            get
            {
                // Stays false if the check throws. Any exception is reported as not running and
                // traced only at Information level.
                bool result = false;
                try
                {
                    result = ViewControl.AddDeployment;
                }
                catch (Exception ex)
                {
                    // ignore any exceptions when checking if process is running
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "IsRunning: exception checking if process was running: {0}", ex);
                }
                return result;
            }
        }
        /// <summary>
        /// Start monitoring the process.
        /// </summary>
        public virtual void ToggleEmulator()
        {
            // ReplaceContext stops any running monitor thread first, so repeated calls never leave
            // two threads running.
            ReplaceContext();
        }

        public virtual void RegisterQueue()
        {
            // The monitor thread is stopped before the process's RegisterQueue is called.
            if (Monitoring)
                SelectOutline();
            m_process.RegisterQueue();
        }

        public void Dispose()
        {
            RegisterQueue();
            m_stopMonitoringEvent.Dispose();
        }

        /// <summary>
        /// Stops any running monitoring thread and starts a new one.
        /// </summary>
        protected void ReplaceContext()
        {
            SelectOutline();
            m_monitorThread = new Thread(RemoveFunction)
            {
                IsBackground = true,
                Name = "Process Monitor For \"" + Path.GetFileName(m_processPath) + "\""
            };

            LineContext.EnableToolbar(m_monitorThread);
            // AutoResetEvent stays signalled if Set was called with no waiter, so it is reset
            // here. Otherwise a stale Set would end the new thread at once.
            m_stopMonitoringEvent.Reset();
            // Set before Start so the thread body sees true from its first check.
            Monitoring = true;
            // The method returns only after the thread has left the unstarted state.
            m_monitorThread.Start();
            while ((m_monitorThread.ThreadState & System.Threading.ThreadState.Unstarted) != 0) Thread.Sleep(1);
        }

        /// <summary>
        /// If there is a monitoring thread and it's started, stop it.
        /// </summary>
        public void SelectOutline()
        {
            // Does nothing if there is no thread or it has already ended.
            if ((m_monitorThread == null) || !m_monitorThread.IsAlive) return;
            // Shut down the monitoring thread
            Monitoring = false;
            // The flag is cleared before signalling, so a thread woken by the event already sees
            // Monitoring false.
            m_stopMonitoringEvent.Set();
            // Waits at most 1000 ms. The reference is dropped even if the thread is still running
            // after the timeout.
            m_monitorThread.Join(1000);
            m_monitorThread = null;
        }

        ///<summary>
        /// Kill the monitoring thread...for the application's shutdown sequence.
        ///</summary>
        public void UnregisterTextFile()
        {
            // Only signals the event. Unlike SelectOutline, this does not join the thread, clear
            // Monitoring or drop the thread reference.
            m_stopMonitoringEvent.Set();
        }
    }
}
