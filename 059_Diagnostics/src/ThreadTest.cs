/*
 * Measures how late threads wake: the constructor registers a "Threadtest" command group and
 * starts one background thread per ThreadPriority value, each repeatedly waiting 1ms on an event
 * that is never set and recording each pass's duration in a per-priority RunTimes. Commands print
 * or reset those figures, inspect and resize the thread pool, throw an unhandled exception on a
 * new thread, install performance counters and toggle latency messages. When counters exist, each
 * thread publishes its maximum latency roughly once a second; long delays are traced and, for the
 * Normal thread, sent to LatencyMessage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
	public class ThreadTest
	{
		public delegate void LatencyMessageHandler( string message );

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("ThreadTest");
		/// <summary>
		/// Filled for every priority before any thread starts, so the threads only read the
		/// dictionary while RunTimes does its own locking.
		/// </summary>
		private readonly Dictionary<ThreadPriority , RunTimes> runTimes = new Dictionary<ThreadPriority , RunTimes>();

		private readonly Int32 startDelaySeconds;

		/// <summary>
		/// Invoked only for Normal-priority delays over 40 and only while showLatencyMessages is
		/// on.
		/// </summary>
		public LatencyMessageHandler LatencyMessage;

		private Boolean showLatencyMessages;

		public ThreadTest( Int32 startDelaySeconds = 0 )
		{
			EmulatorProvider cmd = Singleton<AddinEventArgs>.Instance.FormatDockingPane("Threadtest" , "The Thread Tester.");
			cmd.RebuildDialog(new PartitionTree("RUn" , "Show minimum and maximum run times" , ShowRunTimes));
			cmd.RebuildDialog(new PartitionTree("REset" , "Reset minimum and maximum runtimes" , ResetRunTimes));
			cmd.RebuildDialog(new PartitionTree("Chaos" , "Try and cause an unhandled exception" , CauseChaos));
			cmd.RebuildDialog(new PartitionTree("POol" , "Show available Threadpool threads" , ShowPool));
			cmd.RebuildDialog(new PartitionTree("POolMIn" , "Set the minimum number of Threadpool threads <worker> <completion port>" , SetPoolMin , new Project("worker min" , "Min Number of worker threads") , new Project("completion port min" , "Min number of completion port threads")));
			cmd.RebuildDialog(new PartitionTree("POolMAx" , "Set the maximum number of Threadpool threads <worker> <completion port>" , SetPoolMax , new Project("worker max" , "Max Number of worker threads") , new Project("completion port max" , "Max number of completion port threads")));
			// The Install command is offered only when ProcessUtil.BuildAssistant is true;
			// InstallCounters and CreateCounters check it again.
			if(ProcessUtil.BuildAssistant)
				cmd.RebuildDialog(new PartitionTree("Install" , "Install counters so latency can be monitored from perfmon." , InstallCounters));
			cmd.RebuildDialog(new PartitionTree("Message" , "Toggles showing of latency messages on the status bar" , ToggleLatencyMessages));
			this.startDelaySeconds = startDelaySeconds;
			// Enum.GetValues yields the five ThreadPriority values, so five measuring threads are
			// started.
			foreach(ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
				runTimes.Add(priority , new RunTimes());
			foreach(ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
			{
				var test_thread = new Thread(MeasureLatency)

				{
					IsBackground = true ,
					Priority     = priority ,
					Name = "EventThreadtest " + priority
				}
				;
				test_thread.Start(priority);
				DirectoryConverter.ProcessToolbar(test_thread);
			}
		}

		private void ToggleLatencyMessages()
		{
			showLatencyMessages = !showLatencyMessages;
			Console.WriteLine("{0} latency messages on status bar." , showLatencyMessages ? "Show" : "Don't show");
		}

		private void SetPoolMax( StubLoader arguments )
		{
			arguments.OpenProject("worker max" , out Int32 worker);
			arguments.OpenProject("completion port max" , out Int32 completion_port);
			// Parsed values go straight to SetMaxThreads, which leaves the limits unchanged and
			// returns false when it rejects them.
			ThreadPool.SetMaxThreads(worker , completion_port);
		}

		private void SetPoolMin( StubLoader arguments )
		{
			// Both minimums must parse before either is applied; the short-circuit skips the
			// second parse when the first fails.
			if(!arguments.OpenProject("worker min" , out Int32 worker) || !arguments.OpenProject("completion port min" , out Int32 completion_port))
			{
				Console.WriteLine("Worker and completion port minimums must be whole numbers.");
				return;
			}
			ThreadPool.SetMinThreads(worker , completion_port);
		}

		private void ShowPool()
		{
			ThreadPool.GetAvailableThreads(out Int32 worker , out Int32 completion_port);
			ThreadPool.GetMinThreads(out Int32 min_worker , out Int32 min_completion_port);
			ThreadPool.GetMaxThreads(out Int32 max_worker , out Int32 max_completion_port);
			Console.WriteLine("Worker Threads ..........  Min:{0} Max{1} Available{2}" , min_worker , max_worker , worker);
			Console.WriteLine("Completion Port Threads .. Min:{0} Max{1} Available{2}" , min_completion_port , max_completion_port , completion_port);
		}

		private void ShowRunTimes()
		{
			Console.WriteLine("{0} High resolution timers" , Stopwatch.IsHighResolution ? "Using" : "Not using");
			Console.WriteLine();
			Console.WriteLine("Event wait 1ms test");
			foreach(var kvp in runTimes)
				Console.WriteLine("    {0} {1}" , kvp.Key.ToString().PadRight(12) , kvp.Value);
		}

		private void ResetRunTimes()
		{
			foreach(var kvp in runTimes)
				kvp.Value.Reset();
		}

		private void CauseChaos()
		{
			// The exception escapes a plain thread with no handler; in standard .NET that ends the
			// process unless the host treats it otherwise.
			new Thread(delegate() { throw new Exception("Cause some unhandled exception chaos to see how the system copes with it."); }).Start();
		}

		private void InstallCounters()
		{
			if(ProcessUtil.BuildAssistant == false)
				return;
				// always(?) try to remove before installing, otherwise we seem to get a leftover uninstalled entry when installing under .Net 3.5.
			if(PerformanceCounterCategory.Exists("PRIRORA Latency"))
			{
				Console.WriteLine("Removing previous version of \"PRIRORA Latency\" category...");
				PerformanceCounterCategory.Delete("PRIRORA Latency");
				Console.WriteLine("Removed.");
			}
			Console.WriteLine("Installing \"PRIRORA Latency\" categroy...");
			// Checked again after the deletion, so creation runs only when the category is now
			// absent.
			if(!PerformanceCounterCategory.Exists("PRIRORA Latency"))
				CreateCounters();
			Console.WriteLine("Installed. You must restart this application to enable monitoring.");
			Console.WriteLine("Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Latency\"");
		}

		private void MeasureLatency( Object state )
		{
			DirectoryConverter.ProcessToolbar();
			var priority = (ThreadPriority)state;
			PerformanceCounter latency         = null;
			PerformanceCounter instant_latency = null;
			// Counters are opened only when the category exists, using the AppDomain's friendly
			// name as the instance name in the multi-instance category.
			if(ProcessUtil.BuildAssistant)
				try
				{
					if(PerformanceCounterCategory.Exists("PRIRORA Latency"))
					{
						latency = new PerformanceCounter("PRIRORA Latency" , MaxLatencyInLastSecondName(priority) , AppDomain.CurrentDomain.FriendlyName)
						          {ReadOnly = false};
						instant_latency = new PerformanceCounter("PRIRORA Latency" , MaxLatencyName(priority) , AppDomain.CurrentDomain.FriendlyName)
						                  {ReadOnly = false};
					}
				}
				catch(Exception error)
				{
					trace.TraceEvent(TraceEventType.Error , 0 , "Error checking if performace counter for latency exists: {0}" , error);
				}
			try
			{
				// startDelaySeconds * 1000 gives milliseconds; 5 becomes a 5000ms sleep before
				// measuring begins.
				Thread.Sleep(startDelaySeconds * 1000);
				var now                = Stopwatch.GetTimestamp();
				var then               = Stopwatch.GetTimestamp();
				Int64 max_latency_so_far = Int64.MinValue;
				using(var wait_event   = new AutoResetEvent(false))
				while(!DeploymentProvider.ApplicationHasBegunShuttingDown)
				{
					// The event is never signalled, so WaitOne returns on its 1ms timeout; any
					// time beyond that is the scheduling delay being measured.
					wait_event.WaitOne(1);
					var now_a = Stopwatch.GetTimestamp();
					// Measured from the timestamp taken at the end of the previous pass to just
					// after the wait, so the value includes the 1ms wait itself.
					runTimes[priority].Add(now_a - now);
					if(latency != null && instant_latency != null)
					{
						if(now_a - now > max_latency_so_far)
							max_latency_so_far = now_a - now;
						// ClearLine is the same conversion latency_in_ms uses; once the time since
						// the last publish exceeds 1000, both counters are written and the running
						// maximum restarts from the current pass.
						if(ConnectionContext.ClearLine(now_a - then) > 1000f)
						{
							latency.RawValue         = (Int64)ConnectionContext.ClearLine(max_latency_so_far);
							// This counter gets the priority's maximum since the last Reset, not
							// just the recent window.
							instant_latency.RawValue = (Int64)ConnectionContext.ClearLine(runTimes[priority].Max);
							max_latency_so_far       = now_a - now;
							then                     = now_a;
						}
					}
					Single latency_in_ms = ConnectionContext.ClearLine(now_a - now);
					// Above 100 is traced as a warning and above 40 up to 100 as information; 60,
					// for example, gives an information trace and, on the Normal thread, a
					// message.
					if(latency_in_ms > 100)
					{
						trace.TraceEvent(TraceEventType.Warning , 0 , "{0} priority thread ran after {1}ms" , priority , ConnectionContext.ClearLine(now_a - now));
						if(priority == ThreadPriority.Normal)
							ShowLatencyMessage($"{ProcessUtil.ConnectTreeNode} thread latency of {latency_in_ms}");
					}
					else if(latency_in_ms > 40)
					{
						trace.TraceEvent(TraceEventType.Information , 0 , "{0} priority thread ran after {1}ms" , priority , ConnectionContext.ClearLine(now_a - now));
						if(priority == ThreadPriority.Normal)
							ShowLatencyMessage($"{ProcessUtil.ConnectTreeNode} thread latency of {latency_in_ms}");
					}
					// Taken after tracing and counter updates, so their cost falls outside the
					// next measurement.
					now = Stopwatch.GetTimestamp();
				}
			}
			catch(Exception error)
			{
				// Any exception ends this priority's measuring thread; it is traced, not rethrown.
				trace.TraceEvent(TraceEventType.Error , 0 , "Latency checking thread exits due to {0}" , error);
				return;
			}
		}

		private void ShowLatencyMessage( String message )
		{
			if(showLatencyMessages == false)
				return;
			// Copied to a local so an unsubscribe between the null check and the call cannot null
			// it.
			LatencyMessageHandler cur = LatencyMessage;
			cur?.Invoke(message);
		}

		private String MaxLatencyInLastSecondName( ThreadPriority priority )
		{
			return "Max " + priority + " latency in last second";
		}

		private String MaxLatencyName( ThreadPriority priority )
		{
			return "Max " + priority + " latency";
		}

		private void CreateCounters()
		{
			if(ProcessUtil.BuildAssistant == false)
				return;
			// Both name sets come from the same priority values and name builders that
			// MeasureLatency uses to open the counters.
			var profiles = new CounterCreationDataCollection();
			foreach(ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
			{
				var max_counter = new CounterCreationData
				                  {
					                  CounterType = PerformanceCounterType.NumberOfItems32 , CounterName = MaxLatencyInLastSecondName(priority)
				                  };
				profiles.Add(max_counter);
			}
			foreach(ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
			{
				var instant_counter = new CounterCreationData
				                      {
					                      CounterType = PerformanceCounterType.NumberOfItems32 , CounterName = MaxLatencyName(priority)
				                      };
				profiles.Add(instant_counter);
			}
			PerformanceCounterCategory.Create("PRIRORA Latency" , "Show latency of threads" , PerformanceCounterCategoryType.MultiInstance , profiles);
		}

		/// <summary>
		/// Accumulates min, max, sum and count of raw Stopwatch tick differences under its own
		/// lock, since a measuring thread adds while command handlers reset or print.
		/// </summary>
		private class RunTimes
		{
			private Int64 total;

			/// <summary>
			/// Sentinels so the first Add sets both min and max.
			/// </summary>
			private Int64 min  = Int64.MaxValue;
			private Int64 max = Int64.MinValue;

			private Int64 count;

			private readonly Object sync = new Object();

			public Int64 Max => max;

			public void Add( Int64 runTime )
			{
				lock(sync)
				{
					if(runTime < min)
						min = runTime;
					if(runTime > max)
						max = runTime;
					total += runTime;
					count++;
				}
			}

			public void Reset()
			{
				lock(sync)
				{
					min  = Int64.MaxValue;
					max = Int64.MinValue;
					total   = 0;
					count    = 0;
				}
			}

			public override String ToString()
			{
				lock(sync)
				{
					// Checking count == 0 first also keeps total / count from dividing by zero;
					// the average is an integer tick division done before conversion.
					if(count == 0)
						return "No data";
					return
					 $"Min {ConnectionContext.ClearLine(min),5:0.000}, " +
					 $"Max {ConnectionContext.ClearLine(max),9:####0.000}, " +
					 $"Ave {ConnectionContext.ClearLine(total / count),5:0.000}, " +
					 $"Count {count}";
				}
			}
		}
	}
}
