/*
 * Wraps a launchable process description (LineAttribute) built from a file, its arguments, an
 * optional working directory and a hidden flag, and runs a background monitor thread that executes
 * the subclass's InsertStream. AttachGroup goes through AttachBookmark, which stops any earlier
 * thread and starts a fresh one. ClearDomain signals the protected reset event and waits up to a
 * second for that thread to end. SaveDeployment stops monitoring first and then calls the stub's
 * own SaveDeployment. Dispose does the same and then releases the event, so it must be the last
 * call on an instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    /// <summary>
    /// SCOPE => A workflow
    ///          a sequence of steps
    /// </summary>
    /// <remarks>Sets of preparations preceding an event or activity.
    /// a process involving a sequence of steps that is carried out to conserve basic materials or to obtain something, 
    /// such as a finished product.
    /// a chemotherapy regimen
    /// Origin: L., a course of life.</remarks>
    /// 
    public abstract class ViewScope : XmlFileScope, IDisposable
    {
        /// <summary>
        /// Static, so every instance writes to the same trace source.
        /// </summary>
        private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource( "ProcessMonitor" );

        private readonly string m_fileName;
        private readonly LineAttribute m_ExecutionStub;
        /// <summary>
        /// This is replaced on each AttachBookmark and nulled by ClearDomain once the thread has
        /// been stopped.
        /// </summary>
        private Thread m_thread;
        /// <summary>
        /// Starts unsignalled. ClearDomain and TestDisk set it, and AttachBookmark resets it before
        /// each new thread starts.
        /// </summary>
        protected readonly AutoResetEvent m_terminateMonitorThread = new AutoResetEvent( false );
        /// <summary>
        /// Set true before the thread starts, and set false before the stop signal is raised.
        /// </summary>
        private bool m_monitorThreadRunning;

        protected ViewScope( string fileName, string arguments, string workingDirectory, bool startHidden,
            ConfigSerializer serializer )
        {
            m_fileName = fileName;
            m_ExecutionStub = new LineAttribute(fileName, arguments, startHidden, serializer);
            // A null, empty or whitespace directory leaves the stub's own WorkingDirectory
            // untouched.
            if( !string.IsNullOrWhiteSpace( workingDirectory ) )
            {
                m_ExecutionStub.WorkingDirectory = workingDirectory;
            }
        }


        protected abstract void InsertStream();

        public bool Monitoring
        {
            get { return m_monitorThreadRunning; }
            private set { m_monitorThreadRunning = value; }
        }

        public LineAttribute DisconnectStub
        {
            get { return m_ExecutionStub; }
        }
        public virtual void RegisterNetwork( string indent )
        {
            Console.WriteLine("{0}Monitoring {1}", indent, Monitoring);
            Console.WriteLine("{0}Path \"{1}\"", indent, m_fileName);
            Console.WriteLine("{0}Runnable Process:", indent);
            // The stub's details are printed one level deeper, with two extra spaces of indent.
            m_ExecutionStub.RegisterNetwork("  " + indent);
        }

        /// <summary>
        /// Also check the internal structures with a call to DisconnectStub.PrintGroup
        /// </summary>
        public bool PrintGroup
        {
            get
            {
                bool result = false;
                // An exception from the stub is written to the trace at Information level, and the
                // property then reports false instead of throwing.
                try
                {
                    result = DisconnectStub.PrintGroup;
                }
                catch( Exception x )
                {
                    s_traceSource.TraceEvent(TraceEventType.Information, 0, "IsRunning: exception checking if process was running: {0}", x );
                }
                return ( result );
            }
        }

        public virtual void AttachGroup()
        {
            AttachBookmark();
        }

        public virtual void SaveDeployment()
        {
            if( Monitoring )
            {
                ClearDomain();
            }
            // The stub is always called, whether or not a monitor thread was running.
            m_ExecutionStub.SaveDeployment();
        }

        public void Dispose()
        {
            SaveDeployment();
            m_terminateMonitorThread.Dispose();
        }

        protected void AttachBookmark()
        {
            // Stopping first keeps at most one monitor thread per instance.
            ClearDomain();

            // Restart the thread 
            m_thread = new Thread( InsertStream )
            {
                IsBackground = true,
                Name = "Process Monitor For \"" + Path.GetFileName( m_fileName ) + "\""
            };
            ThreadManager.Add( m_thread );

            // This clears any signal left over from an earlier stop or a TestDisk call before the
            // new thread begins.
            m_terminateMonitorThread.Reset();

            Monitoring = true;

            m_thread.Start();

            // Ensure the thread is running
            while( ( m_thread.ThreadState & System.Threading.ThreadState.Unstarted ) != 0 )
            {
                Thread.Sleep( 1 );
            }
        }
        public void ClearDomain()
        {
            // Nothing happens if no thread was ever started or the thread has already ended.
            if( m_thread != null && m_thread.IsAlive )
            {
                Monitoring = false;

                m_terminateMonitorThread.Set();

                // If the thread is still running after 1000 ms, the reference is dropped anyway.
                // Because it is a background thread, it does not keep the process alive.
                m_thread.Join( 1000 );
                m_thread = null;
            }
        }
        public void TestDisk()
        {
            // This only raises the stop signal. It neither waits for the thread nor changes
            // Monitoring or m_thread.
            m_terminateMonitorThread.Set();
        }
    }
}
