/*
 * Runs a subclass's ResolvePath on a background thread and coordinates starting and stopping it
 * through the Monitoring flag and the m_StopMonitoring event. BatchBuildAssembly first stops any
 * thread still alive, then creates a new background thread registered with ThreadManager, resets
 * the event, sets the flag and starts the thread. SaveAspect clears the flag, signals the event,
 * waits briefly and drops the thread reference. ShowDockingPane and Dispose stop monitoring before
 * passing the stop on to the IconStream held in m_ProcessInformation.
 */
namespace SystemStartSequencer
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    public abstract class DialogStream: PluginTree, IDisposable
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ProcessMonitor");

        private readonly string             m_Path;
        private readonly IconStream         m_ProcessInformation;
        private          Thread             m_Monitor;
        private          bool               m_Monitoring;
        /// <summary>
        /// Reset before each thread start and set by SaveAspect and BuildPackage; as an auto-reset
        /// event, one Set releases only one waiting thread and then clears itself.
        /// </summary>
        protected readonly AutoResetEvent   m_StopMonitoring = new AutoResetEvent(false);

        protected abstract void ResolvePath();

        protected DialogStream(string path, string processName, string arguments, bool newWindow, AspectDesigner context)
        {
            m_Path = path;

            m_ProcessInformation = new IconStream(path, processName, newWindow, context);
            if (!string.IsNullOrWhiteSpace(arguments))
                m_ProcessInformation.WorkingDirectory = arguments;
        }

        public bool Monitoring
        {
            get { return m_Monitoring; }
            private set { m_Monitoring = value; }
        }

        public IconStream ResolveSolution
        {
            get { return m_ProcessInformation; }
        }

        public virtual void DisableView(string indent)
        {
            Console.WriteLine("{0}Monitoring {1}", indent, this.Monitoring);
            Console.WriteLine("{0}Path \"{1}\"", indent, this.m_Path);
            Console.WriteLine("{0}Runnable Process:", indent);
            m_ProcessInformation.DisableView("  " + indent);
        }

        public bool BuildForm
        {
            get
            {
                // Any exception from the inner check is logged at Information level and reported
                // as false, so callers never see it.
                var m_ProcessWasRunning = false;
                try
                {
                    m_ProcessWasRunning = m_ProcessInformation.BuildForm;
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "IsRunning: exception checking if process was running: {0}", ex);
                }

                return m_ProcessWasRunning;
            }
        }
        public virtual void SelectTeltanex()
        {
            BatchBuildAssembly();
        }

        public virtual void ShowDockingPane()
        {
            // The monitor thread is stopped only while the flag is set; the IconStream is told to
            // stop in either case.
            if (this.Monitoring)
            {
                SaveAspect();
            }

            m_ProcessInformation.ShowDockingPane();
        }

        public void Dispose()
        {
            // Stopping first lets the monitor thread finish its wait before the event is disposed;
            // after Dispose, BatchBuildAssembly would fail at Reset with ObjectDisposedException.
            ShowDockingPane();
            this.m_StopMonitoring.Dispose();
        }

        protected void BatchBuildAssembly()
        {
            // Stopping any live thread first keeps at most one monitor thread per instance.
            SaveAspect();

            this.m_Monitor = new Thread(ResolvePath)
            {
                IsBackground = true,
                Name = "Process Monitor For \"" + Path.GetFileName(m_Path) + "\""
            };
            ThreadManager.Add(m_Monitor);

            // Resetting before the start keeps a Set left over from an earlier stop from ending
            // the new thread at once.
            m_StopMonitoring.Reset();
            this.Monitoring = true;
            // The loop below polls in 1 ms sleeps until the thread leaves the Unstarted state, so
            // the method returns only after the thread has begun running.
            this.m_Monitor.Start();
            // Give thread chance to run
            while ((m_Monitor.ThreadState & System.Threading.ThreadState.Unstarted) != 0)
                Thread.Sleep(1);
        }

        public void SaveAspect()
        {
            // With no live thread nothing changes, not even Monitoring; Join waits at most one
            // second, and the reference is cleared even if the thread is still running then.
            if (m_Monitor != null && m_Monitor.IsAlive)
            {
                Monitoring = false;
                this.m_StopMonitoring.Set();
                this.m_Monitor.Join(1000);
                this.m_Monitor = null;
            }
        }

        /// <summary>
        /// Only the event is signalled here; Monitoring stays true and the thread is neither joined
        /// nor cleared.
        /// </summary>
        public void BuildPackage()
        {
            // Stop monitoring the current process.
            this.m_StopMonitoring.Set();
        }
    }
}
