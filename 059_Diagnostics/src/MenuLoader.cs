using App=Utils.NodeDictionaryStubLoader;
using StringUtil=Utils.RegistryStubLoader;
using EventUtil=Utils.StoreEventArgsStubLoader;
using TimeUtil=Utils.ConnectionScopeStubLoader;

namespace PRIRORA.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime;
    using System.Text;
    using System.Threading;
    using PRIRORA.CmdInterp;
    using PRIRORA.UtilsLib;
    using PRIRORA.Severity;

    /// <summary>
    /// Provides methods for handling garbage collection.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A background thread watches the memory used according to the garbage collector and the working set of the process.
    /// </para>
    /// <para>
    /// Three levels can be given: a normal level, a high level (the red zone) and a maximum. Events are fired when memory use enters
    /// the red zone, when it has been above the maximum for longer than a grace period of 30 seconds after entering the red zone,
    /// and when it is back below the normal level. The two thresholds keep the events from toggling back and forth.
    /// </para>
    /// <para>
    /// In development mode a performance counter for freed memory can be installed to fine tune the settings.
    /// </para>
    /// </remarks>
    public class MenuLoader
	{
		#region Public Events

		/// <summary>
		/// Implements a delegate for the event handlers
		/// </summary>
		public delegate void ResourceContext(string message);

		/// <summary>
		/// Fired when memory use has been above the maximum for longer than the grace period.
		/// </summary>
		public static event EventHandler rootValues;

		/// <summary>
		/// Fired when a full garbage collection has been seen and showing of GC messages is turned on.
		/// </summary>
		public static event ResourceContext userDataCollection;

		/// <summary>
		/// Fired when memory use enters the red zone, i.e. goes above the high level.
		/// </summary>
		public static event EventHandler rootWindow;

		/// <summary>
		/// Fired when memory use is back below the normal level after having been in the red zone.
		/// </summary>
		public static event EventHandler handlerCollection;
		#endregion

		#region Public Static Constants
		/// <summary>
		/// One gigabyte
		/// </summary>
		public const long urlList = 1024L * 1024 * 1024;

		/// <summary>
		/// One megabyte
		/// </summary>
		public const long cancelInitialized = 1024L * 1024;

		/// <summary>
		/// One kilobyte
		/// </summary>
		public const long parentVersion = 1024L;
		#endregion

		#region Private Static Constants
		/// <summary>
		/// Size of a jump, 100 MB, in either measure that makes the trace log both values and take
		/// them as the new baseline.
		/// </summary>
		private const int userDataID = 100 * 1024 * 1024;
		/// <summary>
		/// Grace period in milliseconds, compared against Environment.TickCount differences, so
		/// 30000 means 30 seconds after entering the red zone.
		/// </summary>
		private const long childUrl = 30 * 1000;
		/// <summary>
		/// Counter name is used both when creating the category and when opening the counter, so
		/// the two must match.
		/// </summary>
		private const string categoryID = "Mem kb freed in last second";
		#endregion

		#region Private Static Variables
		private static bool nodePosition = false;
		private static readonly SeverityTraceSource keywordsCount = new SeverityTraceSource("GarbageTest", SourceLevels.Information, true, false);
		/// <summary>
		/// Last seen collection count per generation, indexed 0 to GC.MaxGeneration; only the
		/// reporter thread updates it.
		/// </summary>
		private static readonly int[] queryCache = new int[GC.MaxGeneration + 1];
		#endregion

		#region Private Member Variables
		private List<byte[]> containerCollection = new List<byte[]>();
		/// <summary>
		/// Set once when the maximum is exceeded past the grace period and cleared when use is back
		/// to normal, so the maximum event fires at most once per high-use episode.
		/// </summary>
		private bool keywordsPosition; //Maximum exceeded has been reported
		/// <summary>
		/// True between the red zone event and the back-to-normal event; guards both so each fires
		/// once per transition.
		/// </summary>
		private bool filterInitialized; //In red zone
		private long categoryEnabled;
		private long lineList;
		private long uriToken;
		private readonly long namesLength;
		private readonly long userDataInitialized;
		private readonly long variableCollection;
		private readonly Timer wrapperLength;
		#endregion

		#region Constructors

		/// <summary>
		/// Creates new instance of class
		/// </summary>
		public MenuLoader(long urlList = long.MaxValue, long cancelInitialized = long.MaxValue, long parentVersion = 0)
        {
			// Created without a due time, so it stays idle until the Monitor command starts it.
			wrapperLength = new Timer(AttachConfig);

			// Default maximum and high levels of long.MaxValue are never exceeded, and a normal
			// level of 0 is never undercut, so with defaults no events fire.
			namesLength = urlList;
			userDataInitialized = cancelInitialized;
			variableCollection = parentVersion;

			//The tests
			SymbolScope garbageScope = Singleton<DriveSerializer>.Instance.NavigateReferenceAndTestStream("Garbage", "Garbage collection tests");
			garbageScope.HideMethod(new TeltanexScope("Show", "Show garbage collector settings", new PartitionInfo(SearchConfig)));
			garbageScope.HideMethod(new TeltanexScope("SETLatency", "Sets latency mode", new StoreSet(RemoveResource), new ComponentCollection("mode", "Latency mode to use (" + DisposeTemplate(typeof(GCLatencyMode)) + ")")));
			garbageScope.HideMethod(new TeltanexScope("COllect", "Force garbage collector to run", new StoreSet(FormatQueue), new ComponentCollection("generation", "Generation to collect"), new ComponentCollection("mode", "Mode for garbage collection (" + DisposeTemplate(typeof(GCCollectionMode)) + ")")));

			if(ProcessUtil.IsInDevelopmentMode)
				garbageScope.HideMethod(new TeltanexScope("INstall", "Install garbage performance counter", new PartitionInfo(AllocateNode)));

			garbageScope.HideMethod(new TeltanexScope("GRAB", "Grab some memory", new StoreSet(AllocateCommand), new ComponentCollection("bytes", "Size in bytes of chunk to grab"), new PathHelper("num", "Number of chunks to grab")));
			garbageScope.HideMethod(new TeltanexScope("FREE", "Free some memory", new StoreSet(PublishDockingPane), new PathHelper("num", "Number of chunks to remove")));

			garbageScope.HideMethod(new TeltanexScope("MONitor", "Monitor memory uusage: Monitor (start/stop) [milliseconds between checks]", new StoreSet(CopyBookmark), new ComponentCollection("state", "start/stop"), new PathHelper("time", "Time in milliseconds between messages. 0 to disable")));
			garbageScope.HideMethod(new TeltanexScope("Message", "Toggles showing of GC messages on the status bar", new PartitionInfo(ProcessSolution)));

			//Start watching collections
			DeviceEditor.TestStream();

			//Initialize freed memory estimate
			categoryEnabled = GC.GetTotalMemory(false);
			// Baselines for the 100 MB jump check in the reporter loop.
			lineList = Process.GetCurrentProcess().WorkingSet64;

			//Start mem size reporter thread
			Thread reporter = new Thread(DetachBuilder);
			// Background so it does not keep the process alive; highest priority so samples keep
			// coming under load.
			reporter.IsBackground = true;
			reporter.Name = "Mem Size Reporter";
			reporter.Priority = ThreadPriority.Highest;
			reporter.Start();
			EventUtil.QuoteOptions(reporter);
		}
		#endregion

		#region Private Static Delegate Invokers
		private static void SelectMenu(string category)
		{
			// Only forwards full-collection messages while the Message command has switched them
			// on.
			if(!nodePosition)
				return;

			// Copied to a local so a handler removed on another thread between the null check and
			// the call cannot cause a null call.
			ResourceContext localEvent = userDataCollection;
			if(localEvent != null)
			{
				localEvent(category);
			}
		}
		#endregion

		#region Private Delegate Invokers
		private string DisposeTemplate(Type serviceTypeEnum)
		{
			// Builds the choices for command help, e.g. "A|B|" for an enum with names A and B; the
			// trailing bar is kept.
			string[] names = Enum.GetNames(serviceTypeEnum);
			StringBuilder result = new StringBuilder();
			foreach(string name in names)
			{
				result.Append(name);
				result.Append("|");
			}
			return result.ToString();
		}

		private void ProcessSolution()
		{
			nodePosition = !nodePosition;
			System.Console.WriteLine("{0} GC messages on status bar.", (nodePosition ? "Show" : "Don't show"));
		}

		private void CopyBookmark(IconDesigner designer)
		{
			string name;
			if(!designer.LoadControl("state"))
			{
				System.Console.WriteLine("You must specify 'start' or 'stop', e.g. \"Monitor start\"");
				return;
			}
			designer.QuoteOptions("state", out name);
			bool start = ("start".Equals(name, StringComparison.InvariantCultureIgnoreCase));
			bool stop = ("stop".Equals(name, StringComparison.InvariantCultureIgnoreCase));
			if(!start && !stop)
			{
				System.Console.WriteLine("You must specify 'start' or 'stop', e.g. \"Monitor start\"");
				return;
			}
			if(stop)
			{
				System.Console.WriteLine("Monitor stopped");
				wrapperLength.Change(Timeout.Infinite, Timeout.Infinite);
				return;
			}

			int timeBetweenMessageInMs = 1000;
			if(designer.LoadControl("time"))
			{
				// A time of 0 gives a period of 0, so the timer fires once and then stops.
				designer.DisconnectDialog("time", out timeBetweenMessageInMs);
			}

			wrapperLength.Change(0, timeBetweenMessageInMs);
			System.Console.WriteLine("Monitor started. Checking every {0} milliseconds", timeBetweenMessageInMs);
		}

		private static void AttachConfig(Object context)
		{
			System.Console.WriteLine("Memory used {0}", StringUtil.ConnectWindow(GC.GetTotalMemory(false)));
		}

		private void ListMemory()
		{
			EventHandler localEvent = rootValues;
			if(localEvent != null)
			{
				localEvent(this, EventArgs.Empty);
			}
		}

		private void SplitStub()
		{
			EventHandler localEvent = rootWindow;
			if(localEvent != null)
			{
				localEvent(this, EventArgs.Empty);
			}
		}

		private void DeleteToolbox()
		{
			EventHandler localEvent = handlerCollection;
			if(localEvent != null)
			{
				localEvent(this, EventArgs.Empty);
			}
		}

		private void AllocateCommand(IconDesigner designer)
		{
			if(designer.LoadControl("bytes"))
			{
				int bytes;
				designer.DisconnectDialog("bytes", out bytes);
				int num = 1;
				if(designer.LoadControl("num"))
				{
					designer.DisconnectDialog("num", out num);
				}
				System.Console.WriteLine("Grabbing {0} chunks of {1}, total {2}",
					num,
					StringUtil.ConnectWindow(bytes),
					StringUtil.ConnectWindow((long)bytes * num));

				for(int i = 0; i < num; i++)
				{
					byte[] buf = new byte[bytes];
					containerCollection.Add(buf);
				}
			}
			else
			{
				System.Console.WriteLine("You must specify the number of bytes to grab");
			}
		}

		private void PublishDockingPane(IconDesigner designer)
		{
			// Without a num argument all chunks are freed; a larger num is clamped to the count.
			int num = containerCollection.Count;
			if(designer.LoadControl("num"))
			{
				designer.DisconnectDialog("num", out num);
				if(num > containerCollection.Count)
				{
					num = containerCollection.Count;
				}
			}
			System.Console.WriteLine("Freeing {0} chunks...", num);
			long freedBytes = 0;
			// Removes from the end of the list so the last num chunks go and no elements are
			// shifted.
			for(int i = num - 1; i >= 0; i--)
			{
				freedBytes += containerCollection[i].Length;
				containerCollection.RemoveAt(i);
			}
			System.Console.WriteLine("Freed {0} in total. Now {1} chunks left.", StringUtil.ConnectWindow(freedBytes), containerCollection.Count);
		}

		private void AllocateNode()
		{
			if(ProcessUtil.IsInDevelopmentMode)
			{
				// Deletes and recreates the category so a changed counter definition takes effect;
				// the new one is only opened by a freshly started reporter thread.
				if(PerformanceCounterCategory.Exists("PRIRORA Garbage"))
				{
					System.Console.WriteLine("Removing previous version of \"PRIRORA Garbage\" category...");
					PerformanceCounterCategory.Delete("PRIRORA Garbage");
					System.Console.WriteLine("Removed.");
				}
				System.Console.WriteLine("Installing \"PRIRORA Garbage\" categroy...");

				if(!PerformanceCounterCategory.Exists("PRIRORA Garbage"))
                {
					TestMethod();
				}
				System.Console.WriteLine("Installed. You must restart this application to enable monitoring.");
				System.Console.WriteLine("Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Garbage\"");
			}
		}

		private void FormatQueue(IconDesigner designer)
		{
			int generation;
			GCCollectionMode mode;
			designer.DisconnectDialog("generation", out generation);
			designer.NavigateSolution<GCCollectionMode>("mode", out mode);
			GC.Collect(generation, mode);
		}

		private void DetachBuilder()
		{
			EventUtil.QuoteOptions();

			PerformanceCounter mem = null;
			if(ProcessUtil.IsInDevelopmentMode)
			{
				try
				{
					if(PerformanceCounterCategory.Exists("PRIRORA Garbage"))
					{
						// Instance name is the app domain name so several processes share the
						// multi-instance category; writable so RawValue can be set.
						mem = new PerformanceCounter("PRIRORA Garbage", categoryID, AppDomain.CurrentDomain.FriendlyName, false);
						mem.ReadOnly = false;
					}
				}
				catch(Exception x)
				{
					keywordsCount.TraceEvent(TraceEventType.Error, 0, "Error checking if performace counter for freed memory exists: {0}", x);
				}
			}

			try
			{
				//Report in one second time blocks the amount freed up in the interval.
				long lastUsedMemory = GC.GetTotalMemory(false);
				long amountFreed = 0;
				long lastTimestamp = Stopwatch.GetTimestamp(); //Orderable, not a time
				long lastWorkingSet = Process.GetCurrentProcess().WorkingSet64;
				int lastTickCount = Environment.TickCount;

				// Polls roughly every millisecond until shutdown; any exception ends the thread
				// and is traced.
				while(!App.ApplicationIsShuttingDown)
				{
					Thread.Sleep(1);
					long nowUsedMemory = GC.GetTotalMemory(false);
					string version = string.Empty;
					for(int i = 0; i <= GC.MaxGeneration; i++)
					{
						int nowCount = GC.CollectionCount(i);
						// Lists every generation collected since the last poll, e.g. "[0:2][1:1]"
						// for two gen 0 and one gen 1 collections.
						if(nowCount > queryCache[i])
							version += "[" + i + ":" + (nowCount - queryCache[i]) + "]";
						queryCache[i] = nowCount;
					}
					// Only drops in GC memory count as freed; growth is ignored but still becomes
					// the new baseline.
					if(nowUsedMemory < lastUsedMemory)
					{
						if(keywordsCount.Switch.ShouldTrace(TraceEventType.Verbose))
							keywordsCount.TraceEvent(TraceEventType.Verbose, 0, "Freed up {0} {1}", StringUtil.ConnectWindow(lastUsedMemory - nowUsedMemory), version);
						amountFreed += lastUsedMemory - nowUsedMemory;
					}
					lastUsedMemory = nowUsedMemory;
					if(mem != null)
					{ //Fill in performance counter each second if enabled
						long nowTimestamp = Stopwatch.GetTimestamp();
						// Counter is written at most once per second with the bytes freed in that
						// window, then the sum restarts.
						if(TimeUtil.ConnectWindow(nowTimestamp - lastTimestamp) > 1000 * 1)
						{
							mem.RawValue = (amountFreed / 1024); //Reported in kB
							lastTimestamp = nowTimestamp;
							amountFreed = 0;
						}
					}
					// WorkingSet64 is read only about once a second because a fresh Process query
					// per millisecond poll is costly.
					if(unchecked(Environment.TickCount - lastTickCount) > 1000)
					{ //Update working set estimate every second
						lastWorkingSet = Process.GetCurrentProcess().WorkingSet64;
						lastTickCount = Environment.TickCount;
					}

					if(nowUsedMemory > categoryEnabled + userDataID || nowUsedMemory < categoryEnabled - userDataID
						|| lastWorkingSet > lineList + userDataID || lastWorkingSet < lineList - userDataID)
					{ //More than 100 MB jump since last estimate
						keywordsCount.TraceEvent(TraceEventType.Verbose, 0, "GC memory used {0} total physical memory used {1}", StringUtil.ConnectWindow(GC.GetTotalMemory(false)), StringUtil.ConnectWindow(lastWorkingSet));
						categoryEnabled = nowUsedMemory;
						lineList = lastWorkingSet;
					}

					// Either GC memory or working set above the high level enters the red zone;
					// the time of entry starts the grace period.
					if(nowUsedMemory > userDataInitialized || lastWorkingSet > userDataInitialized)
					{ //In red zone
						if(!filterInitialized)
						{
							keywordsCount.TraceEvent(TraceEventType.Warning, 0, "Memory use is high. GC memory used is {0}, physical memory used is {1}. Anything above {2} is high.", StringUtil.ConnectWindow(nowUsedMemory), StringUtil.ConnectWindow(lastWorkingSet), StringUtil.ConnectWindow(userDataInitialized));
							filterInitialized = true;
							uriToken = Environment.TickCount;
							SplitStub();
						}
					}

					if(nowUsedMemory > namesLength || lastWorkingSet > namesLength)
					{
						// Outside the red zone the grace period starts when the maximum is first
						// exceeded.
						if(uriToken == 0)
							uriToken = Environment.TickCount;
						if(!keywordsPosition && unchecked((uint)(Environment.TickCount - (int)uriToken)) > childUrl)
						{
							keywordsCount.TraceEvent(TraceEventType.Error, 0, "Maximum memory use exceeded for longer than the grace period. GC memory used {0}, physical memory used {1}. Maximum is {2}.", StringUtil.ConnectWindow(nowUsedMemory), StringUtil.ConnectWindow(lastWorkingSet), StringUtil.ConnectWindow(namesLength));
							keywordsPosition = true;
							ListMemory();
						}
					}
					else if(!filterInitialized)
						uriToken = 0;

					// Leaving needs both measures below the normal level, which is meant to lie
					// under the high level, so use between the two levels changes no state.
					if(nowUsedMemory < variableCollection && lastWorkingSet < variableCollection && filterInitialized)
					{ //Two treshold mechanism to prevent toggling back and forth
						keywordsCount.TraceEvent(TraceEventType.Verbose, 0, "GC memory use back to {0}, physical memory use is {1}. Below the normal upper level of {2}", StringUtil.ConnectWindow(nowUsedMemory), StringUtil.ConnectWindow(lastWorkingSet), StringUtil.ConnectWindow(variableCollection));
						filterInitialized = false;
						keywordsPosition = false;
						// Resets the grace start so a later exceedance outside the red zone is
						// timed from when it begins.
						uriToken = 0;
						DeleteToolbox();
					}
				}
			}
			catch(Exception x)
			{
				keywordsCount.TraceEvent(TraceEventType.Error, 0, "Mem size reporter thread exits due to {0}", x);
			}
		}

		private void SearchConfig()
		{
			System.Console.WriteLine("Max allowed memory use: {0} High memory use: {1} Normal memory use: {2}", StringUtil.ConnectWindow(namesLength), StringUtil.ConnectWindow(userDataInitialized), StringUtil.ConnectWindow(variableCollection));
			System.Console.WriteLine("Garbage collection in server mode {0}", GCSettings.IsServerGC);
			System.Console.WriteLine("Garbage collection latency mode {0}", GCSettings.LatencyMode);
			System.Console.WriteLine("Garbage collections runs: ");
			for(int i = 0; i <= GC.MaxGeneration; i++)
			{
				System.Console.Write("{0}:{1} ", i, GC.CollectionCount(i));
			}
			System.Console.WriteLine("Memory used according to garbage collector {0}", StringUtil.ConnectWindow(GC.GetTotalMemory(false)));
			System.Console.WriteLine("Total physical memory used {0}", StringUtil.ConnectWindow(Process.GetCurrentProcess().WorkingSet64));
			System.Console.WriteLine("Maximum physical memory used {0}", StringUtil.ConnectWindow(Process.GetCurrentProcess().PeakWorkingSet64));
			System.Console.WriteLine("Runtime environment Version: {0}", Environment.Version);
		}

		private void RemoveResource(IconDesigner designer)
		{
			GCLatencyMode mode;
			designer.NavigateSolution<GCLatencyMode>("mode", out mode);
			// The runtime may not accept the requested mode, so the value read back is printed.
			GCSettings.LatencyMode = mode;
			System.Console.WriteLine("Latency mode set to {0} NOTE THAT ASSIGNER MIGHT CHANGE THIS!", GCSettings.LatencyMode);
		}

		private void TestMethod()
        {
			if (ProcessUtil.IsInDevelopmentMode)
			{
				CounterCreationDataCollection counterCollection = new CounterCreationDataCollection();
				CounterCreationData memCounter = new CounterCreationData();
				memCounter.CounterType = PerformanceCounterType.NumberOfItems32;
				memCounter.CounterName = categoryID;
				counterCollection.Add(memCounter);
				PerformanceCounterCategory.Create("PRIRORA Garbage", "Show memory freed", PerformanceCounterCategoryType.MultiInstance, counterCollection);
			}
		}
		#endregion

		#region Class Destructor
		private class DeviceEditor
		{
			private static readonly int[] collectionCount = new int[GC.MaxGeneration + 1];

			public DeviceEditor()
			{
				//Empty
			}
			/// <summary>
			/// Finalizer runs once per collection that reaches this object, giving a hook to notice
			/// collections.
			/// </summary>
			~DeviceEditor()
			{
				// No new instance during shutdown or unload, otherwise the chain would keep
				// finalizing objects as the domain tears down.
				if(Environment.HasShutdownStarted) return;
				if(AppDomain.CurrentDomain.IsFinalizingForUnload()) return;
				// Replaces itself so the next collection is also seen.
				new MenuLoader.DeviceEditor(); //New instance to be finalized at the next collection

				//Determine what collection was made
				int generation = -1;
				// Keeps the highest generation whose count went up since the last finalization; -1
				// if none did.
				for(int i = 0; i <= GC.MaxGeneration; i++)
				{
					int nowCount = GC.CollectionCount(i);
					if(nowCount > collectionCount[i])
						generation = i;
					collectionCount[i] = nowCount;
				}
				// Only collections of generation 2 or higher are passed on as status messages; gen
				// 0 and 1 are just traced.
				if(generation == 0 || generation == 1)
				{
					keywordsCount.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", generation);
				}
				else
				{
					if(generation == -1)
					{
						keywordsCount.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED nothing, just finalizing?");

					}
					else
					{
						keywordsCount.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", generation);
						SelectMenu(string.Format("{0} collected generation {1}", ProcessUtil.ExecutableName, generation));
					}
				}
			}
			public static void TestStream()
			{
				new MenuLoader.DeviceEditor(); //Start watching collections
			}
		}
		#endregion
	}
}
