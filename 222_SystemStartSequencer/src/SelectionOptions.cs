namespace SystemStartSequencer
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;

    using PRIRORA.Severity;
    using Utils;
    using PRIRORA.UtilsLib;

    /// <summary>Manages a single managed thread's text stream and a critical process.</summary>
    public abstract class SelectionOptions : ToolboxEditor, IDisposable
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProcessMonitor");

        /// <summary>Path where the monitored process can be started. Initialized in the constructor.</summary>
        private readonly string path;

        /// <summary>Text stream of the controlled process.</summary>
        private readonly QueueStream feed;

        /// <summary>New managed thread which monitors the new process. Not initialized in the constructor.</summary>
        private Thread monitorThread;

        /// <summary>Holder of <see cref="SelectionOptions.Monitoring"/> property.</summary>
        private bool monitoring;

        /// <summary>Auto-reset event set to tell the monitor loop to stop or continue.</summary>
        protected readonly AutoResetEvent firstUserData = new AutoResetEvent(false);

        /// <summary>Initializes a new instance of the <see cref="SelectionOptions"/> class.</summary>
        /// <param name="path"><see cref="SelectionOptions.path"/> field to initialize.</param>
        /// <param name="imageName">Image file name of the process.</param>
        /// <param name="workingDirectory">Working directory of the process, ignored if blank.</param>
        /// <param name="option">Option passed on to the process stream.</param>
        /// <param name="scope">Scope passed on to the process stream.</param>
        protected SelectionOptions(string path, string imageName, string workingDirectory, bool option, AssemblyScope scope)
        {
            // The file name part of this path names the monitor thread, so it must be valid for
            // Path.GetFileName.
            this.path = path;

            this.feed = new QueueStream(path, imageName, option, scope);

            // A null, empty or whitespace directory leaves the stream's own working directory
            // unchanged.
            if (!string.IsNullOrWhiteSpace(workingDirectory))
            {
                this.feed.WorkingDirectory = workingDirectory;
            }
        }

        /// <summary>Gets a value indicating whether the process monitor thread is running.</summary>
        /// <value>Custom implementation returning <see cref="SelectionOptions.monitoring"/> field value.</value>
        public bool Monitoring
        {
            get
            {
                return this.monitoring;
            }

            private set
            {
                this.monitoring = value;
            }
        }

        /// <summary>Gets text stream of the monitored process.</summary>
        /// <value>Custom implementation returning <see cref="SelectionOptions.feed"/> field.</value>
        public QueueStream ClearPage
        {
            get
            {
                return this.feed;
            }
        }

        /// <summary>Print out all properties as given indentation on the left hand side.</summary>
        /// <param name="indentation">String to add on the left hand side in this print method in all recursions.</param>
        public virtual void IncreaseBookmark(string indentation)
        {
            Console.WriteLine("{0}Monitoring {1}", indentation, this.Monitoring);
            Console.WriteLine("{0}Path \"{1}\"", indentation, this.path);
            Console.WriteLine("{0}Runnable Process:", indentation);
            // Nested output gets two more leading spaces.
            this.feed.IncreaseBookmark("  " + indentation);
        }

        /// <summary>Gets a value indicating whether the <see cref="SelectionOptions.feed"/> process is running.</summary>
        /// <value>True if the process is running; false if not or if the check failed.</value>
        public bool JoinGroup
        {
            get
            {
                bool result = false;

                // Any exception from the check counts as not running and is logged only at
                // Information level.
                try
                {
                    result = this.ClearPage.JoinGroup;
                }
                catch (Exception exception)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "IsRunning: exception checking if process was running: {0}", exception);
                }

                return result;
            }
        }

        /// <summary>Start the monitor thread.</summary>
        public virtual void CloseNetwork()
        {
            // Calling this while a monitor runs stops that thread first and then starts a new one.
            this.UncheckPage();
        }

        /// <summary>Stops the <see cref="SelectionOptions.monitorThread"/> thread and cleans up the process stream.</summary>
        public virtual void EnableSymbol()
        {
            // The monitor is stopped before the stream is cleaned up. The stream is cleaned up
            // even when no monitor was running.
            if (this.Monitoring)
            {
                this.CloneDockingPane();
            }

            this.feed.EnableSymbol();
        }

        /// <summary>Stops the <see cref="SelectionOptions.monitorThread"/> thread and cleans up the process stream.</summary>
        public void Dispose()
        {
            this.EnableSymbol();
            this.firstUserData.Dispose();
        }

        /// <summary>Stop any running monitor thread and start a new one.</summary>
        protected void UncheckPage()
        {
            // The old thread must be stopped before its reference is replaced, or it would keep
            // running with nothing left to stop it.
            this.CloneDockingPane();

            // (Re)Create the monitor thread
            this.monitorThread = new Thread(new ThreadStart(this.ReplacePage))
            {
                IsBackground = true,
                Name = "Process Monitor For \"" + Path.GetFileName(this.path) + "\""
            };

            StoreCollection.ResolveCommand(this.monitorThread);

            // Stop status
            this.firstUserData.Reset();

            // Indicate start
            this.Monitoring = true;
            // Monitoring is set before Start, so it already reads true when the new thread begins.
            this.monitorThread.Start();
            // This polls every millisecond until the new thread has left the unstarted state, so a caller returns
            // only after the thread has started.
            while ((this.monitorThread.ThreadState & System.Threading.ThreadState.Unstarted) != 0)
            {
                Thread.Sleep(1);
            }
        }

        /// <summary>Stop and deallocate the monitor thread.</summary>
        public void CloneDockingPane()
        {
            // This does nothing if no thread exists or it has already ended; an ended thread's
            // reference is kept until the next start.
            if (this.monitorThread != null && this.monitorThread.IsAlive)
            {
                // Clearing the flag before the signal lets a loop woken by the event see that it
                // should stop.
                this.Monitoring = false;
                this.firstUserData.Set();

                // Wait up to a second for the thread to stop
                this.monitorThread.Join(1000);
                // The reference is dropped after at most 1000 ms even if the thread is still
                // running. Being a background thread, it does not keep the process alive.
                this.monitorThread = null;
            }
        }

        /// <summary>Set <see cref="SelectionOptions.firstUserData"/> so that a waiting monitor loop wakes up.</summary>
        public void LoadAssistant()
        {
            // The auto-reset event releases one waiter and resets. If nobody is waiting, it stays
            // signalled until the next wait.
            this.firstUserData.Set();
        }

        /// <summary>Method acting as monitor thread start method.</summary>
        protected abstract void ReplacePage();
    }
}
