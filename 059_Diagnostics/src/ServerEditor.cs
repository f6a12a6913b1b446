/*
 * Watches managed memory and garbage collections and offers console commands to inspect and drive
 * the collector. The constructor registers a "Garbage" command with show, latency, collect, grab
 * and (in test runs) counter-install subcommands. It then starts CollectionWatcher and a
 * background thread that polls GC.GetTotalMemory about every millisecond. That thread traces large
 * changes, sums freed bytes into an optional performance counter, and raises the high, maximum and
 * normal memory events as usage crosses the constructor's thresholds. BatchBuildXmlFile formats
 * byte counts for every message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime;
using System.Text;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
  /// <summary>
  /// Place holder for some debug test printouts
  /// Shold not be used in release versions
  /// </summary>
  public class ServerEditor
  {
    /// <summary>
    /// Byte sizes of a GB, MB and KB, used as tier thresholds in BatchBuildXmlFile and as divisors
    /// elsewhere.
    /// </summary>
    public const long categorySet = 1024L * 1024L * 1024L;
    public const long optionsID = 1024L * 1024L;
    public const long propStoreHeader = 1024L;
    /// <summary>
    /// How long usage must stay above the maximum before the maximum event is raised.
    /// </summary>
    private const long GracePeriodMilliseconds = 30000;
    /// <summary>
    /// Keeps arrays made by the GRAB command reachable, so the collector cannot reclaim them.
    /// </summary>
    private readonly List<byte[]> grabbedChunks;
    /// <summary>
    /// Usage at the last "Memory used" trace; a new trace is written only when usage moves more
    /// than 100 MB from it.
    /// </summary>
    private Int64 lastReportedMemory;
    /// <summary>
    /// The Int64.MaxValue defaults mean the maximum and high checks never trigger unless the
    /// constructor gets real limits.
    /// </summary>
    private readonly Int64 maxMemory = Int64.MaxValue;
    private readonly Int64 highMemory = Int64.MaxValue;
    /// <summary>
    /// With the default of 0, usage is never below it, so once high memory is active it is never
    /// cleared.
    /// </summary>
    private readonly Int64 normalMemory;
    /// <summary>
    /// Receives messages from RaiseMessage, which only calls it in test runs.
    /// </summary>
    public static MenuService reasonHeader;

    #region Traces
    private static readonly SeverityTraceSource trace =
      new SeverityTraceSource("GarbageTest", SourceLevels.Information);
    #endregion

    /// <summary>
    /// The same name is used when creating the category and when opening the counter, so the two
    /// must match.
    /// </summary>
    private const string FreedMemoryCounterName = "Mem kb freed in last second";

    public static event StoreStack window;
    public static event QueueContext captionHeader;
    public static event CommandLayout activeKeywords;
    /// <summary>
    /// This state is only changed by the reporter thread after construction; maxMemoryExceeded is
    /// never reset, so the maximum event fires at most once per instance.
    /// </summary>
    private Boolean maxMemoryExceeded;
    private Boolean highMemoryActive;
    /// <summary>
    /// Zero means no grace period is running.
    /// </summary>
    private Int64 highMemoryStartTick;

    /// <summary>
    /// This constructor should be added to a form or module that can create command objects and add them to CmdInterp
    /// </summary>
    /// <param name="memoryMax">If memory allocated is higher that this we initiate traceing and events</param>
    /// <param name="memoryHigh">If memory allocated is higher that this we initiate events</param>
    /// <param name="memoryNormal">When memory allocated is less that this, we stop tracing and ends events</param>
    public ServerEditor(
      Int64 memoryMax = Int64.MaxValue,
      Int64 memoryHigh = Int64.MaxValue,
      Int64 memoryNormal = 0L)
    {
      grabbedChunks = new List<byte[]>();

      maxMemory = memoryMax;
      highMemory = memoryHigh;
      normalMemory = memoryNormal;

      LineAttribute garbageCmd = Singleton<DeploymentFactory>.Instance.ResolveToolbar("Garbage", "Garbage collection tests");

      garbageCmd.ConnectFunction(
        new OptionsSet(
          "Show", "Show garbage collecor settings", ShowSettings));

      garbageCmd.ConnectFunction(
        new OptionsSet("SETLatency", "Sets latency mode", SetLatency,
                       new ContextScope(
                         "mode", "Latency mode to use (" + GetEnumNames(typeof(GCLatencyMode)) + ")")));

      garbageCmd.ConnectFunction(
        new OptionsSet("COllect", "Force garbage collector to run", CollectGarbage,
                       new ContextScope("generation", "Generation to collect"),
                       new ContextScope(
                         "mode", "Mode for garbage collection (" + GetEnumNames(typeof(GCCollectionMode)) + ")")));

      // The counter-install subcommand is only offered in test runs.
      if (ProcessUtil.TestSolution)
      {
        garbageCmd.ConnectFunction(
          new OptionsSet(
            "INstall", "Install garbage performance counter",  InstallCounter));
      }

      garbageCmd.ConnectFunction(
        new OptionsSet("GRAB", "Grab some memory", GrabMemory,
                       new ContextScope("bytes", "Size in bytes of chunk to grab"),
                       new PRIRORA.CmdInterp.ServerService("num", "Number of chunks to grab")));

      // Baseline for the 100 MB change traces.
      lastReportedMemory = GC.GetTotalMemory(false);

      //Track that a collection has took place.
      CollectionWatcher.Start();

      // Background, so it does not keep the process alive at exit; highest priority so polling
      // keeps up under load.
      var memSizeReporterThread = new Thread(ReportMemorySize)
         {
           IsBackground = true,
           Name = "Mem Size Reporter",
           Priority = ThreadPriority.Highest
         };

      memSizeReporterThread.Start();

      ConfigService.UncheckDomain(memSizeReporterThread);
    }

    /// <summary>
    /// Static, so every instance's reporter thread shares one set of last-seen collection counts
    /// per generation.
    /// </summary>
    private static readonly Int32[] collectionCounts = new Int32[GC.MaxGeneration + 1];

    private static void RaiseMessage(String message)
    {
      if (ProcessUtil.TestSolution)
      {
        MenuService handler = reasonHeader;
        handler?.Invoke(message);
      }
    }

    /// <summary>
    /// Joins the names with a trailing bar, for example names A and B give "A|B|", for the help
    /// text of a parameter.
    /// </summary>
    private String GetEnumNames(Type enumType)
    {
      //Bind the enum names to the command line
      String[] names = Enum.GetNames(enumType);
      var sb = new StringBuilder();
      foreach (string name in names)
      {
        sb.Append(name);
        sb.Append("|");
      }
      return sb.ToString();
    }

    private void OnMaxMemoryExceeded()
    {
      StoreStack handlerService = window;
      handlerService?.Invoke(this, EventArgs.Empty);
    }

    private void OnHighMemory()
    {
      QueueContext handlerId = captionHeader;
      if (handlerId != null)
      {
        handlerId(this, EventArgs.Empty);
      }
    }

    private void OnNormalMemory()
    {
      CommandLayout handlerLayout = activeKeywords;
      if (handlerLayout != null)
      {
        handlerLayout(this, EventArgs.Empty);
      }
    }
  
    private void GrabMemory(CommandTree command)
    {
      // The byte size is required, while the chunk count defaults to 1; for example bytes 1048576
      // with num 3 adds three 1 MB arrays to grabbedChunks.
      if (command.CleanForm("bytes"))
      {
        Int32 cbytes;
        command.ViewOptions("bytes", out cbytes);
        Int32 numbytes = 1;

        if (command.CleanForm("num"))
        {
          command.ViewOptions("num", out numbytes);
        }

        Console.WriteLine("Grabbing {0} chunks of {1} bytes", numbytes, BatchBuildXmlFile(cbytes));
        for (Int32 i = 0; i < numbytes; i++)
        {
          var p = new byte[cbytes];
          grabbedChunks.Add(p);
        }
      }
      else
      {
        Console.WriteLine("You must specify the number of bytes to grab");
      }
    }

    private void InstallCounter()
    {
      if (ProcessUtil.TestSolution)
      {
        //See if we have a previous PRIRORA Performance monitor installed 
        //and uninstall that because we plan to create a new one from scratch
        if (PerformanceCounterCategory.Exists("PRIRORA Garbage"))
        {
          Console.WriteLine("Removing previous version of \"PRIRORA Garbage\" category...");
          PerformanceCounterCategory.Delete("PRIRORA Garbage");
          Console.WriteLine("Removed.");
        }
        Console.WriteLine("Installing \"PRIRORA Garbage\" categroy...");
        if (!PerformanceCounterCategory.Exists("PRIRORA Garbage"))
        {
          CreateCounterCategory();
        }

        // A restart is needed because the reporter thread only opens the counter once, when it
        // starts.
        Console.WriteLine("Installed. You must restart this application to enable monitoring.");
        Console.WriteLine("Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Garbage\"");
      }
    }

    private void CollectGarbage(CommandTree command)
    {
      Int32 igeneration;
      // Both arguments are read without checking that they were supplied.
      command.ViewOptions("generation", out igeneration);
      command.DisconnectPlugin("mode", out GCCollectionMode gcmode);
      GC.Collect(igeneration, gcmode);
    }

    private void ReportMemorySize()
    {
      ConfigService.UncheckDomain();

      PerformanceCounter counter = null;

      if (ProcessUtil.TestSolution)
      {
        try
        {
          // The counter is opened only if the category exists when the thread starts; otherwise it
          // stays null and counter updates are skipped for the life of the thread.
          if (PerformanceCounterCategory.Exists("PRIRORA Garbage"))
          {
            counter = new PerformanceCounter("PRIRORA Garbage"
              , FreedMemoryCounterName
              , AppDomain.CurrentDomain.FriendlyName, false);
          }
        }
        catch (Exception e)
        {
          trace.TraceEvent(TraceEventType.Error, 0,
            "Error checking if performace counter for freed memory exists: {0}", e);
        }
      }

      try
      {
        Int64 lastBytes = GC.GetTotalMemory(false);
        Int64 bytesFree = 0;
        Int64 lastReport = Stopwatch.GetTimestamp();
        // Runs until ProcessUtil.DisconnectPlugin becomes true or an exception ends the loop.
        while (!ProcessUtil.DisconnectPlugin)
        {
          Thread.Sleep(1);//, for 1 ms

          Int64 numBytes = GC.GetTotalMemory(false);

          //Nice, find out when a collection has occured
          var generations = String.Empty;
          // Builds a tag for each generation whose count rose since the last pass, e.g. generation
          // 0 going from 10 to 12 gives "[0:2]"; the first pass compares against zeros, so it
          // reports every earlier collection.
          for (Int32 generation = 0; generation <= GC.MaxGeneration; generation++)
          {
            Int32 count = GC.CollectionCount(generation);
            if (count > collectionCounts[generation])
            {
              generations += "[" + generation + ":" + (count - collectionCounts[generation]) + "]";
            }
            collectionCounts[generation] = count;
          }

          // Only drops in usage count as freed memory; growth between polls is ignored.
          if (numBytes < lastBytes)
          {
            if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
              trace.TraceEvent(TraceEventType.Verbose, 0, "Freed up {0} {1}"
                , ServerEditor.BatchBuildXmlFile(lastBytes - numBytes), generations);
            }
            bytesFree += lastBytes - numBytes;
          }
          lastBytes = numBytes;

          if (counter != null)
          {
            long now = Stopwatch.GetTimestamp();
            // Once more than 1000 (as measured by AssistantTree.HideFunction) has passed since the
            // last report, the freed total is written in KB and reset, e.g. 5242880 freed bytes
            // report as 5120.
            if (AssistantTree.HideFunction(now - lastReport) > 1000f)
            {
              counter.RawValue = bytesFree/propStoreHeader;
              lastReport = now;
              bytesFree = 0;
            }
          }

          // The band is 100 * 1048576 = 104857600 bytes on either side of the last traced value.
          if (numBytes > lastReportedMemory + 100 * optionsID || numBytes < lastReportedMemory - 100 * optionsID)
          {
            trace.TraceEvent(TraceEventType.Information, 0,
              "Memory used {0}", ServerEditor.BatchBuildXmlFile(GC.GetTotalMemory(false)));
            lastReportedMemory = numBytes;
          }

          // highMemoryActive limits the high event to one per episode until usage drops below
          // normalMemory.
          if (numBytes > highMemory && !highMemoryActive)
          {
            trace.TraceEvent(TraceEventType.Warning, 0,
              "Memory use is high. Memory used is {0} Anything above {1} is high.",
              ServerEditor.BatchBuildXmlFile(numBytes), ServerEditor.BatchBuildXmlFile(highMemory));
            highMemoryActive = true;
            highMemoryStartTick = Environment.TickCount;
            this.OnHighMemory();
          }

          // The tick is set when high memory begins; if high memory has not started, the grace
          // period starts when the maximum is first exceeded.
          if (numBytes > maxMemory && highMemoryStartTick == 0)
            highMemoryStartTick = Environment.TickCount;
          // Without an active high episode, dropping back to or under the maximum cancels the
          // grace period, so a short spike over the maximum never raises the event.
          if (numBytes <= maxMemory && !highMemoryActive)
            highMemoryStartTick = 0;
          if (numBytes > maxMemory && !maxMemoryExceeded)
          {
            // Unsigned subtraction keeps the elapsed time right when TickCount wraps. When a high
            // episode began earlier, the grace period counts from that start, so the maximum event
            // can fire on the first pass over the maximum.
            if (unchecked((UInt32)(Environment.TickCount - (Int32)highMemoryStartTick)) > GracePeriodMilliseconds)
            {
              trace.TraceEvent(TraceEventType.Error, 0,
                "Maximum memory use exceeded for longer than the grace period. Memory used {0} Maximum is {1}.",
                ServerEditor.BatchBuildXmlFile(numBytes), ServerEditor.BatchBuildXmlFile(maxMemory));
              maxMemoryExceeded = true;
              this.OnMaxMemoryExceeded();
            }
          }

          // The test is strict and ends the high episode and grace period, but leaves
          // maxMemoryExceeded set.
          if (numBytes < normalMemory && highMemoryActive)
          {
            trace.TraceEvent(TraceEventType.Information, 0,
              "Memory use back to {0} below the normal upper level of {1}",
              ServerEditor.BatchBuildXmlFile(numBytes), ServerEditor.BatchBuildXmlFile(normalMemory));
            highMemoryActive = false;
            highMemoryStartTick = 0;
            this.OnNormalMemory();
          }
        }
      }
      catch (Exception e)
      {
        // Any exception stops monitoring for good; it is only traced.
        trace.TraceEvent(TraceEventType.Error, 0,
          "Mem size reporter thread exits due to {0}", e);
      }
    }

    private void ShowSettings()
    {
      Console.WriteLine("Max allowed memory use: {0} High memory use: {1} Normal memory use: {2}",
                        ServerEditor.BatchBuildXmlFile(maxMemory),
                        ServerEditor.BatchBuildXmlFile(highMemory),
                        ServerEditor.BatchBuildXmlFile(normalMemory));

      Console.WriteLine("Garbage collection in server mode {0}", GCSettings.IsServerGC);
      Console.WriteLine("Garbage collection latency mode {0}", GCSettings.LatencyMode);
      Console.WriteLine("Garbage collections runs: ");
      for (Int32 generation = 0; generation <= GC.MaxGeneration; generation++)
      {
        Console.Write("{0}:{1} ", generation, GC.CollectionCount(generation));
      }
      // Integer division, so usage is rounded down to whole megabytes.
      Console.WriteLine("Memory used {0}MBytes", (GC.GetTotalMemory(false) / optionsID));
      Console.WriteLine("Runtime environment Version: {0}", Environment.Version);
    }

    private void SetLatency(CommandTree command)
    {
      command.DisconnectPlugin("mode", out GCLatencyMode mode);

      // Change Latency mode
      GCSettings.LatencyMode = mode;
      // Reads the mode back instead of echoing the request, because the runtime may not keep the
      // requested mode.
      Console.WriteLine("Latency mode set to {0} NOTE THAT ASSIGNER MIGHT CHANGE THIS!", GCSettings.LatencyMode);
    }

    private void CreateCounterCategory()
    {
      if (ProcessUtil.TestSolution)
      {
        //Now actually connect to the the performance counters and have them report the approximate Mb per second
        //that we have freed
        var ccdc = new CounterCreationDataCollection ();

        // A single 32-bit item counter in a multi-instance category; the reporter uses the app
        // domain's friendly name as the instance.
        var counterObject = new CounterCreationData
                            {
                              CounterType = PerformanceCounterType.NumberOfItems32
                              , CounterName = FreedMemoryCounterName
                            };
        ccdc.Add(counterObject);
        PerformanceCounterCategory.Create(
          "PRIRORA Garbage", "Show memory freed", PerformanceCounterCategoryType.MultiInstance, ccdc);
      }
    }

    /// <summary>
    /// Each tier shifts the value to 1024 times its unit, then the final division by 1024 leaves up
    /// to three decimals. For example 1572864 bytes is at least a MB, shifts to 1536, and divides
    /// to 1.5, giving "1.5MB". Values under 1024 print as whole bytes, such as "512 B". The tier
    /// limits are 2^60, 2^50 and 2^40 bytes and then the GB, MB and KB constants.
    /// </summary>
    public static string BatchBuildXmlFile(Int64 bytes)
    {
      // A negative count is scaled by its magnitude, with the sign put in front.
      var sign = bytes < 0 ? "-" : "";
      if (bytes < 0)
        bytes = bytes == Int64.MinValue ? Int64.MaxValue : -bytes;

      Double value;
      String suffix;

      if (bytes >= 0x1000000000000000)
      {
        suffix = "EB";
        value = (bytes >> 50);
      }
      else if (bytes >= 0x4000000000000)
      {
        suffix = "PB";
        value = (bytes >> 40);
      }
      else if (bytes >= 0x10000000000)
      {
        suffix = "TB";
        value = (bytes >> 30);
      }
      else if (bytes >= categorySet)
      {
        suffix = "GB";
        value = (bytes >> 20);
      }
      else if (bytes >= optionsID)
      {
        suffix = "MB";
        value = (bytes >> 10);
      }
      else if (bytes >= propStoreHeader)
      {
        suffix = "KB";
        value = (bytes);
      }
      else
      {
        return sign + bytes.ToString("0 B");
      }

      value /= 1024;
      return sign + value.ToString("0.###") + suffix;
    }

    #region Nested type: CollectionWatcher
    /// <summary>
    /// The finalizer creates a fresh instance that is at once garbage. Each collection that
    /// reclaims it runs the finalizer again, which logs what was collected and creates the next
    /// instance.
    /// </summary>
    private class CollectionWatcher
    {
      /// <summary>
      /// Kept apart from collectionCounts, so the watcher and the reporter thread each detect new
      /// collections on their own.
      /// </summary>
      private static readonly Int32[] lastCollectionCounts = new Int32[GC.MaxGeneration + 1];

      ~CollectionWatcher()
      {
        // Stops the chain during process shutdown or app domain unload, when creating objects in a
        // finalizer is unreliable.
        if (Environment.HasShutdownStarted || AppDomain.CurrentDomain.IsFinalizingForUnload())
        {
          return;
        }

        // This guarantees repeating finalization
        // Resurrect this object
        new CollectionWatcher();

        // Ends with the highest generation whose count rose since the last run, or -1 if none did.
        var generation = -1;
        for (Int32 i = 0; i <= GC.MaxGeneration; i++)
        {
          Int32 count = GC.CollectionCount(i);
          if (count > lastCollectionCounts[i])
          {
            generation = i;
          }
          lastCollectionCounts[i] = count;
        }

        if (generation == 0 || generation == 1)
        {
          trace.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", generation);
        }
        else if (generation == -1)
        {
          trace.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED nothing, just finalizing?");
        }
        else
        {
          trace.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", generation);
          // Only collections of generation 2 or higher are passed on to RaiseMessage.
          RaiseMessage(String.Format("{0} collected generation {1}", ProcessUtil.DeployAddin, generation));
        }
      }

      public static void Start()
      {
        new CollectionWatcher();
      }
    }
    #endregion

    /// <summary>
    /// Handler types for the normal, message, high and maximum notifications.
    /// </summary>
    public delegate void CommandLayout(object sender, EventArgs e);
    public delegate void MenuService(String message);
    public delegate void QueueContext(object sender, EventArgs e);
    public delegate void StoreStack(object sender, EventArgs e);
  }
}
