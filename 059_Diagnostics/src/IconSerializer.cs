/*
 * Measures how late threads of each priority wake from a 1 ms wait, and reports the results
 * through diagnostics console commands and, optionally, performance counters. The constructor
 * registers the commands, creates one LatencyStats per ThreadPriority value and then starts one
 * background thread per priority, each running MonitorLatency. Each thread sleeps for startDelay
 * seconds and then loops until ProcessUtil.DisconnectPlugin is set. On every pass it adds the
 * measured interval, in Stopwatch ticks, to its priority's stats and traces slow wake-ups; when
 * both counters opened, it also publishes maxima to the "PRIRORA Latency" category. The RUn and
 * REset commands read and clear the same stats objects while the threads keep writing to them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
	public class IconSerializer
	{
        #region core

		/// <summary>
		/// Static, so all instances and all monitor threads share it; MonitorLatency sends
		/// warnings, information and errors here.
		/// </summary>
		private static readonly SeverityTraceSource severity = 
            new SeverityTraceSource("ThreadTest", true);

		/// <summary>
		/// Public field that callers may assign; while it is null, LogEvent drops every message.
		/// </summary>
		public LineLayout categorySet;

		/// <summary>
		/// Holds one entry per ThreadPriority, all added in the constructor before any monitor
		/// thread starts, so afterwards the dictionary itself is only read; each thread writes only
		/// to its own priority's LatencyStats.
		/// </summary>
		private readonly Dictionary<ThreadPriority, LatencyStats> latencies = new Dictionary<ThreadPriority, LatencyStats>();

		/// <summary>
		/// Seconds each monitor thread waits before measuring; for example, a constructor argument
		/// of 5 gives a Thread.Sleep of 5000 ms.
		/// </summary>
		private readonly int startDelay;

		/// <summary>
		/// Static; the first CauseChaos call assigns it, and every later chaos thread reuses it.
		/// </summary>
		private static ThreadStart chaosMethod;

        public IconSerializer(int categorySet=0)
        {
            // commands for diagnostics console
            var atom = Singleton<DeploymentFactory>.Instance.ResolveToolbar("Threadtest", "The Thread Tester.");
            atom.ConnectFunction(new OptionsSet("RUn", "Show minimum and maximum run times", ShowRunTimes));
            atom.ConnectFunction(new OptionsSet("REset", "Reset minimum and maximum runtimes", ResetRunTimes));
            atom.ConnectFunction(new OptionsSet("Chaos", "Try and cause an unhandled exception", CauseChaos));
            atom.ConnectFunction(new OptionsSet("POol", "Show available Threadpool threads", ShowPool));
            atom.
                ConnectFunction(new OptionsSet
                            (
                                "POolMIn",
                                "Set the minimum number of Threadpool threads <worker> <completion port>",
                                SetMinThreads,
                                new ContextScope("worker min", "Min Number of worker threads"),
                                new ContextScope("completion port min", "Min number of completion port threads")
                            ));
            atom.
                ConnectFunction(new OptionsSet
                            (
                                "POolMAx",
                                "Set the maximum number of Threadpool threads <worker> <completion port>",
                                SetMaxThreads,
                                new ContextScope("worker max", "Max Number of worker threads"),
                                new ContextScope("completion port max", "Max number of completion port threads")
                            ));
            // Install is offered only when ProcessUtil.TestSolution is set; InstallCounters and
            // CreateCounters repeat the same check.
            if (ProcessUtil.TestSolution)
            {
                atom.ConnectFunction(new OptionsSet("Install", "Install counters so latency can be monitored from perfmon.", InstallCounters));
            }
			

            this.startDelay = categorySet;

            // Every priority must be present before the second loop starts any thread, because
            // MonitorLatency indexes latencies by its priority from its first pass.
            foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
            {
                latencies.Add(priority, new LatencyStats());
            }

            foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
			{
				// Background threads, so they do not keep the process alive; the priority is
				// passed as the start argument, and MonitorLatency casts it back.
				Thread analyser = new Thread(MonitorLatency);
                analyser.IsBackground = true;
                analyser.Priority = priority;
                analyser.Name = "EventThreadtest " + priority;

				analyser.Start(priority);
                Utils.ConfigService.UncheckDomain(analyser);
            }
        }


        /// <summary>
        /// The option names must match the ContextScope names registered for POolMAx in the
        /// constructor. ThreadPool.SetMaxThreads leaves the limits unchanged when it rejects
        /// values, such as a maximum below the current minimum.
        /// </summary>
        private void SetMaxThreads(CommandTree arguments)
        {
            int worker;
            arguments.ViewOptions("worker max", out worker);
            int cp;
            arguments.ViewOptions("completion port max", out cp);

            ThreadPool.SetMaxThreads(worker, cp);
        }

        /// <summary>
        /// Handles POolMIn the same way; ThreadPool.SetMinThreads likewise rejects minimums above
        /// the current maximums.
        /// </summary>
        private void SetMinThreads(CommandTree arguments)
        {
            int worker;
            arguments.ViewOptions("worker min", out worker);
            int cp;
            arguments.ViewOptions("completion port min", out cp);

            ThreadPool.SetMinThreads(worker, cp);
        }

        /// <summary>
        /// GetAvailableThreads reports the maximum minus the threads in use, so on an idle pool
        /// Available equals Max.
        /// </summary>
        private void ShowPool()
        {
            int workerThreads, completionPortThreads;
            ThreadPool.GetAvailableThreads(out workerThreads, out completionPortThreads);
            int minWorker, minIOC;
            ThreadPool.GetMinThreads(out minWorker, out minIOC);
            int maxWorker, maxIOC;
            ThreadPool.GetMaxThreads(out maxWorker, out maxIOC);
            Console.WriteLine("Worker Threads .........." +
                "  Min:{0} " +
                "Max{1} " +
                "Available{2}", minWorker, maxWorker, workerThreads);

            Console.WriteLine("Completion Port Threads .. " +
                "Min:{0} " +
                "Max{1} " +
                "Available{2}", minIOC, maxIOC, completionPortThreads);
        }

		private void ShowRunTimes()
		{
            // Tells whether the tick values behind every figure come from a high-resolution
            // counter or from the system timer.
            Console.WriteLine("{0} High resolution timers", Stopwatch.IsHighResolution ? "Using" : "Not using");
            Console.WriteLine();
            Console.WriteLine("Event wait 1ms test");
            foreach (KeyValuePair<ThreadPriority, LatencyStats> pair in latencies)
			{
				// Each value prints through LatencyStats.ToString as Min, Max and Ave.
				Console.WriteLine("    {0} {1}", pair.Key, pair.Value);
			}
		}

		private void ResetRunTimes()
		{
			// Resets each LatencyStats in place, so the dictionary and the running threads keep
			// the same objects.
			foreach (KeyValuePair<ThreadPriority, LatencyStats> pair in latencies)
			{
				pair.Value.Reset();
			}
		}

		private  void CauseChaos()
		{
			if(chaosMethod==null)
			{
				chaosMethod = ThrowChaos;
			}

			// The new thread runs ThrowChaos with no handler, so the exception leaves the thread
			// and reaches the runtime's unhandled-exception handling, which by default ends the
			// process.
			Thread unHandler = new Thread(chaosMethod);
			unHandler.Start(); 
		}

        private void InstallCounters()
        {
            if (ProcessUtil.TestSolution)
            {
                // The existing category is deleted first so CreateCounters can define it again;
                // PerformanceCounterCategory.Create fails on an existing category, which the
                // second Exists check avoids.
                if (PerformanceCounterCategory.Exists("PRIRORA Latency"))
                {
                    Console.WriteLine("Removing previous version of \"PRIRORA Latency\" category...");
                    PerformanceCounterCategory.Delete("PRIRORA Latency");
                    Console.WriteLine("Removed.");
                }

                Console.WriteLine("Installing \"PRIRORA Latency\" categroy...");
                if (!PerformanceCounterCategory.Exists("PRIRORA Latency"))
                {
                    CreateCounters();
                }
                // Monitor threads open their counters only once, before their loop, so the new
                // counters get values only after a restart.
                Console.WriteLine("Installed. You must restart this application to enable monitoring.");
                Console.WriteLine("Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Latency\"");
            }
        }
        
        /// <summary>
        /// Counters are opened only when TestSolution is set and the category exists. A failure
        /// here is traced and leaves one or both gauges null, and the publishing block runs only
        /// when both are set.
        /// </summary>
        private void MonitorLatency(Object state)
		{
			Utils.ConfigService.UncheckDomain();
			ThreadPriority priority = (ThreadPriority) state;
			
			PerformanceCounter minGauge = null;
			PerformanceCounter maxGauge = null;
            if (ProcessUtil.TestSolution)
            {
                try
                {
                    if (PerformanceCounterCategory.Exists("PRIRORA Latency"))
                    {
                        // minGauge is bound to the GetMaxLatCounter name and later receives the
                        // recent maximum; maxGauge is bound to the GetMinLatCounter name and
                        // receives the running maximum. Instances are named by the AppDomain
                        // friendly name, which the MultiInstance category allows.
                        PerformanceCounter min =
                            new PerformanceCounter("PRIRORA Latency", GetMaxLatCounter(priority), AppDomain.CurrentDomain.FriendlyName);
                        min.ReadOnly = false;
                        minGauge = min;

                        PerformanceCounter max =
                            new PerformanceCounter("PRIRORA Latency", GetMinLatCounter(priority), AppDomain.CurrentDomain.FriendlyName);
                        max.ReadOnly = false;
                        maxGauge = max;
                    }
                }
                catch (Exception e)
                {
                    severity.TraceEvent(TraceEventType.Error, 0, "Error checking if performace counter for latency exists: {0}", e);
                }
            }

            try
			{
				Thread.Sleep(startDelay*1000);
                
				// previous marks the end of the last pass; gcDelay marks the last counter publish,
				// so the first publish comes one window after the loop starts.
				long previous = Stopwatch.GetTimestamp();
                long gcDelay = Stopwatch.GetTimestamp();

                // Starting at Int64.MinValue makes the first interval always become the recent
                // maximum.
                long maxLat = Int64.MinValue;

				// The event is local and never signaled, so WaitOne always returns after its 1 ms
				// timeout. The measured interval is that timeout plus any delay before this thread
				// runs again. The using disposes the event when the loop ends or throws.
				using (AutoResetEvent processEvent = new AutoResetEvent(false))
				while(!ProcessUtil.DisconnectPlugin)
				{
					processEvent.WaitOne(1);
					long start = Stopwatch.GetTimestamp();
					latencies[priority].Add(start - previous);

                    if ((minGauge != null) && (maxGauge != null))
                    {
                        if ((start - previous) > maxLat)
                        {
                            maxLat = (start - previous);
                        }
                        // Once HideFunction of the ticks since the last publish exceeds 1000, both
                        // counters are written and the window restarts: maxLat takes the current
                        // interval and gcDelay moves to now.
                        if (Utils.AssistantTree.HideFunction(start - gcDelay) > 1000f)
                        {
                            minGauge.RawValue = (long)Utils.AssistantTree.HideFunction(maxLat);
                            maxGauge.RawValue = (long)Utils.AssistantTree.HideFunction(latencies[priority].Max);
                            maxLat = start - previous;
                            gcDelay = start;
                        }
                    }

					// Above 100 traces a warning, and above 40 up to 100 traces information; at 40
					// or below nothing is logged. Only Normal priority also forwards the message
					// to LogEvent.
					float latency = Utils.AssistantTree.HideFunction(start-previous);
					if(latency>100f)
					{
						severity.TraceEvent(TraceEventType.Warning, 0, "{0} priority thread ran after {1}ms", priority, Utils.AssistantTree.HideFunction(start - previous));
						if(priority == ThreadPriority.Normal)
						{
							LogEvent(string.Format("{0} thread latency of {1}",ProcessUtil.DeployAddin, latency));
						}
					}
					else  if(latency > 40f)
					{
						severity.TraceEvent(TraceEventType.Information, 0, "{0} priority thread ran after {1}ms", priority, Utils.AssistantTree.HideFunction(start - previous));
						if(priority == ThreadPriority.Normal)
						{
							LogEvent(string.Format("{0} thread latency of {1}",ProcessUtil.DeployAddin, latency));
						}
					}

					// Taken after the tracing and counter work, so their cost is not counted in
					// the next interval.
					previous = Stopwatch.GetTimestamp();
				}
			}
			catch(Exception e)
			{
				// Any exception ends monitoring for this priority only; the other threads keep
				// running.
				severity.TraceEvent(TraceEventType.Error, 0, "Latency checking thread exits due to {0}", e);
			}
			finally
			{
				// Runs whether the loop ended normally or by exception, and also disposes a gauge
				// that opened before the other one failed.
				if (minGauge != null) minGauge.Dispose();
				if (maxGauge != null) maxGauge.Dispose();
			}
		}
		#endregion
		
		#region logevent
		private void LogEvent(string message)
		{
			if(!ProcessUtil.TestSolution) 
			{
				return;
			}
			// Copying the field to a local means that setting it to null between the check and the
			// call cannot cause a call through null.
			var atom = categorySet; 
			if (atom != null)
				atom(message);
		}

        /// <summary>
        /// CreateCounters and MonitorLatency both get counter names from these two methods, so the
        /// names match; for example, Normal gives "Max Normal latency in last second" and "Max
        /// Normal latency".
        /// </summary>
        private string GetMaxLatCounter(ThreadPriority priority)
        {
            return string.Format("Max {0} latency in last second", priority);
        }

        private string GetMinLatCounter(ThreadPriority priority)
        {
            return string.Format("Max {0} latency", priority);
        }

        /// <summary>
        /// Builds two NumberOfItems32 counters per ThreadPriority value, first all the per-second
        /// ones and then all the overall ones, and registers them as one multi-instance category.
        /// </summary>
        private void CreateCounters()
        {
            if (ProcessUtil.TestSolution)
            {
                CounterCreationDataCollection counters = new CounterCreationDataCollection();
                
                foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
                {
                    CounterCreationData maxLat = new CounterCreationData();
                    maxLat.CounterType = PerformanceCounterType.NumberOfItems32;
                    maxLat.CounterName = GetMaxLatCounter(priority);
                    counters.Add(maxLat);
                }

                foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
                {
                    CounterCreationData minLat = new CounterCreationData();
                    minLat.CounterType = PerformanceCounterType.NumberOfItems32;
                    minLat.CounterName = GetMinLatCounter(priority);
                    counters.Add(minLat);
                }

                PerformanceCounterCategory.Create("PRIRORA Latency", "Show latency of threads", PerformanceCounterCategoryType.MultiInstance, counters);
            }
        }

        #endregion
        #region Overshorts
		private static void ThrowChaos()
		{
			throw new Exception("Cause some unhandled exception chaos to see how the system copes with it.");
		}

		/// <summary>
		/// Keeps the running min, max, total and count of intervals in ticks. Min and max start at
		/// opposite sentinels so the first Add sets both; for example, Add(10) then Add(13) gives
		/// min 10, max 13, total 23, calls 2 and an integer average of 11.
		/// </summary>
		private class LatencyStats
		{
			public LatencyStats()
			{}

			long min = long.MaxValue;
			long max = long.MinValue;
			long total = 0;
			int calls = 0;

            public long Max
            {
                get { return max; }
            }

			public void Add(long latency)
			{
				if(latency<min)
				{
					min = latency;
				}

				if(latency>max)
				{
					max = latency;
				}

				total += latency;
				calls++;
			}

			public void Reset()
			{
				min = long.MaxValue;
				max = long.MinValue;
				total = 0;
				calls = 0;
			}

			public override string ToString()
			{
				// Before any Add, or right after Reset, min and max still hold the sentinels and
				// are printed through HideFunction as they are; the zero-calls check keeps the
				// average from dividing by zero.
				return "Min " + Utils.AssistantTree.HideFunction(min) + 
					" Max " + Utils.AssistantTree.HideFunction(max) + 
					" Ave " + Utils.AssistantTree.HideFunction(calls == 0 ? 0 : total / calls);
			}
		}

        
        /// <summary>
        /// Signature of the categorySet field, which LogEvent calls with each message.
        /// </summary>
        public delegate void LineLayout(string message);
		#endregion
	}
}
