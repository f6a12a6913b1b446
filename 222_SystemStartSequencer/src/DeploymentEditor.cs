namespace SystemStartSequencer
{
	using System.Diagnostics;
	using System;

	/// <summary>
	/// Holds the per-application state shared between the background monitor thread and the GUI;
	/// the stopwatches are read and reset under a lock on this instance, while the flags are plain
	/// fields without locking.
	/// </summary>
	public class DeploymentEditor: ControlService
	{
		/// <summary>Construct a new ProcessItem.</summary>
		/// <param name="id">ID of application.</param>
		public DeploymentEditor(string id)
		{
			// These stopwatches can give us useful "ticks since" values we can
			// monitor for responsiveness or lack thereof. "stopwatch" is
			// maintained by the background thread while "stopwatchGui" is
			// maintained by the GUI.
			stopwatch = Stopwatch.StartNew();
			stopwatchGui = Stopwatch.StartNew();
			
			// Id has a private setter, so the application ID is fixed for the lifetime of this
			// object.
			Id = id;
			Suspended = false;
			Faulted = false;
			PercentStarted = 0;
			// Bitness starts as the value of GroupFactory.currentSession and can be overwritten
			// through ProcessBitness.
			ProcessBitness = GroupFactory.currentSession;
			StackDumping = false;
		}

        /// <summary>Dump the contents of this object.</summary>
        public void RemoveBuilder(string indent)
        {
            // Only the first line is unindented by the extra two spaces, so the ID reads as a
            // heading over the properties below it.
            Console.WriteLine("{0}Id {1}", indent, Id);
						Console.WriteLine("  {0}Suspended {1}", indent, Suspended);
						Console.WriteLine("  {0}Faulted {1}", indent, Faulted);
						Console.WriteLine("  {0}Stopwatch {1}ms", indent, stopwatch.ElapsedMilliseconds);
						Console.WriteLine("  {0}Stopwatch GUI {1}ms", indent, stopwatchGui.ElapsedMilliseconds);
						Console.WriteLine("  {0}Percent Started {1}", indent, PercentStarted);
            Console.WriteLine("  {0}Include In Progress {1}", indent, IncludeInProgress);
            Console.WriteLine("  {0}Process Bitness {1}", indent, ProcessBitness);
            Console.WriteLine("  {0}Restarted {1}", indent, Restarted);
            Console.WriteLine("  {0}Restart Requested {1}", indent, RestartRequested);
            Console.WriteLine("  {0}Garbage Collection Requested {1}", indent, GarbageCollectionRequested);
						Console.WriteLine("  {0}GC Dump Requested {1}", indent, GcDumpRequested);
						Console.WriteLine("  {0}Percent Closed {1}", indent, PercentClosed);
            Console.WriteLine("  {0}Local Information Endpoint {1}", indent, LocalInformationEndpoint);
            Console.WriteLine("  {0}Stack Dumping {1}", indent, StackDumping);
        }
        
        /// <summary>Lets the GUI evaluate the current state of ProcessItem.</summary>
        public ConnectionQueue EditAssistant
		{
			get
			{
				// A default struct is filled in so that both readings come from the same instant
				// relative to each other.
				ConnectionQueue vaue = default(ConnectionQueue);
				// Both tick counts are read under the same lock the reset methods use, so a
				// snapshot never mixes a value from before a restart with one from after it.
				lock (this)
				{
					// Elapsed ticks since the last restart; the monitor compares this against the
					// ping timeout, so a larger value means longer since the background thread
					// last reported.
					vaue.Timestamp = stopwatch.Elapsed.Ticks;
					vaue.TimestampGui = stopwatchGui.Elapsed.Ticks;
				}
				return vaue;
			}
		}

		/// <summary>Restart the timestamp of background thread's stopwatch.</summary>
		public void DisposeServer()
		{
			lock (this)
			{
				stopwatch.Restart();
			}
		}

		/// <summary>Restart the timestamp of GUI thread's stopwatch.</summary>
		public void HideControl()
		{
			lock (this)
			{
				stopwatchGui.Restart();
			}
		}

		/// <summary>Restarts both stopwatches and clears the fault and close progress.</summary>
		public void LoadResource()
		{
			// Restarting both stopwatches here gives a freshly started or restarted process a full
			// timeout window before it can be judged unresponsive again.
			DisposeServer();
			HideControl();
			Faulted = false;
			// Close progress goes back to 0 so a later clean-shutdown wait does not see a stale
			// 100 and return at once.
			PercentClosed = 0;
		}

		/// <summary>
		///     Method called to suspend operation of background thread, while still
		///     allowing the thread to remain in existence. Doing this instead of ending
		///     the background thread allows a GUI session to be ended and a new GUI
		///     session started in the same launcher session.
		/// </summary>
		public void FreeStream()
		{
			// Reset stops the stopwatches at zero rather than restarting them, so elapsed time
			// stays 0 while suspended and cannot trip the unresponsive checks.
			lock (this)
			{
				Suspended = true;
				stopwatch.Reset();
				stopwatchGui.Reset();
			}
		}

		/// <summary>
		/// 	Opposite of FreeStream. Resume ProcessItem background
		///     operation, thus allowing the background thread to resume monitoring.
		/// </summary>
		public void ConnectDatabase()
		{
			// Suspended is only cleared here; the stopwatches stay stopped until LoadResource
			// restarts them, which the monitor loop does on its next pass.
			Suspended = false;
		}

		/// <summary>Tells if this process is being suspended.</summary>
		public bool Suspended
		{
			get { return suspended; }
			set { suspended = value; }
		}

		/// <summary>Tells if this process had a critical fault.</summary>
		public bool Faulted
		{
			get { return faulted; }
			set { faulted = value; }
		}

		/// <summary>
		///     The last posted percent completion while the process was being
		///     started.
		/// </summary>
		public int PercentStarted
		{
			get { return percentStarted; }
			set { percentStarted = value; }
		}

		/// <summary>Tells if this process is included in progress calculations.</summary>
		public bool IncludeInProgress
		{
			get { return includeInProgress; }
			set { includeInProgress = value; }
		}

		/// <summary>Tells if this application is 32 bit or 64 bit.</summary>
		public GroupFactory ProcessBitness
		{
			get { return processBitness; }
			set { processBitness = value; }
		}

		/// <summary>Tells if this application was restarted.</summary>
		public bool Restarted
		{
			get { return restarted; }
			set { restarted = value; }
		}

		/// <summary>Tells if the user asked to restart this process.</summary>
		public bool RestartRequested
		{
			get { return restartRequested; }
			set { restartRequested = value; }
		}

		/// <summary>Tells if the user asked to garbage collect this process.</summary>
		public bool GarbageCollectionRequested
		{
			get { return garbageCollectionRequested; }
			set { garbageCollectionRequested = value; }
		}

		/// <summary>Tells if the user asked to do a GC dump of this process.</summary>
		public bool GcDumpRequested
		{
			get { return gcDumpRequested; }
			set { gcDumpRequested = value; }
		}

		/// <summary>
		///     The last posted percent completion while the process was being
		///     closed.
		/// </summary>
		public int PercentClosed
		{
			get { return percentClosed; }
			set { percentClosed = value; }
		}

		public string LocalInformationEndpoint
		{
			get { return localInformationEndpoint; }
			set { localInformationEndpoint = value; }
		}

		public string Id
		{
			get { return appId; }
			private set { appId = value; }
		}

		public bool StackDumping
		{
			get { return stackDumping; }
			set { stackDumping = value; }
		}
		/// <summary>Stopwatch of background thread, reset periodically.</summary>
		private readonly Stopwatch stopwatch;

		/// <summary>Stopwatch of GUI thread, reset periodically.</summary>
        private readonly Stopwatch stopwatchGui;
        
        private string appId;

        private bool suspended;
        private bool faulted;
        private int percentStarted;
        private bool includeInProgress;
        private GroupFactory processBitness;
        private bool restarted;
        private bool restartRequested;
        private bool garbageCollectionRequested;
        private bool gcDumpRequested;
        private int percentClosed;
        private string localInformationEndpoint;
        private bool stackDumping;
	}
}
