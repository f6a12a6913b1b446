/*
 * Abstract base that wraps a ControlInfo, built from an executable path, arguments and an optional
 * working directory, and runs a subclass's RebuildControl on a background monitor thread.
 * DeletePlugin first stops any existing monitor, then creates, registers and starts a fresh named
 * thread, and waits until it has left the Unstarted state. The thread and its controllers share
 * two pieces of state: the Monitoring flag and the lastPropStore event. IncreaseFunction clears
 * the flag, signals the event and joins for up to one second, while ReplaceXmlFile only signals
 * it. Disposal stops the monitor and then calls DisconnectFunction on the process info.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Threading;
using System.Windows.Forms;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    public abstract class ConfigTree : DialogContext, IDisposable
    {
        /// <summary>
        /// A single trace source shared by every instance; it is used here only to log failed
        /// running checks.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource( "ProcessMonitor" );
        #region Fields

        private readonly string executablePath;
        private readonly ControlInfo processInfo;
        private Thread monitorThread;
        /// <summary>
        /// Starts unsignalled, and each Set releases one waiter before resetting itself; subclasses
        /// can wait on it to be woken or stopped.
        /// </summary>
        protected readonly AutoResetEvent lastPropStore = new AutoResetEvent( false );
        private bool monitoring;

        protected ConfigTree( string executablePath, string arguments, string workingDirectory, bool flag, IconCollection iconCollection )
        {
            this.executablePath = executablePath;
            this.processInfo = new ControlInfo( executablePath, arguments, flag, iconCollection );
            // A null, empty or whitespace working directory is ignored, so ControlInfo keeps
            // whatever working directory it set itself.
            if( !string.IsNullOrWhiteSpace( workingDirectory ) )
            {
                this.processInfo.WorkingDirectory = workingDirectory;
            }
        }

        #endregion

        public bool Monitoring
        {
            get { return monitoring; }
            private set { monitoring = value; }
        }

        /// <summary>
        /// False on a monitor thread that a later start has replaced, so its loop ends.
        /// </summary>
        protected bool IsMonitorThread
        {
            get { return Thread.CurrentThread == this.monitorThread; }
        }

        public ControlInfo UpdateOutline
        {
            get { return this.processInfo; }
        }

        public virtual void RebuildTextFile( string indent )
        {
            Console.WriteLine( "{0}Monitoring {1}", indent, this.Monitoring );
            Console.WriteLine( "{0}Path \"{1}\"", indent, this.executablePath );
            Console.WriteLine( "{0}Runnable Process:", indent );
            this.processInfo.RebuildTextFile( "  " + indent );
        }

        public bool SelectServer
        {
            get
            {
                // Any exception from the ControlInfo check is logged at Information level and
                // reported as not running, so callers never see it.
                bool isRunning = false;
                try
                {
                    isRunning = this.UpdateOutline.SelectServer;
                }
                catch( Exception ex )
                {
                    s_trace.TraceEvent( TraceEventType.Information, 0, "IsRunning: exception checking if process was running: {0}", ex );
                }

                return isRunning;
            }
        }

        public virtual void PrintCommand()
        {
            this.DeletePlugin();
        }

        public virtual void DisconnectFunction()
        {
            // The monitor is stopped before the process info is disconnected; when no monitor is
            // active, only the process info is disconnected.
            if( Monitoring )
            {
                IncreaseFunction();
            }
            this.processInfo.DisconnectFunction();
        }

        public void Dispose()
        {
            this.DisconnectFunction();
        }

        protected void DeletePlugin()
        {
            // Stopping the previous thread must come before the field is overwritten, because
            // IncreaseFunction finds that thread through this field.
            IncreaseFunction();
            this.monitorThread = new Thread( this.RebuildControl )
                        { IsBackground = true, Name = "Process Monitor For \"" + Path.GetFileName( this.executablePath ) + "\"" };
            ThreadManager.Add( this.monitorThread );
            // Clears any signal left by an earlier stop that no thread consumed, so the new thread
            // does not wake at once.
            this.lastPropStore.Reset();

            // Set before Start so the new thread reads true from its first instruction.
            this.Monitoring = true;

            this.monitorThread.Start();

            // The thread might not have started yet, so spin a bit...
            while( ( this.monitorThread.ThreadState & System.Threading.ThreadState.Unstarted ) != 0 )
            {
                Thread.Sleep( 1 );
            }
        }

        protected abstract void RebuildControl();

        public void IncreaseFunction()
        {
            // Check whether the thread exists and is running
            if( monitorThread != null && this.monitorThread.IsAlive )
            {
                this.Monitoring = false;
                this.lastPropStore.Set();
                // The result of Join is ignored. After one second the field is cleared even if the
                // old thread is still alive, and IsMonitorThread then returns false on that
                // thread.
                this.monitorThread.Join(1000); // don't wait forever, if the process is just ending
                this.monitorThread = null;
            }
        }

        public void ReplaceXmlFile()
        {
            // Wakes one waiter without touching Monitoring, so a monitor loop keeps running after
            // it wakes.
            this.lastPropStore.Set();
        }
    }
}
