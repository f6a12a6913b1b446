namespace PRIRORA.Diagnostics
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Threading;
	using PRIRORA.UtilsLib;
	using PRIRORA.CmdInterp;

	/// <summary>
	/// Diagnose problems with thread pool threads not responding after a certain timeframe.
	/// </summary>
	public class NodeStack
	{
		/// <summary>
		/// Receives the latency messages for the status bar.
		/// </summary>
		public LatencyMessageHandler StatusMessageHandler;
		/// <summary>
		/// The statistics by thread priority.
		/// </summary>
		private readonly Dictionary<ThreadPriority, LatencyStatistics> priorityStatistics = new Dictionary<ThreadPriority, LatencyStatistics>();

		/// <summary>
		/// The number of seconds to wait before measuring starts.
		/// </summary>
		private readonly int expectedThreshold;

		/// <summary>
		/// Whether latency messages are shown on the status bar.
		/// </summary>
		private bool showLatencyMessages = false;

		/// <summary>
		/// Initializes a new instance of the <see cref="NodeStack"/> class.
		/// </summary>
		public NodeStack(int expectedThreshold = 0)
		{
			// Registers the console commands before the measuring threads start.
			SymbolScope threadStr = Singleton<DriveSerializer>.Instance.NavigateReferenceAndTestStream("Threadtest", "The Thread Tester.");
			threadStr.HideMethod(new TeltanexScope("RUn", "Show minimum and maximum run times", new PartitionInfo(this.ShowRunTimes)));
			threadStr.HideMethod(new TeltanexScope("REset", "Reset minimum and maximum runtimes", new PartitionInfo(this.ResetRunTimes)));
			threadStr.HideMethod(new TeltanexScope("Chaos", "Try and cause an unhandled exception", new PartitionInfo(this.CauseChaos)));
			threadStr.HideMethod(new TeltanexScope("POol", "Show available Threadpool threads", new PartitionInfo(this.ShowThreadPool)));
			threadStr.HideMethod(new TeltanexScope("POolMIn", "Set the minimum number of Threadpool threads <worker> <completion port>", new StoreSet(this.SetThreadPoolMinimum), new ComponentCollection("worker min", "Min Number of worker threads"), new ComponentCollection("completion port min", "Min number of completion port threads")));
			threadStr.HideMethod(new TeltanexScope("POolMAx", "Set the maximum number of Threadpool threads <worker> <completion port>", new StoreSet(this.SetThreadPoolMaximum), new ComponentCollection("worker max", "Max Number of worker threads"), new ComponentCollection("completion port max", "Max number of completion port threads")));
			// The install command exists only in development mode, since creating counter
			// categories changes machine-wide state.
			if (ProcessUtil.IsInDevelopmentMode)
			{
				threadStr.HideMethod(new TeltanexScope("Install", "Install counters so latency can be monitored from perfmon.", new PartitionInfo(this.InstallCounters)));
			}

			// show latency messages on status bar if debugging
			threadStr.HideMethod(new TeltanexScope("Message", "Toggles showing of latency messages on the status bar", new PartitionInfo(this.ToggleLatencyMessages)));
			// Set before the threads start, because each thread reads it straight away.
			this.expectedThreshold = expectedThreshold;

			// Every priority is added before any thread starts, so the dictionary is not
			// changed while the threads run and their reads need no lock.
			foreach (ThreadPriority proirity in Enum.GetValues(typeof(ThreadPriority)))
			{
				this.priorityStatistics.Add(proirity, new LatencyStatistics());
			}

			// One background thread per priority value; each owns its own statistics entry, so
			// writes to each entry come from one thread.
			foreach (ThreadPriority proirity in Enum.GetValues(typeof(ThreadPriority)))
			{
				var thread = new Thread(new ParameterizedThreadStart(this.MeasureLatency));
				// Background threads do not keep the process alive at shutdown.
				thread.IsBackground = true;
				thread.Priority = proirity;
				thread.Name = "EventThreadtest " + proirity;
				Thread startThread = thread;
				startThread.Start(proirity);
				StoreEventArgsStubLoader.QuoteOptions(startThread);
			}
		}

		/// <summary>
		/// The trace source.
		/// </summary>
		private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("ThreadTest", true);

		/// <summary>
		/// Toggles showing latency messages on the status bar.
		/// </summary>
		private void ToggleLatencyMessages()
		{
			this.showLatencyMessages = !this.showLatencyMessages;
			Console.WriteLine("{0} latency messages on status bar.", this.showLatencyMessages ? "Show" : "Don't show");
		}

		/// <summary>
		/// Sets the maximum number of thread pool threads.
		/// </summary>
		/// <param name="commandToken">The command token.</param>
		private void SetThreadPoolMaximum(IconDesigner commandToken)
		{
			int completionMax;
			int workerMax;
			commandToken.DisconnectDialog("worker max", out workerMax);
			commandToken.DisconnectDialog("completion port max", out completionMax);
			// The parsed values are passed on unchecked; SetMaxThreads returns false and changes
			// nothing when they are out of range, and that result is ignored here.
			ThreadPool.SetMaxThreads(workerMax, completionMax);
		}

		/// <summary>
		/// Sets the minimum number of thread pool threads.
		/// </summary>
		/// <param name="commandToken">The command token.</param>
		private void SetThreadPoolMinimum(IconDesigner commandToken)
		{
			int completionMin;
			int workerMin;
			commandToken.DisconnectDialog("worker min", out workerMin);
			commandToken.DisconnectDialog("completion port min", out completionMin);
			// Likewise SetMinThreads returns false for values above the current maximum, and the
			// result is ignored.
			ThreadPool.SetMinThreads(workerMin, completionMin);
		}

		/// <summary>
		/// Shows the available threads on the thread pool.
		/// </summary>
		private void ShowThreadPool()
		{
			int workerThreadsAvailable, completionPortThreadsAvailable;
			ThreadPool.GetAvailableThreads(out workerThreadsAvailable, out completionPortThreadsAvailable);
			int workerThreadsMin, completionPortThreadsMin;
			ThreadPool.GetMinThreads(out workerThreadsMin, out completionPortThreadsMin);
			int workerThreadsMax, completionPortThreadsMax;
			ThreadPool.GetMaxThreads(out workerThreadsMax, out completionPortThreadsMax);
			Console.WriteLine("Worker Threads ..........  Min:{0} Max{1} Available{2}", 
				workerThreadsMin, workerThreadsMax, workerThreadsAvailable);
			Console.WriteLine("Completion Port Threads .. Min:{0} Max{1} Available{2}", 
				completionPortThreadsMin, completionPortThreadsMax, completionPortThreadsAvailable); 
		}

		/// <summary>
		/// Shows the run time statistics.
		/// </summary>
		private void ShowRunTimes()
		{
            Console.WriteLine("{0} High resolution timers", Stopwatch.IsHighResolution ? "Using" : "Not using");
            Console.WriteLine();
			Console.WriteLine("Event wait 1ms test");
			foreach (KeyValuePair<ThreadPriority, LatencyStatistics> stat in this.priorityStatistics)
			{
				Console.WriteLine("    {0} {1}", stat.Key, stat.Value);
			}
		}

		/// <summary>
		/// Resets the statistics.
		/// </summary>
		private void ResetRunTimes()
		{

			foreach (KeyValuePair<ThreadPriority, LatencyStatistics> stat in this.priorityStatistics)
			{
				stat.Value.Reset();
			}
		}

		/// <summary>
		/// Starts a thread that throws an unhandled exception.
		/// </summary>
		private void CauseChaos()
		{
            // The exception is not caught anywhere, so it goes to the process's unhandled
            // exception handling.
            new Thread(ThrowChaos).Start();
		}

		/// <summary>
		/// Installs the latency performance counters.
		/// </summary>
		private void InstallCounters()
		{
			if (ProcessUtil.IsInDevelopmentMode)
			{
				// An existing category is deleted first, because counters cannot be added to an
				// existing category.
				if (PerformanceCounterCategory.Exists("PRIRORA Latency"))
				{
					Console.WriteLine("Removing previous version of \"PRIRORA Latency\" category...");
					PerformanceCounterCategory.Delete("PRIRORA Latency");
					Console.WriteLine("Removed.");
				}

				Console.WriteLine("Installing \"PRIRORA Latency\" categroy...");
				if (!PerformanceCounterCategory.Exists("PRIRORA Latency"))
				{
					this.CreateCounters();
				}

				// Counters are opened only when each measuring thread starts, hence the restart.
				Console.WriteLine("Installed. You must restart this application to enable monitoring.");
				Console.WriteLine("Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Latency\"");
			}
		}


		/// <summary>
		/// Measures the latency of a thread with the given priority until the application shuts down.
		/// </summary>
		/// <param name="dispatcherPriority">The thread priority.</param>
		private void MeasureLatency(object dispatcherPriority)
		{
			StoreEventArgsStubLoader.QuoteOptions();
			var thisPriority = (ThreadPriority)dispatcherPriority;
            PerformanceCounter counter = null;
            PerformanceCounter max = null;
            if (ProcessUtil.IsInDevelopmentMode)
            {
                // try and install the counters to see what's going on
                try
                {
                    if (PerformanceCounterCategory.Exists("PRIRORA Latency"))
                    {
                        // The instance name is the AppDomain name, so each running app gets its
                        // own instance in the multi-instance category.
                        counter = new PerformanceCounter("PRIRORA Latency", this.GetMaxLatencyName(thisPriority), AppDomain.CurrentDomain.FriendlyName, false);
                        max = new PerformanceCounter("PRIRORA Latency", this.GetOverallLatencyName(thisPriority), AppDomain.CurrentDomain.FriendlyName, false);
                    }
                }
                catch (Exception ex)
                {
                    traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error checking if performace counter for latency exists: {0}", ex); 
                }
            }

            try
            {
				// The threshold is in seconds, e.g. 5 delays measuring by 5000 ms.
				Thread.Sleep(this.expectedThreshold * 1000);
                long start = Stopwatch.GetTimestamp();
                long maxReset = Stopwatch.GetTimestamp();
				// Starts below every real value so the first measurement becomes the window
				// maximum.
				long maxTicks = long.MinValue;
                var myEvents = new AutoResetEvent(false);
                while (!NodeDictionaryStubLoader.ApplicationIsShuttingDown)
                {
                    // Nothing ever signals the event, so each loop waits the 1 ms timeout; the
                    // time measured is that wait plus the wake-up delay.
                    myEvents.WaitOne(1);
                    long finish = Stopwatch.GetTimestamp();
					this.priorityStatistics[thisPriority].Add(finish - start);

					if (counter != null && max != null)
					{
						if (finish - start > maxTicks)
						{
							maxTicks = finish - start;
						}

						// Counters are written about once a second, e.g. when more than 1000 ms
						// passed since the last write.
						if (ConnectionScopeStubLoader.ConnectWindow(finish - maxReset) > 1000)
						{
							counter.RawValue = (long)ConnectionScopeStubLoader.ConnectWindow(maxTicks);
							max.RawValue = (long)ConnectionScopeStubLoader.ConnectWindow(this.priorityStatistics[thisPriority].Maximum);
							// The window maximum restarts at the current value, not at
							// long.MinValue.
							maxTicks = finish - start;
							maxReset = finish;
						}
					}

                    var millisecondsElapsed = ConnectionScopeStubLoader.ConnectWindow(finish - start);
					// Over 100 ms is logged as a warning; 41 to 100 ms as information; 40 ms or
					// less is not logged.
					if (millisecondsElapsed > 100)
                    {
						traceSource.TraceEvent(TraceEventType.Warning, 0, "{0} priority thread ran after {1}ms", thisPriority, ConnectionScopeStubLoader.ConnectWindow(finish - start));

                        if (thisPriority == ThreadPriority.Normal)
                        {
                            // only send status msg for normal priority threads otherwise flood
                            this.SendStatusMessage(string.Format("{0} thread latency of {1}", ProcessUtil.ExecutableName, millisecondsElapsed));
                        }
                    }
					else if (millisecondsElapsed > 40)
                    {
                        // report if thread has to wait for more than 40ms - might indicate excessive activity
						traceSource.TraceEvent(TraceEventType.Information, 0, "{0} priority thread ran after {1}ms", thisPriority, ConnectionScopeStubLoader.ConnectWindow(finish - start));

                        if (thisPriority == ThreadPriority.Normal)
                        {
                            // only send status msg for normal priority threads otherwise flood
                            this.SendStatusMessage(string.Format("{0} thread latency of {1}", ProcessUtil.ExecutableName, millisecondsElapsed));
                        }
                    }

                    // The timestamp is taken after logging, so tracing time is not counted in the
                    // next measurement.
                    start = Stopwatch.GetTimestamp();
                }
            }
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "Latency checking thread exits due to {0}", ex); 
			}
		}

		/// <summary>
		/// Sends the message to the status bar handler if latency messages are shown.
		/// </summary>
		/// <param name="message">The message.</param>
		private void SendStatusMessage(string message)
		{
			if (!this.showLatencyMessages)
			{
				return;
			}

			// The handler is copied to a local so an unsubscribe on another thread cannot null it
			// between the check and the call.
			LatencyMessageHandler temp = this.StatusMessageHandler;
			if (temp != null)
			{
				temp(message);
			}
		}

		/// <summary>
		/// Getc the max latency name.
		/// </summary>
		/// <param name="priority">The priority.</param>
		/// <returns>The counter name.</returns>
		private string GetMaxLatencyName(ThreadPriority priority)
		{
			// These names must match between CreateCounters and MeasureLatency or opening the
			// counters fails.
			return "Max " + priority + " latency in last second";
		}

		/// <summary>
		/// Gets the overall latency name.
		/// </summary>
		/// <param name="priority">The priority.</param>
		/// <returns>The counter name.</returns>
		private string GetOverallLatencyName(ThreadPriority priority)
		{
			return "Max " + priority + " latency";
		}

		/// <summary>
		/// Installs the counters.
		/// </summary>
		private void CreateCounters()
		{
			if (ProcessUtil.IsInDevelopmentMode)
			{
				var counters = new CounterCreationDataCollection();
				foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
				{
					var ctd = new CounterCreationData();
					ctd.CounterType = PerformanceCounterType.NumberOfItems32;
					ctd.CounterName = this.GetMaxLatencyName(priority);
					counters.Add(ctd);
				}

				foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
				{
					var ctd = new CounterCreationData();
					ctd.CounterType = PerformanceCounterType.NumberOfItems32;
					ctd.CounterName = this.GetOverallLatencyName(priority);
					counters.Add(ctd);
				}

				// Multi-instance lets several processes report under their own instance names.
				PerformanceCounterCategory.Create("PRIRORA Latency", "Show latency of threads", PerformanceCounterCategoryType.MultiInstance, counters);
			}
		}

		/// <summary>
		/// Causes something bad to happen.
		/// </summary>
		private static void ThrowChaos()
		{
			throw new Exception("Cause some unhandled exception chaos to see how the system copes with it.");
		}

		/// <summary>
		/// Encapsulats all work for a particular priority.
		/// </summary>
		private class LatencyStatistics
		{
			/// <summary>
			/// The total.
			/// </summary>
			private long total;

			/// <summary>
			/// The count.
			/// </summary>
			private int count;

			/// <summary>
			/// The minimum.
			/// </summary>
			private long minimum = long.MaxValue;

			/// <summary>
			/// The maximum.
			/// </summary>
			private long maximum = long.MinValue;

			/// <summary>
			/// Initializes a new instance of the <see cref="LatencyStatistics"/> class.
			/// </summary>
			public LatencyStatistics()
			{
			}

			/// <summary>
			/// Gets the maximum.
			/// </summary>
			public long Maximum
			{
				get
				{
					return this.maximum;
				}
			}

			/// <summary>
			/// Implements the add.
			/// </summary>
			/// <param name="value">The value.</param>
			public void Add(long value)
			{
				// fast comparison enough without bothering with interlocking as this is theoretically single-threaded
				// and even if not we don't mind missing the odd value.
				if (value < this.minimum)
				{
					// Writes are not synchronized; a Reset from the console may overlap an Add.
					this.minimum = value;
				}

				if (value > this.maximum)
				{
					this.maximum = value;
				}

				this.total += value;
				this.count++;
			}

			/// <summary>
			/// Resets this instance.
			/// </summary>
			public void Reset()
			{
				this.minimum = long.MaxValue;
				this.maximum = long.MinValue;
				this.total = 0;
				this.count = 0;
			}

			/// <summary>
			/// Returns a <see cref="System.String"/> that represents this instance.
			/// </summary>
			/// <returns>
			/// A <see cref="System.String"/> that represents this instance.
			/// </returns>
			public override string ToString()
			{
				// Without this check the average would divide by zero.
				if (this.count == 0)
				{
					return "No data";
				}

				return string.Format("Min {0} Max {1} Ave {2}", 
					ConnectionScopeStubLoader.ConnectWindow(this.minimum), 
					ConnectionScopeStubLoader.ConnectWindow(this.maximum), 
					ConnectionScopeStubLoader.ConnectWindow(this.total / this.count));
			}
		}

		/// <summary>
		/// Latency message notification delegate
		/// </summary>
		/// <param name="message">The message.</param>
		public delegate void LatencyMessageHandler(string message);
	}
}
