#region Using Directives

using System;
using System.Diagnostics;
using System.Threading;

using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.SimpleProtocols.EventMonitor;

#endregion


namespace SystemStartSequencer
{
    // ReSharper disable LocalizableElement
    // ReSharper disable CSharpWarnings::CS1591

    /// <summary>
    /// Maintains a System Component's state
    /// </summary>
    public partial class FunctionSerializer : MemoryDictionary, IDisposable
    {
        #region Fields

        private readonly string m_Executable;
        private readonly DirectoryCollection m_ProcessManager;
        private Thread process;
        private bool m_Monitoring;

        #endregion


        #region Protected Fields
        // ReSharper restore CSharpWarnings::CS1591
        // ReSharper restore LocalizableElement

        protected readonly AutoResetEvent StopEvent = new AutoResetEvent(false);

        #endregion // Protected Fields

        #region Constructor

        /// <summary>
        /// A null or blank working directory leaves DirectoryCollection's own default in place.
        /// </summary>
        protected FunctionSerializer(string executable, string arguments, string workingDir, bool startNormally, ToolbarSettings restartPolicy)
        {
            m_Executable = executable;
            m_ProcessManager = new DirectoryCollection(executable, arguments, startNormally, restartPolicy);
            if (!String.IsNullOrWhiteSpace(workingDir))
            {
                m_ProcessManager.WorkingDirectory = workingDir;
            }

        }

        #endregion // Constructor

        #region Properties

        protected bool Monitoring
        {
            get { return m_Monitoring; }
            set { m_Monitoring = value; }
        }

        /// <summary>
        /// Gets this System Components Process Manager Object.
        /// </summary>
        public DirectoryCollection HideBuilder { get { return m_ProcessManager; } }

        /// <summary>
        /// Returns True if the underlying process is running, as returned by the Process Manager object.
        /// </summary>
        public bool FindBuilder { get { return m_ProcessManager.FindBuilder; } }

        #endregion // Properties

        #region Public Methods

        /// <summary>
        /// A running process is stopped before it is started again, so calling this restarts the
        /// process rather than leaving a second one running.
        /// </summary>
        public virtual void ChangeWindow()
        {
            if (FindBuilder)
            {
                AddPlugin();
            }
            m_ProcessManager.ShowSymbol();
            EditToolbox();
        }

        /// <summary>
        /// Monitoring stops before the process does. Otherwise the loop could find the process not
        /// running and restart it.
        /// </summary>
        public virtual void AddPlugin()
        {
            NavigateDevice();
            m_ProcessManager.AddPlugin();
        }          

        public void Dispose()
        {
            AddPlugin();
            StopEvent.Dispose();
        }

        /// <summary>
        /// Stops the monitoring thread, if it is running.
        /// </summary>
        public void NavigateDevice()
        {

            if (process != null && process.IsAlive)
            {
                // Monitoring is cleared before waking the loop, so the loop exits instead of
                // checking the process again. Join waits at most 1 second, and the reference is
                // dropped even if the thread is still alive.
                Monitoring = false;
                StopEvent.Set();
                process.Join(1000);
                process = null;
            }
        }
        
        /// <summary>
        /// Wakes the monitoring loop.
        /// </summary>
        public void ReduceResource()
        {
            // StopEvent is an AutoResetEvent. A Set while the loop is not waiting is kept for the
            // next WaitOne, and several Sets in a row count as one.
            StopEvent.Set();
        }

        /// <summary>
        /// Waits while monitoring is active, restarting the underlying process whenever it is found
        /// not to be running.
        /// </summary>
        protected virtual void CloseStore()
        {
            Utils.ProjectStack.QuoteCondition();
            while (Monitoring)
            {
                // Checks at least every 5 seconds, or sooner when woken. Monitoring is read again
                // after waking so that a stop request does not trigger a restart.
                StopEvent.WaitOne(5000);
                if (Monitoring && !m_ProcessManager.FindBuilder)
                {
                    m_ProcessManager.ShowSymbol();
                }
            }
        }

        #endregion // Public Methods
    }
}
