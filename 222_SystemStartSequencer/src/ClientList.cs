using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    /// <summary>
    /// ProcessMonitor starts a training application and monitors it.
    /// </summary>
    public abstract class ClientList : LineFactory, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ClientList class.
        /// </summary>
        protected ClientList(string path, string workingDirectory, string optionalArgs, bool showWindow, SelectionInfo selection)
        {
            this.path = path;
            m_converter = new OutlineConverter(path, workingDirectory, showWindow, selection);
            if (!string.IsNullOrWhiteSpace(optionalArgs))
            {
                m_converter.WorkingDirectory = optionalArgs;
            }
        }

        #endregion
        
        #region Abstract Methods

        /// <summary>
        /// This method is called to check if the process is running in a separate thread.
        /// </summary>
        protected abstract void DisableEditor();

        #endregion

        #region Fields
        readonly string path;
        readonly OutlineConverter m_converter;
        protected readonly AutoResetEvent m_exitMonitorThread = new AutoResetEvent(false);

        Thread m_monitorThread;
        bool m_monitoring;
        static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("ProcessMonitor");
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets whether the monitor thread is running or not.
        /// </summary>
        public bool Monitoring { get => m_monitoring;
            // Only AddProcess and IncreasePath change this flag.
            private set => m_monitoring = value;
        }

        public OutlineConverter LoadActivator => m_converter;

        #endregion

        #region Public Methods

        public virtual void OpenResource(string leader)
        {
            Console.WriteLine($"{leader}Monitoring {Monitoring}");
            Console.WriteLine($"{leader}Path \"{this.path}\"");
            Console.WriteLine($"{leader}Runnable Process:");
            m_converter.OpenResource($"  {leader}");
        }

        public bool OpenDirectory
        {
            get
            {
                // Any exception from the converter is logged and reported as not running, so
                // callers never see it.
                var isRunning = false;
                try
                {
                    isRunning = m_converter.OpenDirectory;
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "IsRunning: exception checking if process was running: {0}", ex);
                }

                return isRunning;
            }
        }

        /// <summary>
        /// Starts monitoring by calling AddProcess.
        /// </summary>
        public virtual void TestCommand()
        {
            AddProcess();
        }

        /// <summary>
        /// Closes any open window and kills the running process.
        /// </summary>
        public virtual void DisconnectPane()
        {
            // The monitor thread is stopped before the converter shuts the process down.
            if (Monitoring)
            {
                IncreasePath();
            }

            m_converter.DisconnectPane();
        }

        /// <summary>
        /// Calls DisconnectPane to close the window and kill the process.
        /// </summary>
        public void Dispose()
        {
            DisconnectPane();
            m_exitMonitorThread.Dispose();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Starts the thread monitoring process.
        /// </summary>
        protected void AddProcess()
        {
            // Any earlier monitor thread is stopped first, so the field never drops a thread that
            // is still running.
            IncreasePath();

            m_monitorThread = new Thread(DisableEditor)
            {
                IsBackground = true,
                Name = "Process Monitor For \"" + System.IO.Path.GetFileName(path) + "\""
            };

            ThreadManager.Add(m_monitorThread);

            // Clears a signal left over from an earlier stop or ViewBookmark, which could
            // otherwise wake the new thread at once.
            m_exitMonitorThread.Reset();
            // Set before Start, so DisableEditor sees true from its first check.
            Monitoring = true;
            m_monitorThread.Start();

            // must ensure that the thread actually started, since it monitors
            // the LoadActivator.
            while ((m_monitorThread.ThreadState & System.Threading.ThreadState.Unstarted) != 0)
            {
                // Polls in 1 ms steps with no timeout.
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Kills the monitor thread.
        /// </summary>
        public void IncreasePath()
        {
            // Does nothing when no thread was started or it has already ended.
            if (m_monitorThread != null && m_monitorThread.IsAlive)
            {
                // Cleared before the signal, so a thread woken by it sees Monitoring as false.
                Monitoring = false;
                m_exitMonitorThread.Set();
                // Waits at most one second. The reference is dropped even if the thread has not
                // ended by then.
                m_monitorThread.Join(1000);
                m_monitorThread = null;
            }
        }

        /// <summary>
        /// Signals the monitor thread.
        /// </summary>
        public void ViewBookmark()
        {
            // Sets the event without clearing Monitoring. The AutoResetEvent releases one waiter
            // and then resets itself.
            m_exitMonitorThread.Set();
        }

        #endregion
    }
}
