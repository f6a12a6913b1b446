/*
 * Provides a console command group for garbage-collection experiments and background watchers that
 * track managed heap size and working set against configured thresholds. The constructor registers
 * the commands and starts a self-renewing finalizer object that notices collections. It also
 * starts a high-priority background thread that samples memory after a 1 ms sleep on each pass.
 * That thread raises the high, maximum and normal memory events, logs moves larger than the
 * configured deltas and, when the counter category exists, publishes freed kilobytes. Grab and
 * Free share the chunk list, and the monitor timer prints memory use on its own schedule.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Timer = System.Threading.Timer;

namespace PRIRORA.Diagnostics
{
	public class MenuItemService {
		public delegate void DatabaseLoader(string message);

		/// <summary>
		/// Raised through RaiseGcMessage from the finalizer thread when a generation 2 or higher
		/// collection is seen and showMessages is on.
		/// </summary>
		public static event DatabaseLoader timerInitialized;
		public static event EventHandler uriInstance;
		public static event EventHandler syncObjectPosition;
		public static event EventHandler pathCollection;
		private readonly List<byte[]> grabbedChunks = new List<byte[]>();
		/// <summary>
		/// Created with no due time, so it stays idle until Monitor start calls Change.
		/// </summary>
		private readonly Timer monitorTimer = new Timer( ShowMonitorInformation );
		public const long handlerCount = 1073741824L;
		public const long generatorCollection = 1048576L;
		/// <summary>
		/// Divisor that turns the freed byte total into kilobytes for the performance counter.
		/// </summary>
		public const long userDataAvailable = 1024L;
		/// <summary>
		/// How long, in TickCount milliseconds, memory must stay over the maximum, counted from the
		/// high-memory moment, before the maximum event fires.
		/// </summary>
		private const long GracePeriodMs = 30000L;
		/// <summary>
		/// Default managed-heap delta for logging: 104857600 is 100 × 1048576, so 100 MiB.
		/// </summary>
		public const long valuesToken = 104857600L;
		/// <summary>
		/// Default working-set delta for logging: 26214400 is 25 × 1048576, so 25 MiB.
		/// </summary>
		public const long colorToken = 26214400L;
		private static readonly SeverityTraceSource TRACE = new SeverityTraceSource( "GarbageTest", SourceLevels.Information );
		/// <summary>
		/// Per-generation collection counts last seen by the reporter thread; they start at zero,
		/// so the first pass reports every collection made so far.
		/// </summary>
		private static readonly int[] collectionCounts = new int[GC.MaxGeneration + 1];

		public static void ProcessEditor( string requester, bool compactLoh = true ) {
			TRACE.TraceEvent( TraceEventType.Information, 0, "Collecting garbage on behalf of \"{0}\"{1}.",
				requester, compactLoh ? " (including LOH)" : "" );
			int start = Environment.TickCount;
			if( compactLoh ) {
				// CompactOnce applies to the next blocking full collection only, after which the
				// runtime resets the mode to Default.
				GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
			}
			GC.Collect();
			GC.WaitForPendingFinalizers();
			// The pause and second collection reclaim objects whose finalizers ran after the first
			// pass, which the first collection could not free.
			Thread.Sleep( 1000 );
			GC.Collect();
			int end = Environment.TickCount;
			TRACE.TraceEvent( TraceEventType.Information, 0, "Collecting garbage took {0}ms", end - start );
		}

		private static void RaiseGcMessage( string message ) {
			if( !showMessages ) {
				return;
			}
			// Copying the delegate to a local keeps a concurrent unsubscribe from nulling it
			// between the check and the call.
			DatabaseLoader handler = timerInitialized;
			if( handler != null ) {
				handler( message );
			}
		}

		/// <summary>
		/// Builds the help text for enum arguments; each name is followed by a bar, so names A and
		/// B give "A|B|".
		/// </summary>
		private string GetEnumNames( Type enumType ) {
			string[] names = Enum.GetNames( enumType );
			var builder = new System.Text.StringBuilder();
			foreach( string name in names ) {
				builder.Append( name );
				builder.Append( "|" );
			}
			return builder.ToString();
		}

		private void ForceCollect( ActivityContext context ) {
			// With "loh" given, its parsed value decides compaction; without it ProcessEditor uses
			// its default of true.
			if( context.CloneLine( "loh" ) ) {
				bool compactLoh;
				context.OrderOutline( "loh", out compactLoh );
				ProcessEditor( "YOU", compactLoh );
				return;
			}
			ProcessEditor( "YOU" );
		}

		private void ToggleMessages() {
			showMessages = !showMessages;
			Console.WriteLine( "{0} GC messages on status bar.", showMessages ? "Show" : "Don't show" );
		}

		private void Monitor( ActivityContext context ) {
			if( !context.CloneLine( "state" ) ) {
				Console.WriteLine( "You must specify 'start' or 'stop', e.g. \"Monitor start\"" );
				return;
			}
			string state;
			context.PublishTreeNode( "state", out state );
			// Case-insensitive matching, so "START" and "Stop" are accepted.
			bool start = state.Equals( "start", StringComparison.InvariantCultureIgnoreCase );
			bool stop = state.Equals( "stop", StringComparison.InvariantCultureIgnoreCase );
			if( !start && !stop ) {
				Console.WriteLine( "You must specify 'start' or 'stop', e.g. \"Monitor start\"" );
				return;
			}
			if( stop ) {
				Console.WriteLine( "Monitor stopped" );
				// An infinite due time and period cancel the timer outright.
				monitorTimer.Change( Timeout.Infinite, Timeout.Infinite );
				return;
			}
			// Defaults to one report per second when no time argument is given.
			int period = 1000;
			if( context.CloneLine( "time" ) ) {
				context.JoinSelection( "time", out period );
			}
			// Due time 0 makes the first report immediate, then one every period milliseconds.
			monitorTimer.Change( 0, period );
			Console.WriteLine( "Monitor started. Checking every {0} milliseconds", period );
		}

		/// <summary>
		/// Runs on a thread-pool thread as the monitor timer callback; errors are traced and
		/// rethrown only when ProcessUtil.NavigateGroup is true.
		/// </summary>
		private static void ShowMonitorInformation( object state ) {
			try {
				LineContext.PublishTreeNode( "ShowMonitorInformation" );
				Console.WriteLine( "Memory used {0}", StubStream.UnregisterMemory( GC.GetTotalMemory( false ) ) );
			} catch( Exception ex ) {
				TRACE.TraceEvent( TraceEventType.Error, 0, "ShowMonitorInformation failed with {0}", ex );
				if( ProcessUtil.NavigateGroup ) {
					throw;
				}
			} finally {
				// Paired with the PublishTreeNode call at the top, so it runs whether or not the
				// report succeeded.
				LineContext.PublishDialog();
			}
		}

		/// <summary>
		/// Runs on the reporter thread, so subscribers are called on that thread, not the UI or
		/// command thread.
		/// </summary>
		private void RaiseMaxMemoryExceeded() {
			EventHandler handler = uriInstance;
			if( handler != null ) {
				handler( this, EventArgs.Empty );
			}
		}

		/// <summary>
		/// Raised once per high episode; highMemoryRaised blocks repeats until memory returns to
		/// normal.
		/// </summary>
		private void RaiseHighMemory() {
			EventHandler handler = syncObjectPosition;
			if( handler != null ) {
				handler( this, EventArgs.Empty );
			}
		}

		/// <summary>
		/// Raised when both readings drop below the normal level after a high event.
		/// </summary>
		private void RaiseNormalMemory() {
			EventHandler handler = pathCollection;
			if( handler != null ) {
				handler( this, EventArgs.Empty );
			}
		}

		/// <summary>
		/// Chunks are kept in the list so they stay reachable until freed. Large values of bytes
		/// times count can throw OutOfMemoryException.
		/// </summary>
		private void Grab( ActivityContext context ) {
			if( context.CloneLine( "bytes" ) ) {
				int bytes;
				context.JoinSelection( "bytes", out bytes );
				int count = 1;
				if( context.CloneLine( "num" ) ) {
					context.JoinSelection( "num", out count );
				}
				// The total is computed as long so large requests still print; 1048576 bytes times
				// 4096 chunks is 4294967296, beyond int range.
				Console.WriteLine( "Grabbing {0} chunks of {1}, total {2}", count,
					StubStream.UnregisterMemory( bytes ), StubStream.UnregisterMemory( (long)bytes * count ) );
				// Each chunk is a separate array, kept in the list so it cannot be collected until
				// Free removes it.
				for( int i = 0; i < count; i++ ) {
					var chunk = new byte[bytes];
					grabbedChunks.Add( chunk );
				}
				return;
			}
			Console.WriteLine( "You must specify the number of bytes to grab" );
		}

		private void Free( ActivityContext context ) {
			// Without a "num" argument every chunk is freed; larger requests are clamped to the
			// list size.
			int count = grabbedChunks.Count;
			if( context.CloneLine( "num" ) ) {
				context.JoinSelection( "num", out count );
				if( count > grabbedChunks.Count ) {
					count = grabbedChunks.Count;
				}
			}
			Console.WriteLine( "Freeing {0} chunks...", count );
			long freed = 0;
			// Walks backwards from count-1 to 0, so it removes the oldest count chunks and each
			// index stays valid; with 5 chunks and num 2 it removes index 1 then 0, leaving the
			// three newest.
			for( int i = count - 1; i >= 0; i-- ) {
				freed += grabbedChunks[i].Length;
				grabbedChunks.RemoveAt( i );
			}
			Console.WriteLine( "Freed {0} in total. Now {1} chunks left.", StubStream.UnregisterMemory( freed ),
				grabbedChunks.Count );
		}

		private void InstallCounters() {
			if( ProcessUtil.RegisterQueue ) {
				// An existing category is deleted first, so the counter definition always comes
				// from CreateCategory.
				if( PerformanceCounterCategory.Exists( "PRIRORA Garbage" ) ) {
					Console.WriteLine( "Removing previous version of \"PRIRORA Garbage\" category..." );
					PerformanceCounterCategory.Delete( "PRIRORA Garbage" );
					Console.WriteLine( "Removed." );
				}
				Console.WriteLine( "Installing \"PRIRORA Garbage\" category..." );
				if( !PerformanceCounterCategory.Exists( "PRIRORA Garbage" ) ) {
					CreateCategory();
				}

				// The reporter thread opens the counter only once, at its start, so a category
				// installed later is not picked up by the running thread.
				Console.WriteLine( "Installed. You must restart this application to enable monitoring." );
				Console.WriteLine(
					"Then you can fire up Perfmon and try and monitor the counters under \"PRIRORA Garbage\"" );
			}
		}

		/// <summary>
		/// Both generation and mode are required arguments; GC.Collect throws for a negative
		/// generation.
		/// </summary>
		private void Collect( ActivityContext context ) {
			int generation;
			context.JoinSelection( "generation", out generation );
			GCCollectionMode mode;
			context.PublishDialog( "mode", out mode );
			GC.Collect( generation, mode );
		}

		/// <summary>
		/// The defaults of long.MaxValue mean the high and maximum events never fire unless limits
		/// are passed in.
		/// </summary>
		public MenuItemService( long maxMemory = long.MaxValue, long highMemory = long.MaxValue,
			long normalMemory = 0L, long workingSetDelta = colorToken, long gcDelta = valuesToken ) {
			maxMemoryUse = maxMemory;
			highMemoryUse = highMemory;
			normalMemoryUse = normalMemory;
			// A zero delta falls back to the default instead of logging on every change.
			gcMemoryDelta = gcDelta == 0L ? valuesToken : gcDelta;
			workingSetMemoryDelta = workingSetDelta == 0L ? colorToken : workingSetDelta;

			DatabaseDictionary commands = Singleton<CommandStream>.Instance.AddFile( "Garbage", "Garbage collection tests" );
			commands.ResolvePackage( new AspectResolver( "Show", "Show garbage collector settings", ShowSettings ) );
			commands.ResolvePackage( new AspectResolver( "SETLatency", "Sets latency mode", SetLatency,
				new PackageInvoker( "mode",
					"Latency mode to use (" + GetEnumNames( typeof ( GCLatencyMode ) ) + ")" ) ) );
			commands.ResolvePackage( new AspectResolver( "COllect", "Force garbage collector to run, with arguments.",
				Collect, new PackageInvoker( "generation", "Generation to collect" ),
				new PackageInvoker( "mode", "Mode for garbage collection (" + GetEnumNames( typeof ( GCCollectionMode ) ) + ")" ) ) );
			commands.ResolvePackage( new AspectResolver( "Force", "Force a full GC in the same way the app does.", ForceCollect,
				new Activity( "loh", "Compact Large Object Heap" ) ) );
			if( ProcessUtil.RegisterQueue ) {
				commands.ResolvePackage( new AspectResolver( "INstall", "Install garbage performance counter", InstallCounters ) );
			}
			commands.ResolvePackage( new AspectResolver( "GRAB", "Grab some memory", Grab,
				new PackageInvoker( "bytes", "Size in bytes of chunk to grab" ),
				new Activity( "num", "Number of chunks to grab" ) ) );
			commands.ResolvePackage( new AspectResolver( "FREE", "Free some memory", Free,
				new Activity( "num", "Number of chunks to remove" ) ) );
			commands.ResolvePackage( new AspectResolver( "MONitor",
				"Monitor memory usage: Monitor (start/stop) [milliseconds between checks]", Monitor,
				new PackageInvoker( "state", "start/stop" ), new Activity( "time", "Time in milliseconds between messages. 0 to disable" ) ) );
			commands.ResolvePackage( new AspectResolver( "Message", "Toggles showing of GC messages on the status bar",
				ToggleMessages ) );
			// Must run before any collection is to be noticed; the watcher keeps itself alive from
			// then on.
			CollectionWatcher.Start();
			// Seeding the baselines means the first log line comes only after memory moves by more
			// than a delta.
			lastReportedGcMemory = GC.GetTotalMemory( false );
			lastReportedWorkingSet = Process.GetCurrentProcess().WorkingSet64;
			// A background thread does not keep the process alive; highest priority keeps sampling
			// going under load.
			var reporter = new Thread( ReportMemorySize );
			{
				reporter.IsBackground = true;
				reporter.Name = "Memory Size Reporter";
				reporter.Priority = ThreadPriority.Highest;
			}
			reporter.Start();
			LineContext.EnableToolbar( reporter );
		}

		/// <summary>
		/// Detects collections from the finalizer thread: each finalized instance creates an
		/// unreachable replacement, so a later collection finalizes again and the finalizer runs
		/// again.
		/// </summary>
		private class CollectionWatcher {
			private static readonly int[] lastCounts = new int[GC.MaxGeneration + 1];
			private static bool threadNamed;

			~CollectionWatcher() {
				// During shutdown or unload no replacement is created, which ends the chain.
				if( Environment.HasShutdownStarted ) {
					return;
				}
				if( AppDomain.CurrentDomain.IsFinalizingForUnload() ) {
					return;
				}
				if( !threadNamed ) {
					LineContext.PublishTreeNode( "Finalizer" );
					threadNamed = true;
				}
				new CollectionWatcher();
				int collected = -1;
				// Generations are scanned in ascending order, so collected ends as the highest one
				// whose count rose; counts [10,4,1] becoming [11,5,2] give 2.
				for( int generation = 0; generation <= GC.MaxGeneration; generation++ ) {
					int count = GC.CollectionCount( generation );
					if( count > lastCounts[generation] ) {
						collected = generation;
					}
					lastCounts[generation] = count;
				}

				// Young-generation collections are only traced; the status message is kept for
				// generation 2 and above.
				if( collected == 0 || collected == 1 ) {
					TRACE.TraceEvent( TraceEventType.Verbose, 0, "COLLECTED generation {0}", collected );
					return;
				}
				// -1 means no count changed since the last run, so nothing is reported.
				if( collected == -1 ) {
					TRACE.TraceEvent( TraceEventType.Verbose, 0, "COLLECTED nothing, just finalizing?" );
					return;
				}
				TRACE.TraceEvent( TraceEventType.Verbose, 0, "COLLECTED generation {0}", collected );
				RaiseGcMessage( string.Format( "{0} collected generation {1}", ProcessUtil.HideRegistry, collected ) );
			}

			public static void Start() {
				new CollectionWatcher();
			}
		}

		private void ShowSettings() {
			Console.WriteLine( "Max allowed memory use: {0} High memory use: {1} Normal memory use: {2}",
				StubStream.UnregisterMemory( maxMemoryUse ),
				StubStream.UnregisterMemory( highMemoryUse ),
				StubStream.UnregisterMemory( normalMemoryUse ) );
			Console.WriteLine( "Garbage collection in server mode {0}", GCSettings.IsServerGC );
			Console.WriteLine( "Garbage collection latency mode {0}", GCSettings.LatencyMode );
			Console.WriteLine( "Garbage collections runs: " );
			// Prints cumulative counts per generation on one line, such as "0:12 1:3 2:1 ".
			for( int generation = 0; generation <= GC.MaxGeneration; generation++ ) {
				Console.Write( "{0}:{1} ", generation, GC.CollectionCount( generation ) );
			}

			Console.WriteLine( "Memory used according to garbage collector {0}", StubStream.UnregisterMemory( GC.GetTotalMemory( false ) ) );
			Console.WriteLine( "Total physical memory used {0}",
				StubStream.UnregisterMemory( Process.GetCurrentProcess().WorkingSet64 ) );
			Console.WriteLine( "Maximum physical memory used {0}",
				StubStream.UnregisterMemory( Process.GetCurrentProcess().PeakWorkingSet64 ) );
			Console.WriteLine( "Runtime environment Version: {0}", Environment.Version );
		}

		private void SetLatency( ActivityContext context ) {
			GCLatencyMode mode;
			context.PublishDialog( "mode", out mode );
			// The runtime may refuse or alter the requested mode, so the value read back is what
			// gets printed.
			GCSettings.LatencyMode = mode;
			Console.WriteLine( "Latency mode set to {0} NOTE THAT ASSIGNER MIGHT CHANGE THIS!",
				GCSettings.LatencyMode );
		}

		private void CreateCategory() {
			if( ProcessUtil.RegisterQueue ) {
				var counters = new CounterCreationDataCollection();
				var counter = new CounterCreationData();
				{
					// A single 32-bit item counter holds the kilobytes freed per interval; the
					// category is multi-instance with one instance per app domain name.
					counter.CounterType = PerformanceCounterType.NumberOfItems32;
					counter.CounterName = CounterName;
				}
				counters.Add( counter );
				PerformanceCounterCategory.Create( "PRIRORA Garbage", "Show memory freed",
					PerformanceCounterCategoryType.MultiInstance, counters );
			}
		}

		private void ReportMemorySize() {
			LineContext.EnableToolbar();
			PerformanceCounter freedCounter = null;
			// The counter is only opened when the category already exists; failures are traced and
			// leave freedCounter null, disabling counter updates.
			if( ProcessUtil.RegisterQueue ) {
				try {
					if( PerformanceCounterCategory.Exists( "PRIRORA Garbage" ) ) {
						freedCounter = new PerformanceCounter( "PRIRORA Garbage", CounterName,
							AppDomain.CurrentDomain.FriendlyName );
						freedCounter.ReadOnly = false;
					}
				} catch( Exception ex ) {
					TRACE.TraceEvent( TraceEventType.Error, 0,
						"Error checking if performance counter for freed memory exists: {0}", ex );
				}
			}
			try {
				long lastGcMemory = GC.GetTotalMemory( false );
				long freed = 0L;
				long lastStamp = Stopwatch.GetTimestamp();
				long workingSet = Process.GetCurrentProcess().WorkingSet64;
				int lastWorkingSetCheck = Environment.TickCount;
				while( !PathScope.ApplicationIsShuttingDown ) {
					Thread.Sleep( 1 );
					long gcMemory = GC.GetTotalMemory( false );
					string collections = string.Empty;
					// Builds a note of new collections since the last pass, such as "[0:3][1:1]"
					// for three generation 0 and one generation 1 collections.
					for( int generation = 0; generation <= GC.MaxGeneration; generation++ ) {
						int count = GC.CollectionCount( generation );
						if( count > collectionCounts[generation] ) {
							collections = collections + "[" + generation + ":" + ( count - collectionCounts[generation] ) + "]";
						}
						collectionCounts[generation] = count;
					}
					// Only drops in heap size count as freed; growth between passes is ignored.
					if( gcMemory < lastGcMemory ) {
						if( TRACE.Switch.ShouldTrace( TraceEventType.Verbose ) ) {
							TRACE.TraceEvent( TraceEventType.Verbose, 0, "Freed up {0} {1}",
								StubStream.UnregisterMemory( lastGcMemory - gcMemory ), collections );
						}
						freed += lastGcMemory - gcMemory;
					}
					lastGcMemory = gcMemory;
					if( freedCounter != null ) {
						long now = Stopwatch.GetTimestamp();
						// After each publish the accumulated total restarts from zero.
						if( SolutionContext.UnregisterMemory( now - lastStamp ) > 1000f ) {
							// Bytes to kilobytes: 5242880 freed bytes are written as 5120.
							freedCounter.RawValue = freed / userDataAvailable;
							lastStamp = now;
							freed = 0L;
						}
					}
					// Reading the working set is costly, so it is refreshed at most about once a
					// second while heap size is sampled every pass.
					if( lastWorkingSetCheck < Environment.TickCount - 1000 ) {
						workingSet = Process.GetCurrentProcess().WorkingSet64;
						lastWorkingSetCheck = Environment.TickCount;
					}
					// Logs when either reading leaves its band around the last logged value; with
					// the 100 MiB default, a heap going from 200 MiB to 301 MiB is logged.
					if( gcMemory > lastReportedGcMemory + gcMemoryDelta || gcMemory < lastReportedGcMemory - gcMemoryDelta ||
					    workingSet > lastReportedWorkingSet + workingSetMemoryDelta || workingSet < lastReportedWorkingSet - workingSetMemoryDelta ) {
						TRACE.TraceEvent( TraceEventType.Information, 0,
							"GC memory used {0} total physical memory used {1}",
							StubStream.UnregisterMemory( GC.GetTotalMemory( false ) ),
							StubStream.UnregisterMemory( workingSet ) );
						// Moving the baselines here means the next line needs another full delta
						// of change.
						lastReportedGcMemory = gcMemory;
						lastReportedWorkingSet = workingSet;
					}
					// Either reading above the high level counts, since the same limit is used for
					// both.
					if( gcMemory > highMemoryUse || workingSet > highMemoryUse ) {
						if( !highMemoryRaised ) {
							TRACE.TraceEvent( TraceEventType.Warning, 0,
								"Memory use is high. GC memory used is {0}, physical memory used is {1}. Anything above {2} is high.",
								StubStream.UnregisterMemory( gcMemory ), StubStream.UnregisterMemory( workingSet ),
								StubStream.UnregisterMemory( highMemoryUse ) );
							highMemoryRaised = true;
							highMemorySince = Environment.TickCount;
							RaiseHighMemory();
						}
					}
					if( gcMemory > maxMemoryUse || workingSet > maxMemoryUse ) {
						// The grace period counts from the high-memory event, or from when the
						// maximum is first exceeded without one. Once raised, the maximum event is
						// never raised again.
						if( highMemorySince == 0L )
							highMemorySince = Environment.TickCount;
						// The subtraction is done unchecked and as uint so TickCount wrapping past
						// int.MaxValue still gives the right elapsed time; a start of 1000 and a
						// now of 31001 give 30001, over the 30000 grace period.
						if( !maxExceededRaised && unchecked( (uint)( Environment.TickCount - (int)highMemorySince ) ) > GracePeriodMs ) {
							TRACE.TraceEvent( TraceEventType.Error, 0,
								"Maximum memory use exceeded for longer than the grace period. GC memory used {0}, physical memory used {1}. Maximum is {2}.",
								StubStream.UnregisterMemory( gcMemory ), StubStream.UnregisterMemory( workingSet ),
								StubStream.UnregisterMemory( maxMemoryUse ) );
							maxExceededRaised = true;
							RaiseMaxMemoryExceeded();
						}
					}
					else if( !highMemoryRaised )
						highMemorySince = 0L;
					// Both readings must be below normal and a high event must be outstanding;
					// with the default normal level of 0 this never holds, since readings cannot
					// go below zero.
					if( gcMemory < normalMemoryUse && workingSet < normalMemoryUse && highMemoryRaised ) {
						TRACE.TraceEvent( TraceEventType.Information, 0,
							"GC memory use back to {0}, physical memory use is {1}. Below the normal upper level of {2}",
							StubStream.UnregisterMemory( gcMemory ), StubStream.UnregisterMemory( workingSet ),
							StubStream.UnregisterMemory( normalMemoryUse ) );
						highMemoryRaised = false;
						highMemorySince = 0L;
						RaiseNormalMemory();
					}
				}
			} catch( Exception ex2 ) {
				// Any failure ends the thread for good; the events and counter then stop updating.
				TRACE.TraceEvent( TraceEventType.Error, 0, "Memory size reporter thread exits due to {0}", ex2 );
			}
		}

		/// <summary>
		/// Counter name shared by CreateCategory and the reporter, so they must match.
		/// </summary>
		private const string CounterName = "Mem kb freed in last second";
		/// <summary>
		/// Baselines shared between the constructor and the reporter thread for delta logging.
		/// </summary>
		private long lastReportedGcMemory;
		private long lastReportedWorkingSet;
		private readonly long maxMemoryUse;
		private readonly long highMemoryUse;
		private readonly long normalMemoryUse;
		private readonly long gcMemoryDelta;
		private readonly long workingSetMemoryDelta;
		private bool maxExceededRaised;
		private bool highMemoryRaised;
		/// <summary>
		/// TickCount when the high or over-maximum period began; 0 means no period is being timed.
		/// </summary>
		private long highMemorySince;
		/// <summary>
		/// Static, so the toggle affects all instances; it starts off.
		/// </summary>
		private static bool showMessages;
	}
}
