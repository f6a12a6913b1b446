/*
 * Watches garbage-collector heap size and process working set, and registers a "Garbage" group of
 * console commands to show GC settings, force collections, set latency mode, grab and free memory,
 * and start or stop a periodic memory printout. The constructor stores the maximum, high and
 * normal thresholds, registers the commands, starts the finalizer-based EmulatorTree collection
 * detector, seeds the last-traced memory values and then starts a background thread running
 * RemoveAspect. That loop samples memory about every millisecond. It traces large changes and
 * feeds an optional performance counter with freed kilobytes. It raises propStorePosition, url and
 * keywordsHandle when memory goes high, stays above the maximum past the grace period, or returns
 * to normal. EmulatorTree's finalizer raises sessionHandle through DisconnectReference for
 * collections of generation 2 or above, but only while message display is toggled on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using System.Threading;

namespace PRIRORA.Diagnostics
{
    public class MethodCollection
    {
        public delegate void DeviceType(string message);
        /// <summary>
        /// Raised with a text message by DisconnectReference when a collection of generation 2 or
        /// above is detected and showing messages is toggled on.
        /// </summary>
        public static event DeviceType sessionHandle;
        /// <summary>
        /// Raised from the monitor thread when memory stays above the maximum past the grace
        /// period; categoryDisposed limits this to at most once per instance.
        /// </summary>
        public static event EventHandler url;
        /// <summary>
        /// Raised from the monitor thread when memory first goes above the high level; it is not
        /// raised again until memory has fallen below the normal level.
        /// </summary>
        public static event EventHandler propStorePosition;

        /// <summary>
        /// Raised from the monitor thread when memory falls below the normal level after a high
        /// warning.
        /// </summary>
        public static event EventHandler keywordsHandle;
 
        /// <summary>
        /// Byte counts for one gibibyte, mebibyte and kibibyte; childCategory turns freed bytes
        /// into kilobytes for the performance counter.
        /// </summary>
        public const long colorEnabled   = 1024 * 1024 * 1024;
        public const long handlerMap   = 1024 * 1024;
        public const long childCategory = 1024;
        /// <summary>
        /// Grace period in milliseconds that memory may stay above the maximum before the error is
        /// traced and url is raised.
        /// </summary>
        const long filterMap= 30000;
        const int nextValues = 100 * 1024 * 1024;
        /// <summary>
        /// Counter name used both when creating the category and when opening the counter, so the
        /// two always match.
        /// </summary>
        const string firstLog = "Mem kb freed in last second";
 
        static readonly SeverityTraceSource currentFilter = new SeverityTraceSource( "GarbageTest", SourceLevels.Information, true, false );

 
        /// <summary>
        /// Chunks allocated by GRAB stay referenced here, so the GC cannot reclaim them until FREE
        /// removes them from the list.
        /// </summary>
        readonly List<byte[]> syncObjectHandle = new List<byte[]>();
        /// <summary>
        /// GC heap size and working set at the last Information trace; a new trace is written only
        /// when either one moves more than 100 MB away from these.
        /// </summary>
        long captionLength;
        long activeMessage;
        /// <summary>
        /// Thresholds in bytes from the constructor: cancelToken is the maximum, keywordsHeader the
        /// high warning level, and nameCache the normal level below which a high state ends.
        /// </summary>
        readonly long cancelToken;
        readonly long keywordsHeader;
        readonly long nameCache;

        /// <summary>
        /// Collection count per generation seen on the previous poll, one slot for each generation
        /// 0 to MaxGeneration, so each poll can report how many collections ran since.
        /// </summary>
        static readonly int[] valuesHeader = new int[GC.MaxGeneration+1];
 
        /// <summary>
        /// Forwards a message to sessionHandle subscribers only while showing GC messages is on.
        /// The delegate is copied first so an unsubscribe between the null check and the call
        /// cannot leave it null.
        /// </summary>
        static void DisconnectReference( string colorEnabled )
        {
            if( !syncObjectPosition ) {
                return;
            }

            var handlers = sessionHandle;
            if( handlers != null )
            {
                handlers( colorEnabled );
            }
        }
 
        /// <summary>
        /// Joins the names of an enum type with '|' for help text and leaves a trailing separator;
        /// for example, names A and B give "A|B|".
        /// </summary>
        string ChangeTemplate( Type colorEnabled )
        {
            string[] names = Enum.GetNames( colorEnabled );
            StringBuilder builder = new StringBuilder();
            foreach( string name in names )
            {
                builder.Append( name );
                builder.Append( "|" );
            }
            return builder.ToString();
        }
 
        /// <summary>
        /// Decides whether GC messages reach sessionHandle; it starts false and each Message
        /// command flips it.
        /// </summary>
        static bool syncObjectPosition;
        void SearchWindow()
        {
            syncObjectPosition = !syncObjectPosition;
            Console.WriteLine( "{0} GC messages on status bar.", syncObjectPosition ? "Show" : "Don't show" );
        }
 
        /// <summary>
        /// Handles MONitor. "stop" disables the print timer, and "start" fires it at once and then
        /// every time milliseconds, 1000 by default. Any other state only prints usage. With a time
        /// of 0 the timer fires once and does not repeat.
        /// </summary>
        void AllocateCommand( ToolbarCollection colorEnabled )
        {
            if( !colorEnabled.OrderPackage( "state" )) {
                Console.WriteLine( "You must specify 'start' or 'stop', e.g. \"Monitor start\"" );
                return;
            }

            string state;
            colorEnabled.ResolveActivator( "state", out state );
            var start = state.Equals( "start", StringComparison.InvariantCultureIgnoreCase );
            var stop = state.Equals( "stop", StringComparison.InvariantCultureIgnoreCase );

            if( !start && !stop ) {
                Console.WriteLine( "You must specify 'start' or 'stop', e.g. \"Monitor start\"" );
                return;
            }

            if( stop )
            {
                Console.WriteLine( "Monitor stopped" );
                // An infinite due time and period disable the timer.
                keywordsDisposed.Change( Timeout.Infinite, Timeout.Infinite );
                return;
            }

            var delay = 1000;
            if( colorEnabled.OrderPackage( "time" )) {
                colorEnabled.ChangeFile( "time", out delay );
            }

            keywordsDisposed.Change( 0, delay );
            Console.WriteLine( "Monitor started. Checking every {0} milliseconds", delay );
        }
 
        /// <summary>
        /// Timer callback that ignores its state argument; it prints the current GC heap size
        /// without forcing a collection first.
        /// </summary>
        static void EnableDatabase( object colorEnabled )
        {
            Console.WriteLine( "Memory used {0}", System.GC.GetTotalMemory( false ).BatchBuildMenu() );
        }

        /// <summary>
        /// Raises url with this instance as sender; the delegate is copied so a concurrent
        /// unsubscribe cannot null it between the check and the call.
        /// </summary>
        void CloseDevice()
        {
            var nameChanged = url;
            if( nameChanged != null ) {
                nameChanged( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// Raises propStorePosition in the same way; it is called from the monitor thread, so
        /// handlers run on that thread.
        /// </summary>
        void BuildSelection()
        {
            var llineSymbol = propStorePosition;
            if( llineSymbol != null ) {
                llineSymbol( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// Raises keywordsHandle in the same way, also on the monitor thread.
        /// </summary>
        void ReplaceOptions()
        {
            var previousSize = keywordsHandle;
            if( previousSize != null ) {
                previousSize( this, EventArgs.Empty );
            }
        }
 
        /// <summary>
        /// Handles GRAB: allocates num chunks (1 by default) of the given byte size and keeps them
        /// in syncObjectHandle. For example, bytes 1048576 with num 3 holds 3 MiB. The total is
        /// computed in Int64 so a large size times count prints without int overflow.
        /// </summary>
        void SearchImage( ToolbarCollection colorEnabled )
        {
            if( colorEnabled.OrderPackage( "bytes" ) )
            {
                int size;
                colorEnabled.ChangeFile( "bytes", out size );
                int count = 1;
                if( colorEnabled.OrderPackage( "num" ) ) {
                    colorEnabled.ChangeFile( "num", out count );
                }
                Console.WriteLine( "Grabbing {0} chunks of {1}, total {2}", count, ( (Int64)size ).BatchBuildMenu(), ( (Int64)size * count ).BatchBuildMenu() );
                for( int i = 0; i < count; ++i ) {
                    byte[] chunk = new byte[size];
                    syncObjectHandle.Add( chunk );
                }

            }
            else {
                Console.WriteLine( "You must specify the number of bytes to grab" );
            }
        }

        /// <summary>
        /// Handles FREE: removes the first num chunks, or all chunks when num is omitted, capped at
        /// the list size. A num of 0 or below removes nothing. The memory returns only when the GC
        /// later collects the arrays.
        /// </summary>
        void ChangeTreeNode( ToolbarCollection colorEnabled )
        {
            // default frees all
            var count = syncObjectHandle.Count;
            if( colorEnabled.OrderPackage( "num" )) {
                colorEnabled.ChangeFile( "num", out count );
                if( count > syncObjectHandle.Count ) {
                    count = syncObjectHandle.Count;
                }
            }

            Console.WriteLine( "Freeing {0} chunks...", count );
            long freed = 0;
            // Walking the indices downward removes from the end of the range first, so the indices
            // still to be removed keep pointing at the same chunks.
            for( int n = count - 1; n >= 0; --n )
            {
                freed += syncObjectHandle[n].Length;
                syncObjectHandle.RemoveAt( n );
            }

            Console.WriteLine( "Freed {0} in total. Now {1} chunks left.", ( (Int64)freed ).BatchBuildMenu(), syncObjectHandle.Count );
        }

        /// <summary>
        /// Handles INstall when ProcessUtil.EnableDatabase is true. It deletes any existing
        /// "PRIRORA Garbage" category, recreates it through DetachToolbox and asks for a restart,
        /// because RemoveAspect opens its counter only once, when the thread starts.
        /// </summary>
        void TestDomain()
        {
            if( ProcessUtil.EnableDatabase ) {

                if( PerformanceCounterCategory.Exists( "PRIRORA Garbage" ) ) {
                    Console.WriteLine( "Removing previous version of \"PRIRORA Garbage\" category..." );
                    PerformanceCounterCategory.Delete( "PRIRORA Garbage" );
                    Console.WriteLine( "Removed." );
                }

                Console.WriteLine( "Installing \"PRIRORA Garbage\" categroy..." );
                if( !PerformanceCounterCategory.Exists( "PRIRORA Garbage" ) ) {
                    DetachToolbox();
                }
                Console.WriteLine( "Installed. You must restart this application to enable monitoring." );
                Console.WriteLine( "Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Garbage\"" );
            }
        }
 
        /// <summary>
        /// Handles COllect: forces a collection of the given generation using the GCCollectionMode
        /// parsed from the mode argument.
        /// </summary>
        void GenerateSymbol( ToolbarCollection colorEnabled )
        {
            int generation;
            colorEnabled.ChangeFile( "generation", out generation );

            System.GCCollectionMode mode;
            colorEnabled.ListNetwork<System.GCCollectionMode>( "mode", out mode );

            System.GC.Collect( generation, mode );
        }

        /// <summary>
        /// Runs on the background monitor thread until ServerDesigner.ApplicationIsShuttingDown is
        /// set, or until an exception ends it after being traced.
        /// </summary>
        void RemoveAspect()
        {
            ProjectResolver.ResolveActivator();

            // Stays null unless the category exists and the counter opens, in which case the
            // freed-memory update below is skipped.
            PerformanceCounter freedCounter = null;
            if( ProcessUtil.EnableDatabase ) {
                try {
                    if( PerformanceCounterCategory.Exists( "PRIRORA Garbage" ) ) {
                        // The instance name is the app domain's friendly name, one instance per
                        // domain in the multi-instance category.
                        freedCounter = new PerformanceCounter( "PRIRORA Garbage", firstLog, AppDomain.CurrentDomain.FriendlyName );
                        freedCounter.ReadOnly = false;
                    }
                }
                catch( Exception ex ) {
                    currentFilter.TraceEvent( TraceEventType.Error, 0, "Error checking if performace counter for freed memory exists: {0}", ex );
                }
            }

            int tick;
            try {
                var previousMemory = GC.GetTotalMemory( false );
                long freedMemory = 0;
                long lastTimestamp = Stopwatch.GetTimestamp();
                var resultSize = Process.GetCurrentProcess().WorkingSet64;
                tick = Environment.TickCount;
                while( !ServerDesigner.ApplicationIsShuttingDown ) {
                    // Sleeping 1 ms per pass limits sampling to roughly a thousand passes a
                    // second.
                    Thread.Sleep( 1 );
                    var memory = GC.GetTotalMemory( false );

                    var msgSize = String.Empty;
                    // Builds text such as "[0:2][1:1]" when generations 0 and 1 ran 2 and 1
                    // collections since the last pass.
                    for( int n = 0; n <= GC.MaxGeneration; ++n ) {
                        int collections = GC.CollectionCount( n );
                        if( collections > valuesHeader[n] ) {
                            msgSize += "[" + n + ":" + (collections-valuesHeader[n]) + "]";
                        }
                        valuesHeader[n] = collections;
                    }

                    // Only drops in heap size count as freed, and growth is ignored.
                    // previousMemory is updated either way, so each drop is counted once.
                    if( memory < previousMemory ) {
                        if( currentFilter.Switch.ShouldTrace( TraceEventType.Verbose ) )
                            currentFilter.TraceEvent( TraceEventType.Verbose, 0, "Freed up {0} {1}", ( previousMemory - memory ).BatchBuildMenu(), msgSize );
                        freedMemory += ( previousMemory - memory );
                    }
                    previousMemory = memory;

                    if( freedCounter != null ) {
                        var timestamp = Stopwatch.GetTimestamp();
                        // Once the converted timestamp difference exceeds 1000, the bytes freed
                        // since the last write are stored as kilobytes and the total restarts at
                        // zero.
                        if( DomainAttribute.BatchBuildMenu( timestamp - lastTimestamp ) > 1000 ) {
                            freedCounter.RawValue = freedMemory / childCategory;
                            lastTimestamp = timestamp;
                            freedMemory = 0;
                        }
                    }

                    // The unchecked subtraction keeps the elapsed time correct when
                    // Environment.TickCount wraps past int.MaxValue; the working set is refreshed
                    // only about once a second.
                    if( unchecked( Environment.TickCount - tick ) > 1000 ) {
                        resultSize = Process.GetCurrentProcess().WorkingSet64;
                        tick = Environment.TickCount;
                    }

                    // For example, with 300 MB last traced, a heap of 350 MB writes nothing and
                    // 401 MB writes a trace and becomes the new reference.
                    if( memory > captionLength + 100 * 1024 * 1024 || memory < captionLength - 100 * 1024 * 1024 || resultSize > activeMessage + 100 * 1024 * 1024 || resultSize < activeMessage - 100 * 1024 * 1024 ) {
                        currentFilter.TraceEvent( TraceEventType.Information, 0, "GC memory used {0} total physical memory used {1}", GC.GetTotalMemory( false ).BatchBuildMenu(), resultSize.BatchBuildMenu() );
                        captionLength = memory;
                        activeMessage = resultSize;
                    }

                    // The high warning fires once per episode: previousVariable blocks repeats
                    // until the normal-level check clears it, and keywordsInstance starts the
                    // grace timer. With the default thresholds of long.MaxValue this check and the
                    // maximum check never trigger.
                    if( memory > keywordsHeader || resultSize > keywordsHeader
                    ) {
                        if( !previousVariable ) {
                            currentFilter.TraceEvent( TraceEventType.Warning, 0, "Memory use is high. GC memory used is {0}, physical memory used is {1}. Anything above {2} is high.", memory.BatchBuildMenu(), resultSize.BatchBuildMenu(), keywordsHeader.BatchBuildMenu() );
                            previousVariable = true;
                            keywordsInstance = Environment.TickCount;
 
                            // notify the GUI
                            BuildSelection();
                        }
                    }

                    if (memory > cancelToken || resultSize > cancelToken)
                    {
                        // may happen for a short while when program is loading
                        // without a high warning the grace period starts when the maximum is first exceeded
                        if (keywordsInstance == 0)
                            keywordsInstance = Environment.TickCount;
                        // Casting the unchecked difference to uint measures elapsed milliseconds
                        // across a TickCount wrap. categoryDisposed is never cleared, so this
                        // error is traced at most once per instance. When neither the high state
                        // nor the maximum applies, the following else resets the timer.
                        if (!categoryDisposed && unchecked( (uint)( Environment.TickCount - (int)keywordsInstance ) ) > filterMap)
                        {
                            currentFilter.TraceEvent( TraceEventType.Error, 0, "Maximum memory use exceeded for longer than the grace period. GC memory used {0}, physical memory used {1}. Maximum is {2}.",
                                memory.BatchBuildMenu(), resultSize.BatchBuildMenu(), cancelToken.BatchBuildMenu() );
                            // stop waiting for it to go down, otherwise we'd spam the event log with these messages
                            categoryDisposed = true;
 
                            // notify the GUI
                            CloseDevice();
                        }   
                    }
                    else if( !previousVariable )
                        keywordsInstance = 0;

                    // Recovery needs both values below the normal level, which sits below the high
                    // level, so a value hovering near one threshold does not toggle the state back
                    // and forth.
                    if( previousVariable
                        && memory < nameCache && resultSize < nameCache ) {
                        currentFilter.TraceEvent( TraceEventType.Information, 0, "GC memory use back to {0}, physical memory use is {1}. Below the normal upper level of {2}",
                            memory.BatchBuildMenu(), resultSize.BatchBuildMenu(), nameCache.BatchBuildMenu() );
                        // reset high memory tracing flags
                        previousVariable = false;
                        keywordsInstance = 0;
                        
                        // notify the GUI
                        ReplaceOptions();
                    }
                }
            }
            catch( Exception thingie ) {
                // Any exception ends the monitor loop for good; it is traced and not rethrown.
                currentFilter.TraceEvent( TraceEventType.Error, 0, "Mem size reporter thread exits due to {0}", thingie );
            }
        }
 
        /// <summary>
        /// Handles Show. The per-generation counts are written with Console.Write, so the heap-size
        /// line continues on the same console line.
        /// </summary>
        void RebuildClient()
        {
            Console.WriteLine("Max allowed memory use: {0} High memory use: {1} Normal memory use: {2}", cancelToken.BatchBuildMenu(), keywordsHeader.BatchBuildMenu(), nameCache.BatchBuildMenu());
            Console.WriteLine("Garbage collection in server mode {0}", System.Runtime.GCSettings.IsServerGC);
            Console.WriteLine( "Garbage collection latency mode {0}", System.Runtime.GCSettings.LatencyMode );
            Console.WriteLine("Garbage collections runs: ");
            for (int n = 0; n <= GC.MaxGeneration; ++n)
                Console.Write("{0}:{1} ",n,GC.CollectionCount(n));
            Console.WriteLine("Memory used according to garbage collector {0}", System.GC.GetTotalMemory(false).BatchBuildMenu());
            Console.WriteLine("Total physical memory used {0}", Process.GetCurrentProcess().WorkingSet64.BatchBuildMenu());
            Console.WriteLine( "Maximum physical memory used {0}", Process.GetCurrentProcess().PeakWorkingSet64.BatchBuildMenu());
            Console.WriteLine( "Runtime environment Version: {0}", Environment.Version );
        }
 
        /// <summary>
        /// Handles SETLatency and prints the mode read back, because the runtime may not keep the
        /// requested setting.
        /// </summary>
        void NavigateDatabase( ToolbarCollection colorEnabled )
        {
            System.Runtime.GCLatencyMode mode;
            colorEnabled.ListNetwork<System.Runtime.GCLatencyMode>( "mode", out mode );

            System.Runtime.GCSettings.LatencyMode = mode;

            Console.WriteLine( "Latency mode set to {0} NOTE THAT ASSIGNER MIGHT CHANGE THIS!", System.Runtime.GCSettings.LatencyMode );
        }

        /// <summary>
        /// Creates the multi-instance category with one NumberOfItems32 counter named firstLog.
        /// PerformanceCounterCategory.Create throws if the category exists, so TestDomain calls
        /// this only after checking that it does not.
        /// </summary>
        void DetachToolbox()
        {
            if( ProcessUtil.EnableDatabase ) {
                var coll = new CounterCreationDataCollection();

                var numCounter = new CounterCreationData();
                numCounter.CounterType = PerformanceCounterType.NumberOfItems32;
                numCounter.CounterName = firstLog;
                coll.Add( numCounter );

                PerformanceCounterCategory.Create( "PRIRORA Garbage", "Show memory freed", PerformanceCounterCategoryType.MultiInstance, coll );
            }
        }
 
        /// <summary>
        /// TickCount when the high or maximum state began, with 0 meaning not timing; it is cast to
        /// int before the elapsed-time subtraction.
        /// </summary>
        long keywordsInstance;
        /// <summary>
        /// True from the high warning until memory drops below the normal level.
        /// </summary>
        bool previousVariable;
        /// <summary>
        /// Set once the maximum-exceeded error has been reported.
        /// </summary>
        bool categoryDisposed;

        /// <summary>
        /// Print timer for MONitor. The callback-only constructor leaves due time and period
        /// infinite, so it stays idle until MONitor start.
        /// </summary>
        readonly Timer keywordsDisposed;

        /// <summary>
        /// The defaults of long.MaxValue for the maximum and high levels switch those checks off.
        /// </summary>
        public MethodCollection( long colorEnabled = long.MaxValue, long handlerMap = long.MaxValue, long childCategory = 0 ) {

            keywordsDisposed = new Timer( EnableDatabase );

            cancelToken = colorEnabled;
            keywordsHeader = handlerMap;
            nameCache = childCategory;

            var root = Singleton<PRIRORA.CmdInterp.DiskOptions>.Instance.EditCondition( "Garbage", "Garbage collection tests" );
            root.Edit( new EditorAttribute( "Show", "Show garbage collector settings", RebuildClient ) );
            root.Edit( new EditorAttribute( "SETLatency", "Sets latency mode", NavigateDatabase, new LineService( "mode", "Latency mode to use (" + ChangeTemplate( typeof( System.Runtime.GCLatencyMode ) ) + ")" ) ) );
            root.Edit( new EditorAttribute( "COllect", "Force garbage collector to run", GenerateSymbol, 
                new LineService( "generation", "Generation to collect" ),
                new LineService( "mode", "Mode for garbage collection (" + ChangeTemplate( typeof( System.GCCollectionMode ) ) + ")" )

                ) );
            // INstall is registered only when performance counters can be used, matching the
            // checks inside TestDomain and DetachToolbox.
            if( ProcessUtil.EnableDatabase ) {
                root.Edit( new EditorAttribute( "INstall", "Install garbage performance counter", TestDomain ) );
            }
            root.Edit( new EditorAttribute( "GRAB", "Grab some memory", SearchImage, 
                new LineService( "bytes", "Size in bytes of chunk to grab" ),
                new PartitionService( "num", "Number of chunks to grab" )
                ) );
            root.Edit( new EditorAttribute( "FREE", "Free some memory", ChangeTreeNode,
                new PartitionService( "num", "Number of chunks to remove" )
                ) );
            root.Edit( new EditorAttribute( "MONitor", "Monitor memory uusage: Monitor (start/stop) [milliseconds between checks]", AllocateCommand,
                new LineService( "state", "start/stop" ),
                new PartitionService( "time", "Time in milliseconds between messages. 0 to disable" )
                ) );
            root.Edit( new EditorAttribute( "Message", "Toggles showing of GC messages on the status bar", SearchWindow ) );

           
            // run the final checker
            EmulatorTree.OpenStub();
 
           // Seeding from current values makes the first 100 MB trace relative to startup rather
           // than to zero.
           captionLength = GC.GetTotalMemory( false );
           activeMessage = Process.GetCurrentProcess().WorkingSet64;
            var thrd = new Thread( RemoveAspect );
            // A background thread does not keep the process alive at exit; the loop still exits on
            // ApplicationIsShuttingDown.
            thrd.IsBackground = true;
            thrd.Name = "Mem Size Reporter";
            thrd.Priority = ThreadPriority.Highest;

            thrd.Start();

            ProjectResolver.ResolveActivator( thrd );
        }

        /// <summary>
        /// Detects collections through finalization. Each instance is unreferenced as soon as it is
        /// created, so its finalizer runs after a collection and creates the next instance, keeping
        /// the chain going.
        /// </summary>
        class EmulatorTree
        {
            /// <summary>
            /// Per-generation counts seen at the last finalization, kept apart from valuesHeader so
            /// the detector and the monitor loop each compare against their own previous counts.
            /// </summary>
            static readonly int[] colorEnabled = new int[GC.MaxGeneration+1];
            public EmulatorTree()
            {
            }
 
            /// <summary>
            /// The chain stops on process shutdown or app domain unload, when no new instance is
            /// created.
            /// </summary>
            ~EmulatorTree()
            {
                if( Environment.HasShutdownStarted ) {
                    return;
                }
                if( AppDomain.CurrentDomain.IsFinalizingForUnload() ){
                    return;
                }

                // create a new instance so the next collection is caught as well
                new EmulatorTree();
                // Ends as the highest generation whose count rose. For example, counts rising for
                // 0 and 1 give 1, and -1 means no count rose.
                int generation = -1;
                for( int n = 0; n <= GC.MaxGeneration; ++n )
                {
                    int count = System.GC.CollectionCount( n );
                    if( count > colorEnabled[n] ) {
                        generation = n;
                    }
                    colorEnabled[n] = count;
                }

                if( generation == 0 || generation == 1 ) {
                    // the gen 0 or gen 1 collections only happen for things which are
                    // harmless to memory use
                    currentFilter.TraceEvent( TraceEventType.Verbose, 0, "COLLECTED generation {0}", generation );
                }
                else if( generation == -1 ) {
                    currentFilter.TraceEvent( TraceEventType.Verbose, 0, "COLLECTED nothing, just finalizing?" );
                }
                else {
                    // Only collections of generation 2 or above are forwarded to sessionHandle,
                    // tagged with ProcessUtil.ResolveActivator.
                    currentFilter.TraceEvent( TraceEventType.Verbose, 0, "COLLECTED generation {0}", generation );
                    DisconnectReference( string.Format( "{0} collected generation {1}", ProcessUtil.ResolveActivator, generation ) );
                }
            }

            public static void OpenStub() 
            {
                // create the first instance, whose finalizer reports when the GC is run
                new EmulatorTree();
            }
        }
    }
}
