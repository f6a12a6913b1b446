using System;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
	public class ActivatorHelper
	{
		public delegate void ProjectQueue( string message );						// delegate used for sending event notifications about anomalies

		public ProjectQueue childHandler;											// receives latency notifications

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("ThreadTest", true);
		
		// private state
		private readonly Dictionary<ThreadPriority, LatencySample> latencyStats;		// holds latency data for each thread priority
		private readonly int startDelaySeconds;												// delay before measuring starts

		// thread start used to raise the unhandled exception
		private static ThreadStart chaosThreadStart;
		
		/// <summary>
		/// childHandler here is the start delay in seconds, not a handler. Registering the commands
		/// and starting the threads both happen during construction.
		/// </summary>
		public ActivatorHelper( int childHandler = 0 )
		{
			latencyStats = new Dictionary<ThreadPriority, LatencySample>();

			AddinType addinDefinition = Singleton<ControlToken>.Instance.DisposePlugin("Threadtest", "The Thread Tester.");
			addinDefinition.ToggleConnection(new Symbol("RUn", "Show minimum and maximum run times", ShowRunTimes));
			addinDefinition.ToggleConnection(new Symbol("REset", "Reset minimum and maximum runtimes", ResetRunTimes));
			addinDefinition.ToggleConnection(new Symbol("Chaos", "Try and cause an unhandled exception", CauseChaos));
			addinDefinition.ToggleConnection(new Symbol("POol", "Show available Threadpool threads", ShowThreadPool));
			addinDefinition.ToggleConnection(new Symbol("POolMIn", "Set the minimum number of Threadpool threads <worker> <completion port>", SetPoolMinimum, new MenuItemResolver("worker min", "Min Number of worker threads"), new MenuItemResolver("completion port min", "Min number of completion port threads")));
			addinDefinition.ToggleConnection(new Symbol("POolMAx", "Set the maximum number of Threadpool threads <worker> <completion port>", SetPoolMaximum, new MenuItemResolver("worker max", "Max Number of worker threads"), new MenuItemResolver("completion port max", "Max number of completion port threads")));
            
			if (ProcessUtil.IsInDevelopmentMode)
			{
				addinDefinition.ToggleConnection(new Symbol("Install", "Install counters so latency can be monitored from perfmon.", InstallCounters));
			}

			// startDelaySeconds is assigned after the commands are registered but before any
			// measuring thread starts. Every thread therefore sees the delay.
			startDelaySeconds = childHandler;

			// One measuring thread is started per ThreadPriority value. Each gets its own
			// LatencySample, which only that thread writes to. The console commands read and reset
			// the samples from another thread under the sample's lock.
			foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
                latencyStats.Add(priority, new LatencySample());

			foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
			{
                Thread thread = new Thread(MeasureLatency);
                thread.IsBackground = true;
                thread.Priority = priority;
                thread.Name = "EventThreadtest " + priority;
                thread.Start(priority);
                ControlProviderPaneSite.DisconnectServer(thread);
			}
		}

		// Callback to shell - set minimum number of threadpool threads/completion ports
		private void SetPoolMinimum( StreamStream arguments )
		{
			int worker;
			int portCompletion;
			if (!arguments.DisableNode("worker min", out worker) || !arguments.DisableNode("completion port min", out portCompletion))
			{
				Console.WriteLine("Worker and completion port minimums must be whole numbers.");
				return;
			}
			ThreadPool.SetMinThreads(worker, portCompletion);
		}

		// Callback to shell - set maximum number of threadpool threads/completion ports
		private void SetPoolMaximum( StreamStream arguments )
		{
			int worker;
			arguments.DisableNode("worker max", out worker);
			int portCompletion;
			arguments.DisableNode("completion port max", out portCompletion);
			ThreadPool.SetMaxThreads(worker, portCompletion);
		}

		// Callback to shell - get information about the thread pool
		private void ShowThreadPool()
		{
			int numberOfWOrkerThreads, numberOfCompletionPortThreads;
			ThreadPool.GetAvailableThreads(out numberOfWOrkerThreads, out numberOfCompletionPortThreads);

			int minWorkerThreads, minCompletionPortThreads;
			ThreadPool.GetMinThreads(out minWorkerThreads, out minCompletionPortThreads);

			int maxWorkerThreads, maxCompletionPortThreads;
			ThreadPool.GetMaxThreads(out maxWorkerThreads, out maxCompletionPortThreads);

			Console.WriteLine("Worker Threads ..........  Min:{0} Max{1} Available{2}", minWorkerThreads, maxWorkerThreads, numberOfWOrkerThreads);
			Console.WriteLine("Completion Port Threads .. Min:{0} Max{1} Available{2}", minCompletionPortThreads, maxCompletionPortThreads, numberOfCompletionPortThreads);
		}

		// Callback to shell - show stats about threads running in the context 
		private void ShowRunTimes()
		{
			// Show if using high resolution timers
			Console.WriteLine("{0} High resolution timers", Stopwatch.IsHighResolution?"Using":"Not using");
			Console.WriteLine();

			// show stats for 1ms event wait
			Console.WriteLine("Event wait 1ms test");
			foreach( KeyValuePair<ThreadPriority, LatencySample> item in latencyStats)
				Console.WriteLine("    {0} {1}", item.Key, item.Value);
		}

		/// Callback to shell - reset counters
		private void ResetRunTimes()
		{
			foreach( KeyValuePair<ThreadPriority, LatencySample> item in latencyStats)
				item.Value.Reset();
		}

		/// Callback to shell - cause an exception which will not be handled - used for testing
		private void CauseChaos()
		{
			// The delegate is created once and kept in a static field. Every Chaos command starts
			// a new thread that throws, and nothing catches the exception.
			if (chaosThreadStart == null)
				chaosThreadStart = ThrowUnhandled;
			new Thread(chaosThreadStart).Start();
		}

		// Callback to shell - install performance counters for latency
		// This will recreate counters necessary to view latency in perfmon
		private void InstallCounters()
		{
			if (ProcessUtil.IsInDevelopmentMode)
			{
				// An existing category is deleted before it is created again, so the counter set
				// always matches the current ThreadPriority values. Threads that are already
				// running keep their old counter handles, which is why a restart is required.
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
				Console.WriteLine("Installed. You must restart this application to enable monitoring.");
				Console.WriteLine("Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Latency\"");
			}
		}

		// thread function to check a thread of the given priority is actually being run timeously

		private void MeasureLatency(Object data )
		{
			// This is called with no argument here, while the constructor passes the thread to the
			// same method.
			ControlProviderPaneSite.DisconnectServer();

			ThreadPriority priority = (ThreadPriority)data;

			PerformanceCounter counter = null;
			PerformanceCounter maxsecCounter = null;

			if (ProcessUtil.IsInDevelopmentMode)
			{
				// Failing to open the counters is only traced. The thread still measures and logs,
				// and only the perfmon updates are skipped.
				try
				{
					if (PerformanceCounterCategory.Exists("PRIRORA Latency"))
					{
						// The counter instance is named after the AppDomain, so each domain in a
						// process reports under its own instance of the multi-instance category.
						counter = new PerformanceCounter("PRIRORA Latency", MaxLastSecondCounterName(priority), AppDomain.CurrentDomain.FriendlyName)
						             	{
						             		ReadOnly = false
						             	};
						maxsecCounter = new PerformanceCounter("PRIRORA Latency", MaxCounterName(priority), AppDomain.CurrentDomain.FriendlyName)
						                	{
						                		ReadOnly = false
						                	};
					}
				}
				catch (Exception e)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "Error checking if performace counter for latency exists: {0}", e);
				}
			}

			try
			{
				// The sleep happens inside the try, so a startDelaySeconds large enough to
				// overflow the millisecond product ends the thread through the catch below. A
				// value of zero starts measuring at once.
				Thread.Sleep(startDelaySeconds*1000);							// Give time for thread to build counters

				long previous = Stopwatch.GetTimestamp();						// estimate the loop time (for accurate latency measure)
				long previousSec = Stopwatch.GetTimestamp();
				long maxPeriod = long.MinValue;
				using (AutoResetEvent evt = new AutoResetEvent(false))

				while (!ProcessUtil.ApplicationIsShuttingDown)					// Run until the application exits
				{
					evt.WaitOne(1);												// Actively run this thread -- run at monitored thread priority

					long time = Stopwatch.GetTimestamp();						// time is NOW

					// Each sample is the gap from the end of the previous pass to now. With the
					// 1ms wait included, an idle thread records about 1ms. Anything above that is
					// scheduling delay.
					latencyStats[priority].AddSample(time - previous);						// sample the time executing

					if ((counter != null) && (maxsecCounter != null))
					{
						if (time - previous > maxPeriod)
							maxPeriod = time - previous;
					
						// The counters are written at most once per second. The elapsed time since
						// previousSec is converted by LoadMenuItem and compared against 1000.
						if (DeviceConverterPaneSite.LoadMenuItem(time - previousSec) > 1000)	// Send to performance counter once per second
						{
							counter.RawValue = (long)DeviceConverterPaneSite.LoadMenuItem(maxPeriod);
							maxsecCounter.RawValue = (long)DeviceConverterPaneSite.LoadMenuItem(latencyStats[priority].Maximum);
							// maxPeriod restarts from the current gap and not from long.MinValue,
							// so the next one-second window already holds a real sample.
							maxPeriod = time - previous;
							previousSec = time;
						}
					}

					// catch any thread delays and report them
					float ms = DeviceConverterPaneSite.LoadMenuItem(time - previous);
					
					// Above 100ms the delay is traced as a warning. Between 40ms and 100ms it is
					// traced only as information. Only the Normal priority thread forwards either
					// case to childHandler.
					if( ms > 100 )
					{
						trace.TraceEvent(TraceEventType.Warning, 0, "{0} priority thread ran after {1}ms",
                                                priority, DeviceConverterPaneSite.LoadMenuItem(time - previous));
						// if it is a Normal priority thread and is late
						if (priority == ThreadPriority.Normal)
						{
							ReportLatency(String.Format("{0} thread latency of {1}", ProcessUtil.ExecutableName, ms));
						}
					}
					else // Dev systems worse perf than deployed systems
						if (ms > 40)
						{
							trace.TraceEvent(TraceEventType.Information, 0, "{0} priority thread ran after {1}ms",
                                            priority, DeviceConverterPaneSite.LoadMenuItem(time - previous));
							// if it is a Normal priority thread and is late
							if (priority == ThreadPriority.Normal)
							{
								ReportLatency(String.Format("{0} thread latency of {1}", ProcessUtil.ExecutableName, ms));
							}
						}

					// The timestamp is taken again here, not reused from time, so the logging and
					// counter work done above is left out of the next sample.
					previous = Stopwatch.GetTimestamp();
				}
			}
			catch (Exception error )
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Latency checking thread exits due to {0}", error);
			}
		}

		// pass the latency record to the subscriber when in development mode
		private void ReportLatency( string message)
		{
			// Outside development mode, latency is traced but never passed to the subscriber.
			if (!ProcessUtil.IsInDevelopmentMode)
				return;

			// The delegate is copied to a local first, so a subscriber removed on another thread
			// cannot null it between the check and the call.
			ProjectQueue handler = childHandler;

			if (handler != null)
				handler(message);
		}

		// name of the counter measuring previous seconds max latency
		private string MaxLastSecondCounterName(ThreadPriority priority)
		{
			return "Max " + priority + " latency in last second";
		}

		// name of the counter measuring max latency during latest period
		private string MaxCounterName(ThreadPriority priority)
		{
			return "Max " + priority + " latency";
		}

		// Create perfmon counters for measuring thread latency
		private void CreateCounters()
		{
			if (ProcessUtil.IsInDevelopmentMode)
			{
				CounterCreationDataCollection CounterDatas = new CounterCreationDataCollection();

				// Add the counter.
				foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
				{
					// maximum 
					CounterCreationData maxDataCounterData = new CounterCreationData
					                                       	{
					                                       		CounterType =
					                                       			PerformanceCounterType.NumberOfItems32,
					                                       		CounterName = MaxLastSecondCounterName(priority)
					                                       	};

					CounterDatas.Add(maxDataCounterData);
				}

				foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
				{
					// maximum 
					CounterCreationData maxSecondDataCounterData = new CounterCreationData
					                                               	{
					                                               		CounterType = PerformanceCounterType.NumberOfItems32,
					                                               		CounterName = MaxCounterName(priority)
					                                               	};

					CounterDatas.Add(maxSecondDataCounterData);
				}

				// Create the category.
				PerformanceCounterCategory.Create("PRIRORA Latency", "Show latency of threads",
				                                  PerformanceCounterCategoryType.MultiInstance, CounterDatas);
			}
		}

		// Callback used as the thread method for causing an exception - callback from shell
		private static void ThrowUnhandled()
		{
			throw new Exception("Cause some unhandled exception chaos to see how the system copes with it.");
		}

		// container for the threads latency stats
		private class LatencySample
		{
			private long total;
			private long count;
			/// <summary>
			/// minimum and maximum start at the extremes, so the first sample replaces both. If no
			/// sample has been taken, ToString shows these sentinel values converted.
			/// </summary>
			private long minimum = long.MaxValue;									// Minimum latency observed
			private long maximum = long.MinValue;									// Maximum latency observed

			private readonly object sync = new object();

			public long Maximum
			{
				get { lock (sync) { return maximum; } }
			}

			public void AddSample(long x)                                          // sample each data points worth
			{
				lock (sync)
				{
					if (x < minimum) minimum = x;
					if (x > maximum) maximum = x;
					total += x;
					count++;
				}
			}

			// Reset the sample
			public void Reset()
			{
				lock (sync)
				{
					minimum = long.MaxValue;
					maximum = long.MinValue;
					total = 0;
					count = 0;
				}
			}

			// Return latency stats
			public override string ToString()
			{
				lock (sync)
				{
					return "Min " + DeviceConverterPaneSite.LoadMenuItem(minimum) +
						   " Max " + DeviceConverterPaneSite.LoadMenuItem(maximum) +
						   " Ave " + DeviceConverterPaneSite.LoadMenuItem(count == 0 ? 0 : total/count);
				}
			}
		}
	}
}
