/*
 * Watches this process's memory on a background thread and provides command handlers for garbage
 * collector experiments. The constructor stores the limits (a zero change threshold becomes its
 * default), builds a "Garbage" command group whose entries each bind a name and help text to one
 * of the handler methods below, starts the self-renewing finalizer chain in ActivatorDesigner, and
 * starts a highest-priority background thread running StartApplication. That loop samples the GC
 * heap after each one millisecond sleep and the working set about once a second. It traces large
 * changes and raises the static high, maximum and back-to-normal events. The handlers grab and
 * free byte arrays, force collections, change latency mode and start or stop a console monitor
 * timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using System.Runtime;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Class that can be used to test the garbage collector by allocating memory and provoking it to collect.
    /// </summary>
    public class MenuFactory
    {
        #region Constants

        /// <summary>
        /// Default maximum memory.
        /// </summary>
        public const Int64 currentCategory = 1024L * 1024L * 1024L;

        /// <summary>
        /// Default max memory.
        /// </summary>
        public const Int64 generatorHeader = 1024 * 1024;

        /// <summary>
        /// Number of bytes in a kilobyte.
        /// </summary>
        public const Int64 filterInitialized = 1024L;
        /// <summary>
        /// Grace period before we report error. 30 seconds...
        /// </summary>
        private const Int64 GracePeriod = 30000L;
        /// <summary>
        /// Default change in GC memory use before it is traced again - 100 megabyte.
        /// </summary>
        public const Int64 pathDisposed = 100 * 1024L * 1024L;
        /// <summary>
        /// Default change in physical memory use before it is traced again - 25 megabyte.
        /// </summary>
        public const Int64 optionsCache = 25 * 1024L * 1024L;

        #endregion Constants

        #region Fields

        /// <summary>
        /// GC heap size at the last change trace, or at construction; the loop traces again once
        /// the heap moves more than _MaxPhysicalMemoryInUse away from it.
        /// </summary>
        long _MemoryBeforeLastCollect;
        /// <summary>
        /// Working set at the last change trace, or at construction; compared against
        /// _MaxHigherMemoryAllowed in the same way.
        /// </summary>
        long _LastOkGCMemoryUse;
        /// <summary>
        /// Limit for both GC heap and working set; staying above it past the grace period raises
        /// parentData once.
        /// </summary>
        readonly long _MaxMemory;
        /// <summary>
        /// Above this, either measure raises generatorDisposed once until memory is back to normal;
        /// the default Int64.MaxValue means it is never reached.
        /// </summary>
        readonly long _HighMemoryUse;
        /// <summary>
        /// Both measures must drop below this before currentTimer is raised; with the default 0
        /// neither can, so that event does not occur.
        /// </summary>
        readonly long _NormalMemoryUse;
        /// <summary>
        /// Despite its name, this is the change in GC heap size that triggers a new trace, for
        /// example 100 MB by default.
        /// </summary>
        readonly long _MaxPhysicalMemoryInUse;
        /// <summary>
        /// Change in working set that triggers a new trace, 25 MB by default.
        /// </summary>
        readonly long _MaxHigherMemoryAllowed;
        /// <summary>
        /// Set once the maximum-memory event has fired and never cleared.
        /// </summary>
        bool _ReportedAboveMaxMemory;
        /// <summary>
        /// True between a high-memory report and the matching back-to-normal report; gives the two
        /// events their hysteresis.
        /// </summary>
        bool _ReportedHighMem;
        /// <summary>
        /// Environment.TickCount when high use was last reported, or when the maximum was first
        /// exceeded without high use being reported; 0 otherwise. The max-memory event waits
        /// GracePeriod after this.
        /// </summary>
        long _HighMemReportTime;
        /// <summary>
        /// Static, so the "Message" toggle applies to every instance and to the finalizer chain;
        /// ViewPath raises lastOptions only while it is true.
        /// </summary>
        static bool _ShowGCMessages;
        /// <summary>
        /// Counter name inside the category below; used both when creating the category and when
        /// opening the counter.
        /// </summary>
        const string _MemFreedInLast = "Mem kb freed in last second";
        /// <summary>
        /// Performance counter category name, created by ViewTemplate and deleted first by
        /// AddResource if already present.
        /// </summary>
        const string MemFreed = "PRIRORA Garbage";
        static readonly SeverityTraceSource _Trace = new SeverityTraceSource("GarbageTest", SourceLevels.Information);
        /// <summary>
        /// Chunks from the GRAB command; keeping them referenced here stops the collector from
        /// reclaiming them until FREE removes them.
        /// </summary>
        readonly List<byte[]> _GarbageMemory = new List<byte[]>();
        /// <summary>
        /// Last seen collection count per generation, used only by the reporter loop to build its
        /// "[generation:new collections]" text; ActivatorDesigner keeps its own array so neither
        /// disturbs the other's baseline.
        /// </summary>
        static readonly int[] _CollectionCount = new int[GC.MaxGeneration + 1];

        /// <summary>
        /// Timer to display memory usage to console window when "monitor" command is issued.
        /// </summary>
        readonly System.Threading.Timer _MonitorTimer = new System.Threading.Timer(ShowMonitorInformation);

        #endregion Fields

        #region Events

        /// <summary>
        /// Delegate for the <see cref="lastOptions"/> event.
        /// </summary>
        public delegate void AssistantDesigner( string message );

        /// <summary>
        /// Event raised with a message when the garbage collector has collected, if GC messages are shown.
        /// </summary>
        public static event AssistantDesigner lastOptions;

        /// <summary>
        /// Event raised when maximum memory use has been exceeded for longer than the grace period.
        /// </summary>
        public static event EventHandler parentData;

        /// <summary>
        /// Event raised when memory use becomes high.
        /// </summary>
        public static event EventHandler generatorDisposed;

        /// <summary>
        /// Event raised when we go back to normal again.
        /// </summary>
        public static event EventHandler currentTimer;

        #endregion Events

        #region Constructor

        /// <summary>
        /// Initialises a new instance of the <see cref="MenuFactory"/> class with the given limits.
        /// </summary>
        /// <param name="maxMemory">Maximum allowed memory use.</param>
        /// <param name="maxHighMem">Memory use above this is reported as high.</param>
        /// <param name="normalMem">Memory use must go below this to be reported as back to normal.</param>
        /// <param name="maxHigherMemoryAllowed">Change in physical memory use before it is traced again; 0 gives <see cref="optionsCache"/>.</param>
        /// <param name="maxPhysicalMemoryInUse">Change in GC memory use before it is traced again; 0 gives <see cref="pathDisposed"/>.</param>
        public MenuFactory(
            Int64 maxMemory = Int64.MaxValue,
            Int64 maxHighMem = Int64.MaxValue,
            Int64 normalMem = 0,
            Int64 maxHigherMemoryAllowed = optionsCache,
            Int64 maxPhysicalMemoryInUse = pathDisposed )
        {
            // Stored as given, with no check that normalMem is below maxHighMem or that maxHighMem
            // is below maxMemory.
            _MaxMemory = maxMemory;
            _HighMemoryUse = maxHighMem;
            _NormalMemoryUse = normalMem;
            // A zero threshold would trace on every loop pass, so zero is replaced by the default.
            _MaxPhysicalMemoryInUse = maxPhysicalMemoryInUse == 0 ? pathDisposed : maxPhysicalMemoryInUse;
            _MaxHigherMemoryAllowed = maxHigherMemoryAllowed == 0 ? optionsCache : maxHigherMemoryAllowed;

            // Every command below goes into this "Garbage" group; each StoreEditor pairs a command
            // name and help text with a handler method of this class and its argument
            // descriptions.
            var garbage = PRIRORA.UtilsLib.Singleton<AspectService>.Instance.DisconnectPackage( "Garbage", "Garbage collection tests" );
            garbage.UnregisterActivator( new StoreEditor( "Show", "Show garbage collector settings", CloneDockingPane ) );
            garbage.UnregisterActivator(
                new StoreEditor( "SETLatency", "Sets latency mode", LoadAssistant,
                                 new PartitionSerializer( "mode", "Latency mode to use (" + GetEnumNames( typeof( GCLatencyMode ) ) + ")" ) ) );
            garbage.UnregisterActivator(
                new StoreEditor( "COllect", "Force garbage collector to run, with arguments.", ClearPage,
                                 new PartitionSerializer( "generation", "Generation to collect" ),
                                 new PartitionSerializer( "mode", "Mode for garbage collection (" + GetEnumNames( typeof( GCCollectionMode ) ) + ")" ) ) );
            garbage.UnregisterActivator(
                new StoreEditor( "Force", "Force a full GC in the same way the app does.", AddPartition,
                                 new OutlineCollection( "loh", "Compact Large Object Heap" ) ) );
            // The counter install command is offered only when ProcessUtil.AddResource is true;
            // AddResource and ViewTemplate check the same flag again.
            if( ProcessUtil.AddResource )
                garbage.UnregisterActivator( new StoreEditor( "INstall", "Install garbage performance counter", AddResource ) );
            garbage.UnregisterActivator(
                new StoreEditor( "GRAB", "Grab some memory", EnableSymbol,
                                 new PartitionSerializer( "bytes", "Size in bytes of chunk to grab" ),
                                 new OutlineCollection( "num", "Number of chunks to grab" ) ) );
            garbage.UnregisterActivator(
                new StoreEditor( "FREE", "Free some memory", ReplacePage,
                                 new OutlineCollection( "num", "Number of chunks to remove" ) ) );
            garbage.UnregisterActivator(
                new StoreEditor( "MONitor", "Monitor memory usage: Monitor (start/stop) [milliseconds between checks]",
                                 ExtractIcon, new PartitionSerializer( "state", "start/stop" ), new OutlineCollection( "time", "Time in milliseconds between messages. 0 to disable" ) ) );
            garbage.UnregisterActivator(
                new StoreEditor( "Message", "Toggles showing of GC messages on the status bar", DetachTreeNode ) );

            // Start the chain of finalizer objects that report collections
            ActivatorDesigner.FormatAction();
            // Baselines for change tracing, so the loop's first trace happens only after memory
            // moves beyond a threshold from its size at construction.
            _MemoryBeforeLastCollect = GC.GetTotalMemory( false );
            _LastOkGCMemoryUse = Process.GetCurrentProcess().WorkingSet64;

            // Background, so it does not keep the process alive at exit; it runs until
            // ProjectToken.ApplicationIsShuttingDown becomes true or an exception ends it.
            Thread thread = new Thread( StartApplication ) { IsBackground = true, Name = "Memory Size Reporter", Priority = ThreadPriority.Highest };
            thread.Start();
            StoreCollection.ResolveCommand( thread );
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Collect garbage. Use when memory can be freed but we don't want to wait for automatic collect.
        /// </summary>
        /// <param name="message">Reason for collect.</param>
        /// <param name="fullCollect">Collect large object too.</param>
        public static void AttachTeltanex( string message, Boolean fullCollect = true )
        {
            // Static, so callers can force a collection without an instance.
            _Trace.TraceEvent( TraceEventType.Information, 0, "Collecting garbage on behalf of \"{0}\"{1}.", message, fullCollect ? " (including LOH)" : "" );
            Int32 tickCount = Environment.TickCount;
            // CompactOnce makes the next blocking full collection compact the large object heap as
            // well; the runtime then returns the setting to Default.
            if( fullCollect )
                GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            // The first collection queues finalizable objects, waiting lets their finalizers run,
            // and the second collection reclaims what those finalizers released; the one second
            // sleep gives finalizer-side work time to settle.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Thread.Sleep( 1000 );
            GC.Collect();
            Int32 now = Environment.TickCount;
            // The reported time includes the one second sleep, so it is never much below 1000 ms;
            // TickCount subtraction in Int32 stays correct across its wrap.
            _Trace.TraceEvent( TraceEventType.Information, 0, "Collecting garbage took {0}ms", ( now - tickCount ) );
        }

        /// <summary>
        /// Called from the finalizer thread for generation 2 and higher collections.
        /// </summary>
        static void ViewPath( string message )
        {
            if( !_ShowGCMessages )
                return;
            // Copying the delegate to a local first means an unsubscribe on another thread between
            // the null check and the call cannot lead to invoking null.
            var garbageCollectionOccured = lastOptions;
            if( garbageCollectionOccured != null )
                garbageCollectionOccured( message );
        }

        /// <summary>
        /// Joins all enum names with a "|" after each one, so names A and B give "A|B|", including
        /// the trailing separator.
        /// </summary>
        private String GetEnumNames( Type enumType )
        {
            String[] names = Enum.GetNames( enumType );
            var sb = new StringBuilder();
            foreach( String name in names )
            {
                sb.Append( name );
                sb.Append( "|" );
            }
            return sb.ToString();
        }

        /// <summary>
        /// The "Force" handler; when AddDrive reports the "loh" argument, its boolean value from
        /// AddDisk chooses LOH compaction; otherwise AttachTeltanex's default of true compacts it.
        /// </summary>
        void AddPartition( ImageType parsed )
        {
            if( parsed.AddDrive( "loh" ) )
            {
                Boolean compactLOH;
                parsed.AddDisk( "loh", out compactLOH );
                AttachTeltanex( "YOU", compactLOH );
            }
            else
                AttachTeltanex( "YOU" );
        }

        /// <summary>
        /// Flips the shared static flag, so the next ViewPath call sees the new setting.
        /// </summary>
        void DetachTreeNode()
        {
            _ShowGCMessages = !_ShowGCMessages;
            Console.WriteLine( "{0} GC messages on status bar.", _ShowGCMessages ? "Show" : "Don't show" );
        }

        /// <summary>
        /// Handles "Monitor start [time]" and "Monitor stop"; the state word is matched without
        /// regard to case, and anything else prints usage and leaves the timer unchanged.
        /// </summary>
        void ExtractIcon( ImageType parsed )
        {
            if( !parsed.AddDrive( "state" ) )
            {
                Console.WriteLine( "You must specify 'start' or 'stop', e.g. \"Monitor start\"" );
                return;
            }
            String mode;
            parsed.FreeClient( "state", out mode );
            Boolean startMonitor = mode.Equals( "start", StringComparison.InvariantCultureIgnoreCase );
            Boolean stopMonitor = mode.Equals( "stop", StringComparison.InvariantCultureIgnoreCase );
            if( !startMonitor && !stopMonitor )
            {
                Console.WriteLine( "You must specify 'start' or 'stop', e.g. \"Monitor start\"" );
                return;
            }

            if( stopMonitor )
            {
                Console.WriteLine( "Monitor stopped" );
                // Infinite due time and period stop the timer without disposing it, so a later
                // start can reuse it.
                _MonitorTimer.Change( Timeout.Infinite, Timeout.Infinite );
            }
            else
            {
                // Interval defaults to 1000 ms; a given time of 0 makes the period zero, so the
                // callback runs only once.
                Int32 interval = 1000;
                if( parsed.AddDrive( "time" ) )
                    parsed.ExtractNetwork( "time", out interval );
                // A due time of 0 prints the first reading at once, then every interval
                // milliseconds.
                _MonitorTimer.Change( 0, interval );
                Console.WriteLine( "Monitor started. Checking every {0} milliseconds", interval );
            }
        }

        /// <summary>
        /// Timer callback on a thread pool thread; failures are traced and rethrown only when
        /// ProcessUtil.UncheckPage is true, otherwise the timer keeps firing.
        /// </summary>
        static void ShowMonitorInformation( Object state )
        {
            try
            {
                StoreCollection.FreeClient( "ShowMonitorInformation" );
                Console.WriteLine( "Memory used {0}", TextFileLayout.ProcessVector( GC.GetTotalMemory( false ) ) );
            }
            catch( Exception ex )
            {
                _Trace.TraceEvent( TraceEventType.Error, 0, "ShowMonitorInformation failed with {0}", ex );

                if( ProcessUtil.UncheckPage )
                    throw;
            }
            finally
            {
                StoreCollection.CloseAction();
            }
        }

        /// <summary>
        /// Raises parentData using the same local-copy pattern as ViewPath; called from the
        /// reporter thread, so handlers run there.
        /// </summary>
        private void IncreaseBookmark()
        {
            var maxMemoryExceeded = parentData;
            if( maxMemoryExceeded != null )
                maxMemoryExceeded( this, EventArgs.Empty );
        }

        /// <summary>
        /// Raises generatorDisposed on the reporter thread.
        /// </summary>
        private void JoinGroup()
        {
            var highMemoryUse = generatorDisposed;
            if( highMemoryUse != null )
                highMemoryUse( this, EventArgs.Empty );
        }

        /// <summary>
        /// Raises currentTimer on the reporter thread.
        /// </summary>
        private void CloseNetwork()
        {
            var garbageBackToNormal = currentTimer;
            if( garbageBackToNormal != null )
                garbageBackToNormal( this, EventArgs.Empty );
        }

        /// <summary>
        /// "GRAB" handler: allocates num arrays of the given size (num defaults to 1) and keeps
        /// them all in _GarbageMemory.
        /// </summary>
        void EnableSymbol( ImageType parsed )
        {
            if( parsed.AddDrive( "bytes" ) )
            {
                Int32 bytes;
                parsed.ExtractNetwork( "bytes", out bytes );
                Int32 num = 1;
                if( parsed.AddDrive( "num" ) )
                    parsed.ExtractNetwork( "num", out num );

                // The total is computed in Int64, so e.g. 100,000,000 bytes times 30 chunks gives
                // 3,000,000,000 instead of overflowing Int32.
                Console.WriteLine( "Grabbing {0} chunks of {1}, total {2}", num, TextFileLayout.ProcessVector( bytes ), TextFileLayout.ProcessVector( (Int64)bytes * num ) );
                for( Int32 i = 0; i < num; i++ )
                {
                    var temp = new byte[bytes];
                    _GarbageMemory.Add( temp );
                }
            }
            else
                Console.WriteLine( "You must specify the number of bytes to grab" );
        }

        /// <summary>
        /// "FREE" handler: without "num" every chunk is released; a larger num is clamped to the
        /// chunk count.
        /// </summary>
        void ReplacePage( ImageType parsed )
        {
            Int32 num = _GarbageMemory.Count;
            if( parsed.AddDrive( "num" ) )
            {
                parsed.ExtractNetwork( "num", out num );
                if( num > _GarbageMemory.Count )
                    num = _GarbageMemory.Count;
            }
            Console.WriteLine( "Freeing {0} chunks...", num );
            Int64 total = 0;
            // Walks backward so each RemoveAt shifts only entries already visited; it removes the
            // oldest num chunks, so 5 chunks with num 2 removes indices 1 and 0 and keeps the last
            // three grabbed.
            for( Int32 i = num - 1; i >= 0; i-- )
            {
                total += _GarbageMemory[i].Length;
                _GarbageMemory.RemoveAt( i );
            }
            Console.WriteLine( "Freed {0} in total. Now {1} chunks left.", TextFileLayout.ProcessVector( total ), _GarbageMemory.Count );
        }

        /// <summary>
        /// Deletes any existing category and creates it again; the reporter thread opens the
        /// counter only once at its start, which is why a restart is required.
        /// </summary>
        void AddResource()
        {
            if( ProcessUtil.AddResource )
            {
                if( PerformanceCounterCategory.Exists( MemFreed ) )
                {
                    Console.WriteLine( @"Removing previous version of ""PRIRORA Garbage"" category..." );
                    PerformanceCounterCategory.Delete( MemFreed );
                    Console.WriteLine( "Removed." );
                }

                Console.WriteLine( @"Installing ""PRIRORA Garbage"" category..." );
                if( !PerformanceCounterCategory.Exists( MemFreed ) )
                    ViewTemplate();
                Console.WriteLine( "Installed. You must restart this application to enable monitoring." );
                Console.WriteLine( @"Then you can fire up Perfmon and try and monitor the counters under ""PRIRORA Garbage""" );
            }
        }

        /// <summary>
        /// "COllect" handler: both arguments are read without checking whether they were given,
        /// then passed straight to GC.Collect.
        /// </summary>
        void ClearPage( ImageType parsed )
        {
            Int32 generation;
            parsed.ExtractNetwork( "generation", out generation );
            GCCollectionMode mode;
            parsed.CloseAction( "mode", out mode );
            GC.Collect( generation, mode );
        }

        #endregion Public Methods

        /// <summary>
        /// Body of the reporter thread started by the constructor.
        /// </summary>
        void StartApplication()
        {
            StoreCollection.ResolveCommand();
            PerformanceCounter garbageCollectionPerfCounter = null;
            // The counter is opened only if the category already exists when the thread starts; a
            // failure is traced and the loop runs without the counter.
            if( ProcessUtil.AddResource )
            {
                try
                {
                    if( PerformanceCounterCategory.Exists( MemFreed ) )
                        garbageCollectionPerfCounter = new PerformanceCounter( MemFreed, _MemFreedInLast, AppDomain.CurrentDomain.FriendlyName ) { ReadOnly = false };
                }
                catch( Exception e )
                {
                    _Trace.TraceEvent( TraceEventType.Error, 0, "Error checking if performance counter for freed memory exists: {0}", e );
                }
            }
            try
            {
                long previousGCMemory = GC.GetTotalMemory( false );
                long freedSinceLastSample = 0;
                long lastSampleTimestamp = Stopwatch.GetTimestamp();
                long physicalMemory = Process.GetCurrentProcess().WorkingSet64;
                Int32 lastPhysicalCheck = Environment.TickCount;

                while( !ProjectToken.ApplicationIsShuttingDown )
                {
                    // One millisecond sleep per pass keeps the loop from spinning while still
                    // seeing most heap drops soon after a collection.
                    Thread.Sleep( 1 );
                    long gcMemory = GC.GetTotalMemory( false );

                    String collections = String.Empty;
                    for( Int32 i = 0; i <= GC.MaxGeneration; i++ )
                    {
                        Int32 count = GC.CollectionCount( i );
                        // Builds text like "[0:2]" when generation 0 went from 10 to 12
                        // collections; it is used only in the verbose trace below.
                        if( count > _CollectionCount[i] )
                            collections += String.Format( "[{0}:{1}]", i, count - _CollectionCount[i] );
                        _CollectionCount[i] = count;
                    }

                    // Only decreases count as freed memory; growth just moves the baseline, so
                    // freedSinceLastSample sums drops only.
                    if( gcMemory < previousGCMemory )
                    {
                        if( _Trace.Switch.ShouldTrace( TraceEventType.Verbose ) )
                            _Trace.TraceEvent( TraceEventType.Verbose, 0, "Freed up {0} {1}", TextFileLayout.ProcessVector( previousGCMemory - gcMemory ), collections );
                        freedSinceLastSample += previousGCMemory - gcMemory;
                    }
                    previousGCMemory = gcMemory;

                    if( garbageCollectionPerfCounter != null )
                    {
                        long timestamp = Stopwatch.GetTimestamp();
                        // The elapsed Stopwatch ticks go through MethodOptions.ProcessVector and
                        // are compared with 1000 to publish about once per window.
                        if( MethodOptions.ProcessVector( timestamp - lastSampleTimestamp ) > 1000f )
                        {
                            // Publishes the bytes freed since the last sample in kilobytes, then
                            // starts a new window from zero.
                            garbageCollectionPerfCounter.RawValue = freedSinceLastSample / filterInitialized;
                            lastSampleTimestamp = timestamp;
                            freedSinceLastSample = 0;
                        }
                    }

                    // Reading the working set is slower than reading the GC heap size, so it is
                    // refreshed about once a second and the last value is reused in between.
                    if( lastPhysicalCheck < Environment.TickCount - 1000 )
                    {
                        physicalMemory = Process.GetCurrentProcess().WorkingSet64;
                        lastPhysicalCheck = Environment.TickCount;
                    }

                    // Traces when either measure moves beyond its threshold in either direction;
                    // with 100 MB and a last traced heap of 300 MB, it traces above 400 MB or
                    // below 200 MB, then both baselines move to the current values.
                    if( gcMemory > _MemoryBeforeLastCollect + _MaxPhysicalMemoryInUse
                        || gcMemory < _MemoryBeforeLastCollect - _MaxPhysicalMemoryInUse
                        || physicalMemory > _LastOkGCMemoryUse + _MaxHigherMemoryAllowed
                        || physicalMemory < _LastOkGCMemoryUse - _MaxHigherMemoryAllowed )
                    {
                        _Trace.TraceEvent( TraceEventType.Information, 0, "GC memory used {0} total physical memory used {1}",
                                           TextFileLayout.ProcessVector( GC.GetTotalMemory( false ) ), TextFileLayout.ProcessVector( physicalMemory ) );
                        _MemoryBeforeLastCollect = gcMemory;
                        _LastOkGCMemoryUse = physicalMemory;
                    }

                    // Either measure above the high level raises the event once; it cannot fire
                    // again until the back-to-normal branch clears _ReportedHighMem.
                    if( gcMemory > _HighMemoryUse || physicalMemory > _HighMemoryUse )
                    {
                        if( !_ReportedHighMem )
                        {
                            _Trace.TraceEvent( TraceEventType.Warning, 0, "Memory use is high. GC memory used is {0}, physical memory used is {1}. Anything above {2} is high.",
                                               TextFileLayout.ProcessVector( gcMemory ), TextFileLayout.ProcessVector( physicalMemory ), TextFileLayout.ProcessVector( _HighMemoryUse ) );
                            _ReportedHighMem = true;
                            // Starts the grace period for the maximum-memory event, so if memory
                            // later exceeds the maximum more than 30 seconds after this report,
                            // that event fires at once.
                            _HighMemReportTime = Environment.TickCount;
                            JoinGroup();
                        }
                    }

                    if( gcMemory > _MaxMemory || physicalMemory > _MaxMemory )
                    {
                        // Raised at most once per process. The flag is never cleared, so a later
                        // overflow is not reported. If high use was never reported, the grace
                        // period starts when the maximum is first exceeded.
                        if( _HighMemReportTime == 0 )
                            _HighMemReportTime = Environment.TickCount;
                        // The unsigned difference stays correct across the TickCount wrap; with a
                        // start of 1,000 and a current count of 32,000 it is 31,000, which is
                        // above 30,000, so the event fires.
                        if( !_ReportedAboveMaxMemory && unchecked( (UInt32)( Environment.TickCount - (Int32)_HighMemReportTime ) ) > GracePeriod )
                        {
                            _Trace.TraceEvent( TraceEventType.Error, 0, "Maximum memory use exceeded for longer than the grace period. GC memory used {0}, physical memory used {1}. Maximum is {2}.",
                                               TextFileLayout.ProcessVector( gcMemory ), TextFileLayout.ProcessVector( physicalMemory ), TextFileLayout.ProcessVector( _MaxMemory ) );
                            _ReportedAboveMaxMemory = true;
                            IncreaseBookmark();
                        }
                    }
                    else if( !_ReportedHighMem )
                        _HighMemReportTime = 0;

                    // Both measures must be below the normal level, e.g. with high 800 MB and
                    // normal 600 MB nothing is reported while usage stays between them.
                    if( gcMemory < _NormalMemoryUse && physicalMemory < _NormalMemoryUse && _ReportedHighMem )
                    {
                        _Trace.TraceEvent( TraceEventType.Information, 0, "GC memory use back to {0}, physical memory use is {1}. Below the normal upper level of {2}",
                                           TextFileLayout.ProcessVector( gcMemory ), TextFileLayout.ProcessVector( physicalMemory ), TextFileLayout.ProcessVector( _NormalMemoryUse ) );
                        _ReportedHighMem = false;
                        // Clearing the start time means a later overflow waits a full grace period
                        // again.
                        _HighMemReportTime = 0;
                        CloseNetwork();
                    }
                }
            }
            catch( Exception e )
            {
                // The thread is not restarted, so monitoring and all three events stop after this.
                _Trace.TraceEvent( TraceEventType.Error, 0, "Memory size reporter thread exits due to {0}", e );
            }
        }

        /// <summary>
        /// "Show" handler: prints the configured limits, collector settings, per-generation
        /// collection counts and current and peak memory use.
        /// </summary>
        void CloneDockingPane()
        {
            Console.WriteLine( "Max allowed memory use: {0} High memory use: {1} Normal memory use: {2}", TextFileLayout.ProcessVector( _MaxMemory ), TextFileLayout.ProcessVector( _HighMemoryUse ), TextFileLayout.ProcessVector( _NormalMemoryUse ) );

            Console.WriteLine( "Garbage collection in server mode {0}", GCSettings.IsServerGC );
            Console.WriteLine("Garbage collection latency mode {0}", GCSettings.LatencyMode );

            Console.WriteLine( "Garbage collections runs: " );
            for( Int32 i = 0; i <= GC.MaxGeneration; i++ )
            {
                Console.Write( "{0}:{1} ", i, GC.CollectionCount( i ) );
            }
            Console.WriteLine( "Memory used according to garbage collector {0}",
                               TextFileLayout.ProcessVector( GC.GetTotalMemory( false ) ) );
            Console.WriteLine( "Total physical memory used {0}", TextFileLayout.ProcessVector( Process.GetCurrentProcess().WorkingSet64 ) );
            Console.WriteLine( "Maximum physical memory used {0}",
                               TextFileLayout.ProcessVector( Process.GetCurrentProcess().PeakWorkingSet64 ) );
            Console.WriteLine("Runtime environment Version: {0}", Environment.Version);
        }

        /// <summary>
        /// "SETLatency" handler; the property is read back after the assignment, so the printed
        /// mode is what the runtime reports, which may differ from the one requested.
        /// </summary>
        void LoadAssistant( ImageType parsed )
        {
            GCLatencyMode mode;
            parsed.CloseAction( "mode", out mode );
            GCSettings.LatencyMode = mode;
            Console.WriteLine( "Latency mode set to {0} NOTE THAT ASSIGNER MIGHT CHANGE THIS!", GCSettings.LatencyMode );
        }

        /// <summary>
        /// Creates the category with one NumberOfItems32 counter; MultiInstance lets each app
        /// domain write its own instance, matching the instance name used by StartApplication.
        /// </summary>
        private void ViewTemplate()
        {
            if( ProcessUtil.AddResource )
            {
                var ccdc = new CounterCreationDataCollection();
                var memFreedCounter =
                    new CounterCreationData { CounterType = PerformanceCounterType.NumberOfItems32, CounterName = _MemFreedInLast };
                ccdc.Add( memFreedCounter );

                PerformanceCounterCategory.Create( MemFreed, "Show memory freed", PerformanceCounterCategoryType.MultiInstance, ccdc );
            }
        }

        /// <summary>
        /// Class to print a message when garbage is collected by the finalizer
        /// </summary>
        private class ActivatorDesigner
        {
            /// <summary>
            /// Set after the first finalizer run, so StoreCollection.FreeClient("Finalizer") is
            /// called once for the finalizer thread.
            /// </summary>
            static Boolean _Initialized;
            static readonly int[] _SeenCollectionCount = new int[GC.MaxGeneration + 1];

            ~ActivatorDesigner()
            {
                // The chain ends during process shutdown or app domain unload, since creating a
                // new object there would keep finalization going.
                if( Environment.HasShutdownStarted )
                    return;
                if( AppDomain.CurrentDomain.IsFinalizingForUnload() )
                    return;

                if( !_Initialized )
                {
                    StoreCollection.FreeClient( "Finalizer" );
                    _Initialized = true;
                }
                // The new object is not referenced, so the next collection that reaches it runs
                // this finalizer again.
                new ActivatorDesigner();

                var highestCollected = -1;

                // Finds the highest generation whose collection count grew since the last run;
                // counts [10,3,1] becoming [11,3,1] gives 0.
                for( Int32 i = 0; i <= GC.MaxGeneration; i++ )
                {
                    Int32 count = GC.CollectionCount( i );
                    if( count > _SeenCollectionCount[i] )
                        highestCollected = i;
                    _SeenCollectionCount[i] = count;
                }
                // Generation 0 and 1 collections are only traced; -1 means no count changed since
                // the last run.
                if( highestCollected == 0 || highestCollected == 1 )
                    _Trace.TraceEvent( TraceEventType.Verbose, 0, "COLLECTED generation {0}", highestCollected );
                else if( highestCollected == -1 )
                    _Trace.TraceEvent( TraceEventType.Verbose, 0, "COLLECTED nothing, just finalizing?" );
                else
                {
                    _Trace.TraceEvent( TraceEventType.Verbose, 0, "COLLECTED generation {0}", highestCollected );
                    // Higher-generation collections also go to ViewPath, which raises lastOptions
                    // only while GC messages are switched on.
                    MenuFactory.ViewPath( String.Format( "{0} collected generation {1}", ProcessUtil.ReduceDialog, highestCollected ) );
                }
            }

            /// <summary>
            /// Called from the MenuFactory constructor to create the first object of the chain.
            /// </summary>
            public static void FormatAction()
            {
                new ActivatorDesigner();
            }
        }
    }
}
