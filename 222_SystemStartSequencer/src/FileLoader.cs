using System;
using System.Diagnostics;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace SystemStartSequencer
{
    /// <summary>
    /// Base class for monitoring external applications.
    /// </summary>
    public class FileLoader : ComponentConverter, IDisposable
    {
        /// <summary>
        /// Thread that does the monitoring.
        /// </summary>
        private Thread m_MonitorThread;

        /// <summary>
        /// The name of this monitor.
        /// </summary>
        private readonly string m_Name;

        /// <summary>
        /// Event for triggering the thread (as it isn't a timer based thread).
        /// </summary>
        protected readonly AutoResetEvent m_AutoResetEvent = new AutoResetEvent(false);

        /// <summary>
        /// The settings to use to control the behaviour.
        /// </summary>
        private readonly ComponentSettings m_ComponentSettings;

        private static readonly SeverityTraceSource s_Trace = new SeverityTraceSource("ProcessMonitor", true);

        /// <summary>
        /// A flag to indicate that the thread should continue monitoring.
        /// </summary>
        private bool m_Monitoring;

        #region Constructors

        /// <summary>
        /// A null, empty or whitespace workingDirectory leaves the default from ComponentSettings
        /// in place.
        /// </summary>
        protected FileLoader(string name, string executableName, string workingDirectory, bool externalMonitor, AssistantScope item)
        {
            m_Name = name;
            m_ComponentSettings = new ComponentSettings(name, executableName, externalMonitor, item);
            if (!string.IsNullOrWhiteSpace(workingDirectory))
            {
                m_ComponentSettings.WorkingDirectory = workingDirectory;
            }
        }

        #endregion

        #region Properties

        protected bool Monitoring
        {
            get { return m_Monitoring; }
            set { m_Monitoring = value; }
        }

        public ComponentSettings EditView => m_ComponentSettings;

        public bool IncreaseDisk => m_ComponentSettings.IncreaseDisk;

        #endregion
        #region Methods
        /// <summary>
        /// Start the monitor
        /// </summary>
        public virtual void ShowMethod()
        {
            // When IncreaseDisk is already true, the existing monitoring is stopped before
            // DisableFunction runs.
            if (IncreaseDisk)
            {
                QuoteDockingPane();
            }
            m_ComponentSettings.DisableFunction();
            CloseDirectory();
        }

        /// <summary>
        /// Shutdown the program that is being monitored.
        /// </summary>
        public virtual void QuoteDockingPane()
        {
            // The thread is stopped first so its loop cannot call DisableFunction while, or after,
            // the settings are shut down.
            CheckControl();
            m_ComponentSettings.QuoteDockingPane();
        }

        /// <summary>
        /// Stop monitoring and shut down the monitored program.
        /// </summary>
        public void Dispose()
        {
            QuoteDockingPane();
            m_AutoResetEvent.Dispose();
        }

        /// <summary>
        /// Stop monitoring if this thread is still running.
        /// </summary>
        public void CheckControl()
        {
            if (null != m_MonitorThread && m_MonitorThread.IsAlive)
            {
                // Monitoring is cleared before the event is set, so the woken loop sees false and
                // exits without calling DisableFunction.
                Monitoring = false;

                // signal the event
                m_AutoResetEvent.Set();

                // Waits at most one second. The reference is dropped even if the thread has not
                // finished yet.
                m_MonitorThread.Join(1000);
                m_MonitorThread = null;
            }
        }

        /// <summary>
        /// Trigger the thread 
        /// </summary>
        public void IncreaseDatabase()
        {
            // AutoResetEvent turns several Set calls made before the thread waits into a single
            // wake-up.
            m_AutoResetEvent.Set();
        }

        /// <summary>
        /// The thread for monitoring applications
        /// </summary>
        protected virtual void UnregisterPartition()
        {
            Utils.ActivityHelper.DisconnectXmlFile();

            while (Monitoring)
            {
                try
                {
                    // Returns after 5 s even without a signal, so the check below runs at least
                    // every five seconds.
                    m_AutoResetEvent.WaitOne(5000);
                    // Checked again after waking so that a stop requested during the wait does not
                    // trigger DisableFunction.
                    if (Monitoring && !m_ComponentSettings.IncreaseDisk)
                    {
                        m_ComponentSettings.DisableFunction();
                    }
                }
                catch (Exception except)
                {
                    // The loop continues after logging, so a failing DisableFunction is retried
                    // every 5 s until Monitoring is cleared.
                    s_Trace.TraceEvent(TraceEventType.Error, 0, "OnMonitor: Monitoring failed with exception {0}", except);
                }
            }
        }
        #endregion
    }
}
