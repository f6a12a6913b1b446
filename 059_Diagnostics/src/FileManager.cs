/*
 * Measures thread scheduling latency. The constructor registers a "Threadtest" command group and
 * starts one background thread per ThreadPriority value. Each thread repeatedly waits about 1 ms
 * and records the real elapsed Stopwatch ticks in the LatencyStats kept for its priority. Commands
 * print or reset those stats, show and set ThreadPool limits, throw an unhandled exception, and in
 * development mode reinstall a multi-instance performance counter category. Long waits are traced,
 * and for Normal priority they are passed to the queryID delegate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    public class FileManager
    {
        #region Delegates

		/// <summary>
		/// Delegate notified of a high thread latency.
		/// </summary>
		public delegate void MenuItemQueue( string message );

        #endregion

		/// <summary>
		/// Listener for long Normal-priority waits, invoked only through Notify. Null means nobody
		/// is told.
		/// </summary>
		public MenuItemQueue queryID;

        /// <summary>
        /// Registers the thread test commands with the command line and starts
        /// one latency checking thread for each thread priority.
        /// </summary>
        public FileManager(int delaySeconds = 0)
        {
			latencies = new Dictionary< ThreadPriority, LatencyStats >();
        	DatabaseSite             monkeyBusinessGroup = Singleton<DatabaseScope>.Instance.AddSolution( "Threadtest", "The Thread Tester."  );
            monkeyBusinessGroup.SelectIcon( new ToolbarOptions( "RUn"  ,  "Show minimum and maximum run times" ,           new StoreLayout( ShowRunTimes ) ) ); 
			monkeyBusinessGroup.SelectIcon( new ToolbarOptions( "REset",  "Reset minimum and maximum runtimes" ,             new StoreLayout( ResetRunTimes ) ) ); 
			monkeyBusinessGroup.SelectIcon( new ToolbarOptions( "Chaos",  "Try and cause an unhandled exception" ,            new StoreLayout( CauseChaos ) ) );
			monkeyBusinessGroup.SelectIcon( new ToolbarOptions( "POol",   "Show available Threadpool threads" ,               new StoreLayout( ShowPool ) ) );
			monkeyBusinessGroup.SelectIcon( new ToolbarOptions( "POolMIn","Set the minimum number of Threadpool threads <worker> <completion port>" , new DriveSite( SetMinThreads ) , new StubInfo( "worker min"   , "Min Number of worker threads" ) , new StubInfo( "completion port min" , "Min number of completion port threads" ) ) ); 
			monkeyBusinessGroup.SelectIcon( new ToolbarOptions( "POolMAx","Set the maximum number of Threadpool threads <worker> <completion port>" , new DriveSite( SetMaxThreads ) , new StubInfo( "worker max"   , "Max Number of worker threads" ) , new StubInfo( "completion port max" , "Max number of completion port threads" ) ) );
            // The Install command is offered only in development mode. InstallCounters and
            // CreateCounters check the same flag again.
            if (ProcessUtil.IsInDevelopmentMode)
            {
                monkeyBusinessGroup.SelectIcon(new ToolbarOptions("Install", "Install counters so latency can be monitored from perfmon.", new StoreLayout(InstallCounters)));
            }
			// Seconds each monitoring thread sleeps before it starts measuring. 0 means measuring
			// starts at once.
			startupDelay = delaySeconds;
			// Every priority gets its entry before any thread starts, because MonitorLatency
			// indexes latencies[thisPriority] and the dictionary is never added to afterwards.
			foreach( ThreadPriority priority in System.Enum.GetValues( typeof( ThreadPriority ) ) )
			{ 
				latencies.Add( priority , new LatencyStats() ); 
			}
			foreach( ThreadPriority priority in System.Enum.GetValues( typeof( ThreadPriority ) ) )
			{

				// Background threads do not keep the process alive. The name carries the priority,
				// for example "EventThreadtest Highest".
				Thread t = new Thread( MonitorLatency ) { IsBackground = true , Priority = priority , Name = "EventThreadtest " + priority };
				t.Start( priority );
				CommandTableAspectToken.ExitXmlFile(t);
			}
        }
    	static readonly SeverityTraceSource trace
    		= new SeverityTraceSource( "ThreadTest", true ); 

		#region Menu stuff

        /// <summary>
        /// The argument names must match the StubInfo names registered for POolMAx. The bool that
        /// ThreadPool.SetMaxThreads returns is not inspected, so a value it rejects leaves the pool
        /// unchanged without any message.
        /// </summary>
        void SetMaxThreads(PluginTable args)
        {
            int workerMax;
            args.ShowDevice( "worker max" , out workerMax );
            int completionPortMax;
            args.ShowDevice("completion port max", out completionPortMax);
            ThreadPool.SetMaxThreads(workerMax, completionPortMax);
        }

        /// <summary>
        /// Reads its two arguments by the StubInfo names registered for POolMIn. The result of
        /// ThreadPool.SetMinThreads is likewise not inspected.
        /// </summary>
        void SetMinThreads(PluginTable args)
        {
            int workerMin;
            args.ShowDevice("worker min", out workerMin);
            int completionPortMin;
            args.ShowDevice("completion port min", out completionPortMin);
            ThreadPool.SetMinThreads(workerMin, completionPortMin);
        }

        void ShowPool()
        {
            int workerMin, completionPortMin;
            // Despite their names, workerMin and completionPortMin receive the currently available
            // counts here, and they are printed in the Available column.
            ThreadPool.GetAvailableThreads(out workerMin, out completionPortMin);
            int workerThreadsMin, completionPortThreadsMin;
            ThreadPool.GetMinThreads(out workerThreadsMin, out completionPortThreadsMin);
            int workerThreadsMax, completionPortThreadsMax;
            ThreadPool.GetMaxThreads(out workerThreadsMax, out completionPortThreadsMax);
            Console.WriteLine("Worker Threads ..........  Min:{0} Max{1} Available{2}", workerThreadsMin,
                workerThreadsMax, workerMin);
            Console.WriteLine("Completion Port Threads .. Min:{0} Max{1} Available{2}", completionPortThreadsMin,
                completionPortThreadsMax, completionPortMin);
        }

		/// <summary>
		/// Prints one line per priority using LatencyStats.ToString. These are the same objects the
		/// monitoring threads keep updating.
		/// </summary>
		void ShowRunTimes()
		{
			Console.WriteLine( "{0} High resolution timers" , Stopwatch.IsHighResolution ? "Using" : "Not using" );
			Console.WriteLine();
			Console.WriteLine( "Event wait 1ms test" ); 
			foreach( KeyValuePair< ThreadPriority , LatencyStats> pair in latencies )
			{
				Console.WriteLine( "    {0} {1}" , pair.Key , pair.Value );
			}
		}

		/// <summary>
		/// Clears the statistics while the monitoring threads keep running, so new samples start
		/// filling them at once. This also resets the overall maximum that is published to the
		/// second counter.
		/// </summary>
		void ResetRunTimes()
		{
			foreach( KeyValuePair< ThreadPriority , LatencyStats> pair in latencies )
			{
				pair.Value.Reset();
			}
		}

        /// <summary>
        /// Chaos.
        /// </summary>
        /// <remarks>
        /// Simulate an unhandled exception with stacktrace.
        /// </remarks>
		void CauseChaos()
		{
			// ThrowChaos runs on its own thread with no handler, so the exception is unhandled on
			// that thread. In .NET that terminates the process unless some other mechanism
			// intervenes.
			new Thread( ThrowChaos ).Start();
		}

        
        /// <summary>
        /// Create performance counters
        /// </summary>
        /// <remarks>
        /// Add/overwrite category "PRIRORA Latency" with multi instance counters for each thread priority
        /// </remarks>
		void InstallCounters()
		{
            if (ProcessUtil.IsInDevelopmentMode)
            {
                // Any existing category is deleted first, because
                // PerformanceCounterCategory.Create throws if the category already exists.
                if (PerformanceCounterCategory.Exists("PRIRORA Latency"))
                {
                    Console.WriteLine("Removing previous version of \"PRIRORA Latency\" category...");
                    PerformanceCounterCategory.Delete("PRIRORA Latency");
                    Console.WriteLine("Removed.");
                }

                Console.WriteLine("Installing \"PRIRORA Latency\" categroy...");
                if (!PerformanceCounterCategory.Exists("PRIRORA Latency"))
                    CreateCounters();

                // Monitoring threads open their counters only once, when they start, so counters
                // created now are not picked up until the application restarts.
                Console.WriteLine("Installed. You must restart this application to enable monitoring.");
                Console.WriteLine("Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Latency\"");
            }
		}

		#endregion

		/// <summary>
		/// Runs for the whole process lifetime on one thread per priority. The priority arrives
		/// boxed from Thread.Start(priority).
		/// </summary>
		void MonitorLatency( object param )
		{
			CommandTableAspectToken.ExitXmlFile();
			
            var thisPriority = (ThreadPriority) param;
            PerformanceCounter maxCounter = null;
            PerformanceCounter lastMaxCounter= null;
            // Outside development mode, or when the category is missing, both counters stay null
            // and the per-second publishing block below is skipped. The latency statistics and
            // tracing still run.
            if (ProcessUtil.IsInDevelopmentMode)
            {
                //Try And Find max counters but probably aren't installed so don't worry if we can't find them.
                try
                {
                    if (PerformanceCounterCategory.Exists("PRIRORA Latency"))
                    {
                        // The instance is named after the AppDomain friendly name. readOnly false
                        // allows RawValue to be written.
                        maxCounter = new PerformanceCounter("PRIRORA Latency", GetCounterName(thisPriority),
                                                            AppDomain.CurrentDomain.FriendlyName, false);
                        lastMaxCounter = new PerformanceCounter("PRIRORA Latency", GetMaxCounterName(thisPriority),
                                                            AppDomain.CurrentDomain.FriendlyName, false);
                    }

                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                                               "Error checking if performace counter for latency exists: {0}", ex);
                }
            }

			try
			{
                // startupDelay is in seconds. For example, a delay of 5 sleeps 5000 ms before the
                // first sample.
                Thread.Sleep(startupDelay * 1000);

				// last marks the start of the current wait. lasttime marks the start of the
				// current one-second publishing window.
				long last = Stopwatch.GetTimestamp();
				long lasttime = Stopwatch.GetTimestamp() ;
				// Starting at Int64.MinValue makes the first sample of a window always become its
				// maximum.
				long maxLast = Int64.MinValue; 
				// The event is never set, so WaitOne(1) always times out. Each sample is therefore
				// 1 ms plus whatever scheduling delay the thread suffered.
				var e = new AutoResetEvent(false );
				
				while( ! ProcessUtil.ApplicationIsShuttingDown )
				{
					e.WaitOne( 1 ); // Wait for 1 ms
					long now = Stopwatch.GetTimestamp(); 
					// Stores raw Stopwatch ticks. Conversion happens only when the values are
					// shown or published.
					latencies[ thisPriority ].Add( now - last );
                    if (maxCounter != null && lastMaxCounter != null)
                    {
                        if (now - last > maxLast)
                        {
                            maxLast = now - last;
                        }
                        // one second has passed - set the counter to the max and reset so it tracks max latency in the last second
                        if (((float) LineLayoutAspectToken.DeployCommand(now - lasttime)) > 1000)
                        {
                            maxCounter.RawValue = (long) LineLayoutAspectToken.DeployCommand(maxLast);
                            lastMaxCounter.RawValue = (long) LineLayoutAspectToken.DeployCommand(latencies[thisPriority].Max);
                            // The new window is seeded with the current sample rather than with
                            // Int64.MinValue.
                            maxLast = now - last;
                            lasttime = now;
                        }   
                    }
					float timeTaken = LineLayoutAspectToken.DeployCommand( now - last );

					// Thresholds apply to the converted value, which the trace text labels
					// milliseconds. Above 100 is a Warning and above 40 up to 100 is Information.
					// For example, 57 traces Information and notifies only when this is the
					// Normal-priority thread.
					if( timeTaken > 100 )
					{
						trace.TraceEvent( TraceEventType.Warning , 0 , 
							"{0} priority thread ran after {1}ms" , thisPriority , LineLayoutAspectToken.DeployCommand(now - last) );
						if( thisPriority == ThreadPriority.Normal )
						{
							Notify( string.Format( "{0} thread latency of {1}" , ProcessUtil.ExecutableName , timeTaken ) );
						}
					}
					else if( timeTaken > 40 )
					{
						trace.TraceEvent(TraceEventType.Information, 0,
							"{0} priority thread ran after {1}ms", thisPriority, LineLayoutAspectToken.DeployCommand(now - last));
						if( thisPriority == ThreadPriority.Normal )
						{
							Notify( string.Format( "{0} thread latency of {1}" , ProcessUtil.ExecutableName , timeTaken ) );
						}
					}
					// last is taken after the tracing, notifying and counter writes, so time spent
					// on them is not counted in the next sample.
					last = Stopwatch.GetTimestamp();
				}

				
			}
			catch( Exception ex )
			{
				// Any exception ends only this priority's thread. The other threads keep
				// measuring, and nothing restarts this one.
				trace.TraceEvent( TraceEventType.Error , 0 , "Latency checking thread exits due to {0}" , ex );
			}
		}

		void Notify(string message)
		{
            if (!ProcessUtil.IsInDevelopmentMode) return;

			// Copying the delegate to a local means a listener removed on another thread between
			// the null check and the call cannot cause a null invocation.
			var wh = queryID;
			if( wh != null )
				wh( message );
		}

		/// <summary>
		/// MonitorLatency and CreateCounters both build names through these two helpers, so the
		/// names they write and create always match.
		/// </summary>
		string GetCounterName(ThreadPriority priority)
		{
			return "Max " + priority + " latency in last second";
        }

        string GetMaxCounterName(ThreadPriority priority)
		{
            return "Max " + priority + " latency";
		}

		void CreateCounters()
		{
            if (ProcessUtil.IsInDevelopmentMode)
            {
                var counters = new CounterCreationDataCollection();

                // All per-second counters are added first, then all overall-maximum counters,
                // giving two counters per priority in one category.
                foreach (ThreadPriority priority in Enum.GetValues(typeof (ThreadPriority)))
                {
                    CounterCreationData maxCounter = new CounterCreationData
                        {
                            CounterType = PerformanceCounterType.NumberOfItems32,
                            CounterName = GetCounterName(priority)
                        };
                    counters.Add(maxCounter);
                }
                foreach (ThreadPriority priority in Enum.GetValues(typeof (ThreadPriority)))
                {
                    CounterCreationData maxCounter = new CounterCreationData
                        {
                            CounterType = PerformanceCounterType.NumberOfItems32,
                            CounterName = GetMaxCounterName(priority)
                        };
                    counters.Add(maxCounter);
                }

                // MultiInstance lets each process write its own instance, named by the AppDomain
                // in MonitorLatency. Creating a category normally needs administrative rights.
                PerformanceCounterCategory.Create("PRIRORA Latency", "Show latency of threads",
                                                  PerformanceCounterCategoryType.MultiInstance, counters);
            }
		}

		static void ThrowChaos()
		{
			throw new Exception( "Cause some unhandled exception chaos to see how the system copes with it." );
		}

		/// <summary>
		/// Holds the minimum, maximum, sum and count of the tick samples for one priority.
		/// </summary>
		class LatencyStats
		{ 
			/// <summary>
			/// The sentinels make the first Add set both min and max. With no samples, ToString
			/// prints the converted sentinels for Min and Max.
			/// </summary>
			long min = long.MaxValue;
			long max = long.MinValue;
			long total;
			int count;
			public long Max
			{
				get { return max; }
			}

			public void Add( long i )
			{
				if( i < min )
					min = i;

				if( i > max )
					max = i;

				total += i;
				count ++;

			}

			public void Reset()
			{
				min = long.MaxValue;
				max = long.MinValue;
				total = 0;
				count = 0;
			}

			/// <summary>
			/// The average is integer division in ticks before conversion. For example, a total of
			/// 25 over a count of 2 gives 12, and a count of 0 gives 0.
			/// </summary>
			public override string ToString()
			{
				return "Min " + LineLayoutAspectToken.DeployCommand(min) + 
					" Max " + LineLayoutAspectToken.DeployCommand(max) + 
					" Ave " + LineLayoutAspectToken.DeployCommand(count == 0 ? 0 : total / count);
			}
		}

		readonly Dictionary< ThreadPriority , LatencyStats > latencies;
		readonly int startupDelay;
	}
}
