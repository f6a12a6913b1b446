using System.Diagnostics;
using System;
using System.IO;
using System.Threading;
using SystemStartSequencerPelberia;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace SystemStartSequencer
{
    /// <summary>
    /// Provides a wrapper for monitoring the process of an application.
    /// </summary>
    public abstract class ViewInvoker : AssemblyConverter, IDisposable
    {
        private readonly string _applicationName;
        private readonly XmlFileTable _machineProcess;

        private Thread _monitoringThread;
        private bool _monitoring;
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ProcessMonitor");

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewInvoker"/> class.
        /// </summary>
        /// <param name="applicationName">The name of the application to monitor.</param>
        /// <param name="commandLine">The arguments to pass to the application.</param>
        /// <param name="clientAddress">The path to start the application in</param>
        /// <param name="logOutput">Indicates whether to log the applications standard output.</param>
        /// <param name="erroState">The logger to raise events to.</param>
        protected ViewInvoker(string applicationName, string commandLine, string clientAddress, bool logOutput, RegistryLoader erroState)
        {
            _applicationName = applicationName;
            _machineProcess = new XmlFileTable(applicationName, commandLine, logOutput, erroState);
            // A null or blank path keeps the working directory XmlFileTable already has.
            if (!string.IsNullOrWhiteSpace(clientAddress)) _machineProcess.WorkingDirectory = clientAddress;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the monitoring of the nominated process is active.
        /// </summary>
        public bool Monitoring
        {
            get => _monitoring;
            private set => _monitoring = value;
        }

        /// <summary>
        /// Gets the monitored process.
        /// </summary>
        public XmlFileTable PrintSolution => _machineProcess;

        /// <summary>
        /// Dumps diagnostic information to the specified output stream. For debugging purposes.
        /// </summary>
        /// <param name="indent">The indent to output.</param>
        public virtual void ExitView(string indent)
        {
            Console.WriteLine("{0}Monitoring {1}", indent, Monitoring);
            Console.WriteLine("{0}Path \"{1}\"", indent, _applicationName);
            Console.WriteLine("{0}Runnable Process:", indent);
            _machineProcess.ExitView("  " + indent);
        }

        /// <summary>
        /// Gets a value indicating whether the process is in an executing state currently.
        /// </summary>
        /// <value>Returns true if the process is executing; otherwise returns false.</value>
        public bool DisposeOutline
        {
            get
            {
                var ret = false;
                // Any exception while querying the process is logged and reported as not running.
                try { ret = PrintSolution.DisposeOutline; }
                catch (Exception ex) { Trace.TraceEvent(TraceEventType.Information, 0, "IsRunning: exception checking if process was running: {0}", ex); }
                return ret;
            }
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public virtual void ExtractComponent()
        {
            BuildAssistant();
        }

        /// <summary>
        /// Closes the monitored application.
        /// </summary>
        public virtual void ViewDialog()
        {
            // Monitoring is stopped before the process is closed.
            if (Monitoring) FindDevice();
            _machineProcess.ViewDialog();
        }


        protected readonly AutoResetEvent _shutdownEvent = new AutoResetEvent(false);

        /// <summary>
        /// Performs the process monitoring.
        /// </summary>
        protected abstract void SearchMethod();

        /// <summary>
        /// Releases all resources. Stops the monitored application.
        /// </summary>
        public void Dispose()
        {
            ViewDialog();
            _shutdownEvent.Dispose();
        }

        /// <summary>
        /// Starts the monitoring.
        /// </summary>
        protected void BuildAssistant()
        {
            // Stops any earlier monitoring thread first, so two monitoring loops never run at once
            // for one process.
            FindDevice();
            _monitoringThread = new Thread(SearchMethod)
                { IsBackground = true, Name = $"Process Monitor For \"{Path.GetFileName(_applicationName)}\"" };
            DirectoryConverter.ProcessToolbar(_monitoringThread);
            // Clears any signal left by an earlier FindDevice or HideEmulator, so the new loop
            // does not wake at once.
            _shutdownEvent.Reset();
            // Set before the thread starts, so SearchMethod already sees true when it begins.
            Monitoring = true;
            // The loop below returns only once the new thread has left the unstarted state.
            _monitoringThread.Start();
            while ((_monitoringThread.ThreadState & System.Threading.ThreadState.Unstarted) != 0) Thread.Sleep(1);
        }

        /// <summary>
        /// Stops the monitoring.
        /// </summary>
        public void FindDevice()
        {
            if (_monitoringThread != null && _monitoringThread.IsAlive)
            {
                // Cleared before the event is set, so the woken loop sees monitoring has ended.
                Monitoring = false;
                _shutdownEvent.Set();
                // Waits at most one second. The reference is dropped even if the thread is still
                // running; as a background thread it does not keep the application alive.
                _monitoringThread.Join(1000);
                _monitoringThread = null;
            }
        }

        /// <summary>
        /// Triggers the monitoring loop once.
        /// </summary>
        public void HideEmulator()
        {
            // AutoResetEvent releases one waiter and resets itself. If nothing is waiting, the
            // signal stays until the next wait.
            _shutdownEvent.Set();
        }
    }
}
