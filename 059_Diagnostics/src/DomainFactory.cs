/*
 * Watches managed memory use and garbage collections, and adds console commands to inspect and
 * drive the collector. The constructor stores three byte thresholds (maximum, high, normal),
 * registers the commands, starts a self-renewing finalizer object that traces each collection, and
 * starts a background thread. That thread samples GC.GetTotalMemory about once per millisecond
 * until the application shuts down. It traces freed memory and large swings and feeds an optional
 * performance counter. It raises the three static events as use goes above the high level, stays
 * above the maximum past a grace period, and drops back below the normal level.
 */
using System;
using System.IO;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using System.Threading;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using System.Runtime;
using System.Collections.Generic;
using System.Text;

namespace PRIRORA.Diagnostics {
	public class DomainFactory {
	    /// <summary>
	    /// Byte counts for one GB, MB and KB; DeployBuilder uses them as unit thresholds,
	    /// UnregisterOutline divides by activeFont to print megabytes, and the reporter divides by
	    /// sessionCache to write kilobytes to the counter.
	    /// </summary>
	    public const long queryID = 1024L * 1024L * 1024L;
	    public const long activeFont = 1024L * 1024L;
	    public const long sessionCache = 1024L;
        /// <summary>
        /// Grace period in Environment.TickCount milliseconds that use must stay above the maximum
        /// before the maximum event is raised.
        /// </summary>
        private const long uriHandle = 30000L;
        /// <summary>
        /// Counter name shared by ClearStore, which creates it, and SaveOptions, which opens it for
        /// writing.
        /// </summary>
        private const string pathCache = "Mem kb freed in last second";
        /// <summary>
        /// Reference level for the "Memory used" trace; it moves to the current sample each time
        /// use drifts more than 100 MB from it.
        /// </summary>
        private long session;
        /// <summary>
        /// Maximum allowed use; with the default long.MaxValue no sample can exceed it, so the
        /// maximum checks never fire.
        /// </summary>
        private readonly long cancelList = long.MaxValue;
        private readonly long syncObjectDisposed = long.MaxValue;
        /// <summary>
        /// Normal level; with the default 0 no sample is below it, so the high state, once entered,
        /// is never cleared.
        /// </summary>
        private readonly long queryLength;
        /// <summary>
        /// Set when the maximum event has been raised; nothing clears it.
        /// </summary>
        private bool propStoreSet;
        /// <summary>
        /// True from the high-use warning until use drops below the normal level; it stops the
        /// warning from repeating.
        /// </summary>
        private bool namesDisposed;
        /// <summary>
        /// TickCount when the high or maximum state began; 0 means no grace period is running.
        /// </summary>
        private long nameHandle;
        /// <summary>
        /// The parameters share their names with the public constants, so the body reads the
        /// arguments, not the constants.
        /// </summary>
        public DomainFactory(long queryID = long.MaxValue, long activeFont = long.MaxValue, long sessionCache = 0)
        {
            cancelList = queryID;
            syncObjectDisposed = activeFont;
            queryLength = sessionCache;
            // Each registered handler reads its arguments by the names given in its StubInfo or
            // FunctionLayout entries.
            DatabaseSite builder = Singleton<DatabaseScope>.Instance.AddSolution("Garbage", "Garbage collection tests");
            builder.SelectIcon(new ToolbarOptions("Show", "Show garbage collecor settings", this.UnregisterOutline));
            builder.SelectIcon(new ToolbarOptions("SETLatency", "Sets latency mode", this.NavigateSolution, 
                new StubInfo("mode", "Latency mode to use (" + QuoteDeployment(typeof(GCLatencyMode))+ ")")));
            builder.SelectIcon(new ToolbarOptions("COllect", "Force garbage collector to run", this.TestDockingPane,
                new StubInfo("generation", "Generation to collect"),
                new StubInfo("mode", "Mode for garbage collection (" + QuoteDeployment(typeof(GCCollectionMode)) + ")")));
            if (ProcessUtil.IsInDevelopmentMode) {
                builder.SelectIcon(new ToolbarOptions("INstall", "Install garbage performance counter", this.ReduceAssembly));
            }
            builder.SelectIcon(new ToolbarOptions("GRAB", "Grab some memory", this.CheckForm,
                new StubInfo("bytes", "Size in bytes of chunk to grab"),
                new FunctionLayout("num", "Number of chunks to grab")));
            // Creates the first object of the finalizer chain that traces collections.
            Toolbox.AttachFile();
            // Baseline for the ±100 MB drift check in the reporter loop.
            session = GC.GetTotalMemory(false);
            Thread worker = new Thread(new ThreadStart(SaveOptions));
            // A background thread does not keep the process alive, so the loop needs no explicit
            // stop.
            worker.IsBackground = true;
            worker.Name = "Mem Size Reporter";
            worker.Priority = ThreadPriority.Highest;
            worker.Start();
            CommandTableAspectToken.ExitXmlFile(worker);
        }
        public delegate void PackageStream(string message);
        /// <summary>
        /// Passes the message to the registered collection notification handler, in development mode only
        /// </summary>
        /// <param name="message">Any relevant message</param>
        private static void ToggleDevice(string message) {
            if (!ProcessUtil.IsInDevelopmentMode) {
                return;
            }
            // Copying the static field to a local means a handler removed on another thread
            // between the null check and the call cannot cause a null invocation.
            PackageStream garbageCounter = cancelCount;
            if (garbageCounter != null) {
                garbageCounter(message);
            }
        }
        /// <summary>
        /// Joins the enum names, each followed by a bar, for the help text; names A and B give
        /// "A|B|", with a trailing bar.
        /// </summary>
        private string QuoteDeployment(Type type) {
            string[] values = Enum.GetNames(type);
            // Append the value for displaying the choose message.
            StringBuilder stb = new StringBuilder();
            foreach (string s in values) {
                stb.Append(s);
                stb.Append("|");
            }
            return stb.ToString();
        }
		/// <summary>
		/// Raised once, after use has stayed above the maximum for longer than the grace period.
		/// </summary>
		public static event TemplateInvoker reasonEnabled;
        private void ExtractToolbar() {
            TemplateInvoker memUsageHigh = reasonEnabled;
            if (memUsageHigh != null) {
                memUsageHigh(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Raised when use first goes above the high level, and again after each return to normal.
        /// </summary>
        public static event OptionsToken parentFont;
        private void SaveDialog() {
            OptionsToken memUsageNormal = parentFont;
            if (memUsageNormal != null) {
                memUsageNormal(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Raised when use drops below the normal level after a high warning.
        /// </summary>
        public static event LineStream propStoreLength;
        private void GenerateSelection() {
            LineStream maxMemUsed = propStoreLength;
            if (maxMemUsed != null) {
                maxMemUsed(this, EventArgs.Empty);
            }
        }
        public delegate void TemplateInvoker(
            object sender,
            EventArgs e
        );
        public delegate void OptionsToken(
            object sender,
            EventArgs e
        );
        public delegate void LineStream(
            object sender,
            EventArgs e
        );
        /// <summary>
        /// Arrays allocated by the GRAB command; holding them here keeps them reachable, so
        /// collections cannot reclaim them.
        /// </summary>
        private readonly List<byte[]> activePropStore = new List<byte[]>();

        #region private methods
        /// <summary>
        /// The "bytes" argument is required and "num" defaults to 1; bytes 1048576 with num 3
        /// prints "Grabbing 3 chunks of 1MB" and adds three 1 MB arrays. A negative size makes new
        /// byte[] throw OverflowException.
        /// </summary>
        private void CheckForm(PluginTable documentShape) {
			if (documentShape.UncheckAction("bytes")) {
                int size;
                documentShape.ShowDevice("bytes", out size);
				int num = 1;
				if (documentShape.UncheckAction("num")) {
                    documentShape.ShowDevice("num", out num);
				}
				Console.WriteLine("Grabbing {0} chunks of {1} bytes", num, DeployBuilder(size));
				for (int i = 0; i < num; i++) {
					byte[] b = new byte[size];
					activePropStore.Add(b);
				}
            }
            else {
				Console.WriteLine("You must specify the number of bytes to grab");
			}
		}
        /// <summary>
        /// Deletes any existing category before creating it again, so running the command twice
        /// reinstalls it. The reporter opens the counter only when its thread starts, which is why
        /// a restart is needed.
        /// </summary>
        private void ReduceAssembly() {
            if (ProcessUtil.IsInDevelopmentMode) {
                if (PerformanceCounterCategory.Exists("PRIRORA Garbage")) {
                    Console.WriteLine("Removing previous version of \"PRIRORA Garbage\" category...");
                    PerformanceCounterCategory.Delete("PRIRORA Garbage");
                    Console.WriteLine("Removed.");
                }
                Console.WriteLine("Installing \"PRIRORA Garbage\" categroy...");

                if (!PerformanceCounterCategory.Exists("PRIRORA Garbage")) {
                    this.ClearStore();

                }
                Console.WriteLine("Installed. You must restart this application to enable monitoring.");
                Console.WriteLine("Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Garbage\"");
            }
        }
		/// <summary>
		/// GC.Collect throws ArgumentOutOfRangeException for a negative generation; a generation
		/// above GC.MaxGeneration collects all generations.
		/// </summary>
		private void TestDockingPane(PluginTable documentShape) {
			int gen;
            documentShape.ShowDevice("generation", out gen);
            GCCollectionMode mode;
            documentShape.SearchComponent<GCCollectionMode>("mode", out mode);
            GC.Collect(gen, mode);
		}
        private void SaveOptions() {
		    CommandTableAspectToken.ExitXmlFile();
		    PerformanceCounter counter = null;
			if (ProcessUtil.IsInDevelopmentMode) {
                try {
                    // The counter instance is named after the app domain so that each domain
                    // reports separately. ReadOnly must be false before RawValue can be written.
                    // On any error the loop still runs, just without a counter.
                    if (PerformanceCounterCategory.Exists("PRIRORA Garbage")) {
                        counter = new PerformanceCounter("PRIRORA Garbage", pathCache, AppDomain.CurrentDomain.FriendlyName);
                        counter.ReadOnly = false;
                    }
                    
                }
                catch (Exception e) {
                    uriCache.TraceEvent(TraceEventType.Error, 0, "Error checking if performace counter for freed memory exists: {0}", e);
                }
			}
				
			try {
                long memUsedBe = GC.GetTotalMemory(false);
				long freedSec = 0;
                long freedSecStart = Stopwatch.GetTimestamp();

				while (! ProcessUtil.ApplicationIsShuttingDown) {
					Thread.Sleep(1);
                    long memUsedNow = GC.GetTotalMemory(false);
					string dev = string.Empty;
					// Builds text such as "[0:2][1:1]", listing each generation with its number of
					// new collections since the previous sample.
					for (int j = 0; j <= GC.MaxGeneration; j++) {
						int colCount = GC.CollectionCount(j);
						if (colCount > previousHandler[j]) {
							dev += "[" + j + ":" + (colCount-previousHandler[j]) + "]";
						}
						previousHandler[j] = colCount;
					}
					// Only drops count as freed memory; a rise just moves the previous sample
					// forward.
					if (memUsedNow < memUsedBe) {
						if (uriCache.Switch.ShouldTrace(TraceEventType.Verbose)) {
							uriCache.TraceEvent(TraceEventType.Verbose, 0, "Freed up {0} {1}", DeployBuilder(memUsedBe - memUsedNow), dev);
						}
						freedSec += memUsedBe - memUsedNow;
					}
                    memUsedBe = memUsedNow;
					// After more than 1000 of elapsedMilli, the counter gets the bytes freed in
					// that window in kilobytes; 5242880 freed bytes are written as 5120. The
					// window total then starts again from zero.
					if (counter != null) {
                        long freedSecNow = Stopwatch.GetTimestamp();
                        float elapsedMilli = LineLayoutAspectToken.DeployCommand(freedSecNow - freedSecStart);
						if (elapsedMilli > 1000f) {
                            counter.RawValue = freedSec / sessionCache;
							freedSecStart = freedSecNow;
							freedSec = 0;
						}
					}
					// notice when we have gained
					if (memUsedNow > session + 100 * 1048576 || memUsedNow < session - 100 * 1048576) {
                        uriCache.TraceEvent(TraceEventType.Information, 0, "Memory used {0}", DeployBuilder(GC.GetTotalMemory(false)));
						session = memUsedNow;
					}
                    // Recording the time here starts the maximum's grace period at the high
                    // warning when that warning comes first.
                    if (memUsedNow > syncObjectDisposed && !namesDisposed) {
                        uriCache.TraceEvent(TraceEventType.Warning, 0, "Memory use is high. Memory used is {0} Anything above {1} is high.",
                            DeployBuilder(memUsedNow),
                            DeployBuilder(syncObjectDisposed));

						namesDisposed = true;
                        nameHandle = Environment.TickCount;
						this.SaveDialog();
					}
                    // Raised at most once, because propStoreSet is never reset. It also needs the
                    // high-use time in nameHandle to be more than 30000 ms old. Without a high-use
                    // warning the grace period starts when the maximum is first exceeded.
                    if (memUsedNow > cancelList && nameHandle == 0)
                        nameHandle = Environment.TickCount;
                    // While the high state is set, a drop below the maximum keeps nameHandle, so
                    // the grace period keeps counting from the high warning.
                    if (memUsedNow <= cancelList && !namesDisposed)
                        nameHandle = 0;
                    // The unchecked uint subtraction stays correct when TickCount wraps: a start
                    // of int.MaxValue-9999 and a now of int.MinValue+20000 give 30000, which is
                    // not yet past the grace period.
                    if (memUsedNow > cancelList && !propStoreSet && unchecked((uint)(Environment.TickCount - (int)nameHandle)) > DomainFactory.uriHandle) {
                        uriCache.TraceEvent(TraceEventType.Error, 0, "Maximum memory use exceeded for longer than the grace period. Memory used {0} Maximum is {1}.",
                            DeployBuilder(memUsedNow),
                            DeployBuilder(cancelList));
						propStoreSet = true;
						this.ExtractToolbar();
					}
					// raise message when dipping back below RAMNORMAL
                    if (memUsedNow < queryLength && namesDisposed) {
                        uriCache.TraceEvent(TraceEventType.Information, 0, "Memory use back to {0} below the normal upper level of {1}",
                            DeployBuilder(memUsedNow),
                            DeployBuilder(queryLength));
						namesDisposed = false;
						nameHandle = 0;
						this.GenerateSelection();
					}
				}
			}
			catch (Exception e) {
                uriCache.TraceEvent(TraceEventType.Error, 0, "Mem size reporter thread exits due to {0}", e);
			}
		}
		/// <summary>
		/// Memory is printed in whole megabytes by integer division; 1610612736 bytes show as 1536.
		/// </summary>
		private void UnregisterOutline() {
            Console.WriteLine("Max allowed memory use: {0} High memory use: {1} Normal memory use: {2}", DeployBuilder(cancelList), DeployBuilder(syncObjectDisposed), DeployBuilder(queryLength));
			Console.WriteLine("Garbage collection in server mode {0}", GCSettings.IsServerGC);
			Console.WriteLine("Garbage collection latency mode {0}", GCSettings.LatencyMode);
			Console.WriteLine("Garbage collections runs: ");
			for(int i = 0; i <= GC.MaxGeneration; i++) {
				Console.Write("{0}:{1} ", i, GC.CollectionCount(i));
			}
			Console.WriteLine("Memory used {0}MBytes", GC.GetTotalMemory(false) / activeFont);
			Console.WriteLine("Runtime environment Version: {0}", Environment.Version);
		}
		/// <summary>
		/// The setting is read back for printing because the runtime may not keep the assigned
		/// latency mode.
		/// </summary>
		private void NavigateSolution(PluginTable documentShape) {
            GCLatencyMode mode;
            documentShape.SearchComponent<GCLatencyMode>("mode", out mode);
			GCSettings.LatencyMode = mode;
			Console.WriteLine("Latency mode set to {0} NOTE THAT ASSIGNER MIGHT CHANGE THIS!", GCSettings.LatencyMode);
		}
		#endregion private methods
		/// <summary>
		/// Creates a multi-instance category with a single NumberOfItems32 counter, matching the
		/// per-domain instance that SaveOptions opens.
		/// </summary>
		private void ClearStore() {
			if (ProcessUtil.IsInDevelopmentMode) {
				CounterCreationDataCollection counterDescriptor = new CounterCreationDataCollection();
				CounterCreationData memoryFreed = new CounterCreationData();
				memoryFreed.CounterType = PerformanceCounterType.NumberOfItems32;
				memoryFreed.CounterName = pathCache;
				counterDescriptor.Add(memoryFreed);
				PerformanceCounterCategory.Create("PRIRORA Garbage", "Show memory freed", PerformanceCounterCategoryType.MultiInstance, counterDescriptor);
			}
		}

		#region public statics
        /// <summary>
        /// Handler that ToggleDevice calls; it only gets messages for collections of generation 2
        /// or above.
        /// </summary>
        public static DomainFactory.PackageStream cancelCount;

        /// <summary>
        /// Each branch shifts by ten bits fewer than its unit, then the division by 1024 leaves up
        /// to three decimals. 1572864 gives 1536, then 1.5, so "1.5MB"; 512 gives "512 B"; -2048
        /// gives "-2KB".
        /// </summary>
        public static string DeployBuilder(long queryID) {
            string sign = queryID < 0L ? "-" : "";
            long size = queryID < 0L ? -queryID : queryID;
            double value;
            string unit;
            if (size >= 1152921504606846976L) {
                unit = "EB";
                value = size >> 50;
            }
            else if (size >= 1125899906842624L) {
                unit = "PB";
                value = size >> 40;
            }
            else if (size >= 1099511627776L) {
                unit = "TB";
                value = size >> 30;
            }
            else if (size >= DomainFactory.queryID) {
                unit = "GB";
                value = size >> 20;
            }
            else if (size >= activeFont) {
                unit = "MB";
                value = size >> 10;
            }
            else if (size >= sessionCache) {
                unit = "KB";
                value = size;
            }
            else {
                return sign + size.ToString("0 B");
            }
            value /= 1024d;
            return sign + value.ToString("0.###") + unit;
        }
		#endregion public statics

		#region debug callthrough
		private static readonly SeverityTraceSource uriCache =
			new SeverityTraceSource("GarbageTest", SourceLevels.Information, true, false);
		/// <summary>
		/// Last collection count per generation seen by the reporter thread, used to compute the
		/// per-sample deltas.
		/// </summary>
		private static readonly int[] previousHandler = new int[GC.MaxGeneration+1];
		/// <summary>
		/// Each instance is unreachable as soon as it is created, so its finalizer runs after a
		/// collection and creates the next instance before reporting.
		/// </summary>
		class Toolbox {
			public Toolbox() {
			}
			/// <summary>
			/// Kept apart from previousHandler so that the finalizer and the reporter thread track
			/// collections independently.
			/// </summary>
			private static readonly int[] lastCollectionCounts = new int[GC.MaxGeneration + 1];
            ~Toolbox()
            {
				// The chain stops during shutdown or domain unload, so no new instance is created
				// while the runtime runs its final finalizers.
				if (Environment.HasShutdownStarted) {
					return;
				}
                if (AppDomain.CurrentDomain.IsFinalizingForUnload()) {
                    return;
                }
				new Toolbox();
				// gen ends as the highest generation with new collections since the previous
				// finalizer run, or -1 when none occurred.
				int gen = -1;
				for(int i = 0; i <= GC.MaxGeneration; i++) {
					int col = GC.CollectionCount(i);
					if (col > lastCollectionCounts[i]) {
						gen = i;
					}
					lastCollectionCounts[i] = col;
				}
				if (gen == 0 || gen == 1) {
					uriCache.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", gen);
				}
				else if (gen == -1) {
					uriCache.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED nothing, just finalizing?");
				}
				else {
					uriCache.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", gen);
					ToggleDevice(string.Format("{0} collected generation {1}", ProcessUtil.ExecutableName, gen));
				}
			}
			/// <summary>
			/// Creates the first instance; its finalizer creates the next one, so every collection gets reported.
			/// </summary>
			public static void AttachFile() {
				new Toolbox();
			}
		}
		#endregion debug callthrough
	}
}
