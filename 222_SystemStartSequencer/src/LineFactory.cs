/*
 * Tracks client applications by app ID as a single-instance WCF service. For each app it keeps one
 * ViewEventArgs status entry and one callback channel, and both are created or refreshed as the
 * app calls in. Start and close progress reports go onto two separate task chains, so each kind is
 * handled in arrival order. Handling a report updates the entry, averages percentages over the
 * entries included in progress, raises events, and pushes a total and a per-app progress map to
 * every registered callback. Other calls pass requests to a callback or to
 * MethodProvider.BuildTextFile, mostly on background tasks, and the uriCache flag switches
 * progress handling into its closing mode.
 */
using PRIRORA.CmdInterp;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Thread = System.Threading.Thread;

namespace SystemStartSequencer
{
  /// <summary>
  /// InstanceContextMode.Single makes WCF use this one object for every client.
  /// ConcurrencyMode.Single admits one service call at a time. UseSynchronizationContext false
  /// keeps calls off any UI thread. Much of the work is handed to Task.Run and runs outside WCF's
  /// one-call-at-a-time rule, so the dictionaries still take their own locks.
  /// </summary>
  [ServiceBehavior(
       UseSynchronizationContext = false,
       InstanceContextMode       = InstanceContextMode.Single,
       ConcurrencyMode           = ConcurrencyMode.Single
       )]
  public abstract class LineFactory : ISystemStartSequencer
  {
    public const int nextOutput = 30000;
    // True once a shutdown has been requested.
    private          bool                                                       uriCache;
    /// <summary>
    /// Status entries keyed by app ID. Only IncreaseEmulator adds to it and nothing here removes
    /// from it, so an entry outlives its app's callback. Every access locks on the dictionary
    /// itself.
    /// </summary>
    private readonly Dictionary<string, ViewEventArgs>                          urlCollection           = new Dictionary<string, ViewEventArgs>();
    /// <summary>
    /// Holds the callback channel for each app ID. AttachActivity replaces it on each call and
    /// UpdateToolbox removes it. It is locked on itself, and BuildDrive and CloseAction keep that
    /// lock while they call out to every client.
    /// </summary>
    private readonly Dictionary<string, ISystemStartSequencerCallback>          keywordsEnabled     = new Dictionary<string, ISystemStartSequencerCallback>();
    /// <summary>
    /// Guards reads and writes of optionsSet, the tail of the start-progress chain.
    /// </summary>
    private readonly object                                                     dataToken          = new object();
    /// <summary>
    /// Guards reads and writes of cancelInitialized, the tail of the close-progress chain.
    /// </summary>
    private readonly object                                                     lastColor            = new object();
    /// <summary>
    /// An extra endpoint that ChangeAspect appends to the apps' endpoints. The constructor sets it
    /// and TestMemory replaces it.
    /// </summary>
    private          string                                                     lockID;
    /// <summary>
    /// This is static, so every instance shares it and each constructor overwrites it. Every use
    /// goes through ?. so a null value simply skips the call.
    /// </summary>
    private static   SystemStartSequencerPelberia                                versionToken;
    /// <summary>
    /// Last task in the start-progress chain. It stays null until the first StartProgress call.
    /// </summary>
    private          Task                                                       optionsSet;
    /// <summary>
    /// Last task in the close-progress chain. It stays null until the first CloseProgress call.
    /// </summary>
    private          Task                                                       cancelInitialized;
    /// <summary>
    /// Filters at Information level, so the Verbose event in CloseProgress is dropped while
    /// Critical, Error, Warning and Information events pass.
    /// </summary>
    private static readonly SeverityTraceSource                                  activeData = new SeverityTraceSource(nameof(SystemStartSequencer), SourceLevels.Information);

    // ReSharper disable once NotNullMemberIsNotInitialized - set in constructor but compiler thinks it is NULL at start of ctor
    protected LineFactory(SystemStartSequencerPelberia nextOutput, string urlCollection)
    {
      // Stores the extra endpoint before discovery starts, so the first HidePath call already
      // includes it.
      lockID        = urlCollection;
      // Assigning the shared static field here means the most recently constructed instance
      // decides where remote-client and stack-dump requests go.
      versionToken = nextOutput;

      // The handler is attached before StartLocalDiscovery, so any delivery raised once discovery
      // starts already finds HidePath subscribed.
      NetworkDatabase.Instance.DeliverLocalEndpoints += HidePath;
      NetworkDatabase.Instance.StartLocalDiscovery();

      // Register Interp Commands
      ReplaceContext();
    }

    /// <summary>
    /// Raises lockInstance with the shutdown flag. DeleteProject passes false and DetachFunction
    /// passes true, and with no subscribers nothing happens.
    /// </summary>
    void LoadRegistry(bool nextOutput)
    {
      lockInstance?.Invoke(this, new BookmarkFactory(nextOutput));
    }

    /// <summary>
    /// Invoked with the integer average percent started, only when the app that sent the report is
    /// itself included in progress.
    /// </summary>
    public event DatabaseCollection nameCount;
    /// <summary>
    /// Invoked with the integer average percent closed while in closing mode, again only when the
    /// reporting app is included in progress.
    /// </summary>
    public event DatabaseCollection sessionCache;

    /// <summary>
    /// Carries the average percent closed. Unlike sessionCache, it is raised in closing mode
    /// whether or not the reporting app is included in progress.
    /// </summary>
    public delegate void StoreList(int               closePercent);
    public event         StoreList previousKeywords;

    /// <summary>
    /// Raised on a pool thread by DeleteProject and DetachFunction, so handlers run after the WCF
    /// exit request has returned.
    /// </summary>
    public event EventHandler<BookmarkFactory> lockInstance;

    /// <summary>
    /// Event data for an exit request, telling whether a shutdown follows the exit.
    /// </summary>
    public class BookmarkFactory : EventArgs
    {
      public BookmarkFactory(bool nextOutput)
      {
        this.nextOutput = nextOutput;
      }

      public bool ShutdownAfterExit { get { return nextOutput; } }

      private readonly bool nextOutput;
    }

    /// <summary>
    /// Switches into closing mode. Afterwards HideAction drops start reports, CloseAction returns
    /// at once, ShowForm raises closing events instead of sending detailed progress, and
    /// RequestLocalEndpoints ignores requests. Nothing in this class clears the flag.
    /// </summary>
    public void ReduceCommand()
    {
      uriCache = true;
    }

    /// <summary>
    /// Asks one app to write its stack to its log. It marks the app's entry as dumping so that
    /// LoadCondition can wait until InformStackDumping reports that the dump has finished.
    /// </summary>
    public void Hide(string nextOutput)
    {
      ((TraceSource) activeData).TraceEvent(TraceEventType.Information,
                                            0,
                                            "AskAppToDumpStack: App '{0}' Dumping Stack info.",
                                            new object[] { nextOutput });

      // The callback is copied out under the lock and called after the lock is released, so a slow
      // client does not block registrations from other apps.
      ISystemStartSequencerCallback target;
      lock (keywordsEnabled)
        keywordsEnabled.TryGetValue(nextOutput, out target);

      // The entry can be null for an app that has a callback but no status entry yet. In that case
      // the call is still made, but no dumping flag is set and LoadCondition returns at once.
      ViewEventArgs item = RebuildToolbar(nextOutput);
      if (target != null)
      {
        // If the call fails the flag is reset, because the app will never report the end of a dump
        // it did not receive.
        try
        {
          if (item != null)
            item.StackDumping = true;

          target.PrintStacktraceToLogfile();
        }
        catch (Exception e)
        {
          ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                0,
                                                $"AskAppToDumpStack: failed to call PrintStacktraceToLogfile because {e}");
          if (item != null)
            item.StackDumping = false;
        }
      }
      else
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                              0,
                                              "AskAppToDumpStack: failed to find app with App ID {0}",
                                              new object[] { nextOutput });
      }
    }

    /// <summary>
    /// Waits for a stack dump by polling the entry every 100 ms until StackDumping clears or the
    /// given number of milliseconds passes. For example, a 5000 ms limit gives about 50 checks. An
    /// unknown app, or a limit of zero or less, returns at once.
    /// </summary>
    public void LoadCondition(string nextOutput, int urlCollection)
    {
      ViewEventArgs item = RebuildToolbar(nextOutput);
      if (item != null)
      {
        int start = Environment.TickCount;
        // Subtracting TickCount values still gives the elapsed time after TickCount wraps past
        // int.MaxValue, because the int subtraction wraps as well.
        while (item.StackDumping && Environment.TickCount - start < urlCollection)
          Thread.Sleep(100);
      }
    }

    /// <summary>
    /// Asks one app to force a garbage collection through its callback. Unlike Hide, it neither
    /// touches nor needs a status entry.
    /// </summary>
    public void DetachDeployment(string nextOutput)
    {
      ((TraceSource) activeData).TraceEvent(TraceEventType.Information,
                                            0,
                                            "AskAppToGarbageCollect: App '{0}' Performing Garbage Collect.",
                                            new object[] { nextOutput });

      ISystemStartSequencerCallback target;
      lock (keywordsEnabled)
        keywordsEnabled.TryGetValue(nextOutput, out target);

      if (target != null)
      {
        try
        {
          target.ForceGarbageCollection();
        }
        catch (Exception e)
        {
          ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                0,
                                                $"AskAppToGarbageCollect: failed to call ForceGarbageCollection because {e}");
        }
      }
      else
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                              0,
                                              "AskAppToGarbageCollect: failed to find app with App ID {0}",
                                              new object[] { nextOutput });
      }
    }

    /// <summary>
    /// Gets or creates the status entry for an app ID. The check and the Add share one lock, so two
    /// threads that first see the same ID cannot both add it, which would make Add throw on the
    /// duplicate key.
    /// </summary>
    private ViewEventArgs IncreaseEmulator(string nextOutput)
    {
      ViewEventArgs item;
      lock (urlCollection)
      {
        if (!urlCollection.TryGetValue(nextOutput, out item))
        {
          item = new ViewEventArgs(nextOutput);
          urlCollection.Add(nextOutput, item);
        }
      }

      return item;
    }

    /// <summary>
    /// Looks up an entry without creating one, and returns null for an unknown ID. It is used
    /// wherever a request must not invent an app.
    /// </summary>
    private ViewEventArgs RebuildToolbar(string nextOutput)
    {
      ViewEventArgs item;
      lock (urlCollection)
        urlCollection.TryGetValue(nextOutput, out item);

      return item;
    }

    /// <summary>
    /// Records the callback channel of the WCF call now in progress under the given app ID.
    /// </summary>
    private void AttachActivity(string nextOutput)
    {
      lock (keywordsEnabled)
      {
        // Outside a service operation, for example on a Task.Run thread, Current is null and
        // nothing is recorded. This is why the public methods call this method before they queue
        // background work.
        if (OperationContext.Current != null)
        {
          ISystemStartSequencerCallback callback = OperationContext.Current.GetCallbackChannel<ISystemStartSequencerCallback>();
          if (callback != null)
          {
            // Overwriting the existing entry means the latest channel wins, for example after the
            // app reconnects with a new session.
            if (keywordsEnabled.ContainsKey(nextOutput))
              keywordsEnabled[nextOutput] = callback;
            else
              keywordsEnabled.Add(nextOutput, callback);
          }
        }
      }
    }

    /// <summary>
    /// Forgets an app's callback, so later broadcasts skip it. Removing an ID that is not present
    /// does nothing.
    /// </summary>
    public void UpdateToolbox(string nextOutput)
    {
      lock (keywordsEnabled)
        keywordsEnabled.Remove(nextOutput);
    }

    /// <summary>
    /// A heartbeat from an app. It registers the app's callback, creates its entry if needed,
    /// records whether it runs as 64-bit, and calls ReduceCommand on that entry.
    /// </summary>
    public void Ping(string appId, bool is64BitProcess)
    {
      try
      {
        // Each handler names its thread for diagnostics and clears the name in finally, so the
        // name does not stay on a thread that is reused.
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.Ping");

        AttachActivity(appId);

        ViewEventArgs item = IncreaseEmulator(appId);
        item.ProcessBitness = is64BitProcess ? QueueSite.Bit64 : QueueSite.Bit32;
        item.ReduceCommand();
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                              0,
                                              $"Ping: Encountered exception: {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// The GUI variant of Ping. It registers the callback, creates the entry and calls Hide on it,
    /// but leaves the bitness unchanged.
    /// </summary>
    public void PingGui(string appId)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.PingGui");

        AttachActivity(appId);

        IncreaseEmulator(appId).Hide();
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                              0,
                                              $"PingGui: Encountered exception: {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Runs one queued start report on the start chain. It makes sure the entry exists, drops the
    /// report in closing mode, and otherwise passes it to LoadContext. Any exception, including the
    /// one LoadContext throws when no entries are included, is logged here, and the chain goes on.
    /// </summary>
    private void HideAction(string nextOutput, bool urlCollection, int keywordsEnabled)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.StartProgressAsync");

        IncreaseEmulator(nextOutput);

        if (uriCache)
        {
          ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                0,
                                                $"StartProgress: Received start progress of {keywordsEnabled}% from {nextOutput} whilst stopping!");
          return;
        }

        // This path always passes Bit64 or Bit32, never UnSet, so a start report always overwrites
        // the stored bitness.
        LoadContext(nextOutput, urlCollection ? QueueSite.Bit64 : QueueSite.Bit32, keywordsEnabled);
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                              0,
                                              $"StartProgressAsync: Encountered exception {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Accepts a start report on the WCF thread and returns before it is processed. The first
    /// report starts the chain with Task.Run and each later one is appended with ContinueWith.
    /// </summary>
    public void StartProgress(string appId, bool is64BitProcess, int percent)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.StartProgress");

        AttachActivity(appId);

        // Keep the progress reports in the order they arrived.
        lock (dataToken)
        {
          // ContinueWith runs after the previous task ends however it ended, so reports from A at
          // 10, 50 and then 100 are handled in that order even if one of them throws.
          // TaskScheduler.Default keeps the continuation on the thread pool.
          if (optionsSet == null)
            optionsSet = Task.Run(() => HideAction(appId, is64BitProcess, percent));
          else
            optionsSet = optionsSet.ContinueWith(previous => HideAction(appId, is64BitProcess, percent),
                                                 TaskScheduler.Default);
        }
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                              0,
                                              $"StartProgress: Encountered exception: {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Records a critical error from an app. It marks the entry faulted and registers the callback.
    /// If the text names OutOfMemoryException, it also asks every other known app to collect
    /// garbage. A null text makes Contains throw, and that exception is logged after Faulted has
    /// already been set.
    /// </summary>
    public void FlagError(string appId, string ex)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.FlagError");

        IncreaseEmulator(appId).Faulted = true;
        AttachActivity(appId);

        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                              0,
                                              $"Critical Error in application {appId}: {ex}");

        if (ex.Contains("System.OutOfMemoryException"))
        {
          // The fan-out runs on a pool thread, so the failing app's call returns without waiting
          // for the other apps.
          Task.Run(() =>
                   {
                     try
                     {
                       ThreadManager.AddAndSetDebugName("SystemStartSequencer.FlagError.GC2");

                       List<ViewEventArgs> items = GenerateDockingPane();
                       if (items != null)
                       {
                         foreach (ViewEventArgs item in items)
                         {
                           // The app that reported the error is skipped. Every other entry,
                           // whether included in progress or not, gets the request.
                           if (item.Id != appId)
                           {
                             ((TraceSource) activeData).TraceEvent(TraceEventType.Information,
                                                                   0,
                                                                   $"FlagError: send garbage collection request for app with ID \"{item.Id}\"");
                             // The flag is set on the entry before
                             // MethodProvider.BuildTextFile.QuoteTemplate is called with the ID.
                             // RequestGcDump and RequestRestart use the same pattern.
                             item.GarbageCollectionRequested = true;

                             MethodProvider.BuildTextFile.QuoteTemplate(item.Id);
                           }
                         }
                       }
                       else
                       {
                         ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                               0,
                                                               "FlagError: no applications found.");
                       }
                     }
                     catch (Exception e)
                     {
                       ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                             0,
                                                             $"Failed to ask apps to perform GC2 because {e}");
                     }
                     finally
                     {
                       ThreadManager.ClearDebugName();
                     }
                   });
        }
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                              0,
                                              $"FlagError: Encountered exception: {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Applies one start report. It stores the percent and, unless UnSet was passed, the bitness.
    /// It then averages PercentStarted over all included entries, raises nameCount, pushes the
    /// total to every client, and finally sends the per-app detailed progress.
    /// </summary>
    internal void LoadContext(string         nextOutput,
                              QueueSite          urlCollection,
                              int            keywordsEnabled)
    {
      ViewEventArgs e = IncreaseEmulator(nextOutput);
      e.PercentStarted = keywordsEnabled;
      ((TraceSource) activeData).TraceEvent(TraceEventType.Information,
                                          0,
                                          $"Application {nextOutput} reports {keywordsEnabled}% started{(e.IncludeInProgress ? "" : " (but is excluded from progress)")}");

      // UnSet means the caller does not know the bitness, so the last known value is kept.
      if (urlCollection != QueueSite.UnSet)
        e.ProcessBitness = urlCollection;

      // Calculate the average
      List<ViewEventArgs> itemsWithPid =
          GenerateDockingPane()
             .Where(x => x.IncludeInProgress).ToList();
      // Integer division truncates. For example, included entries at 100 and 33 give 133 / 2 = 66,
      // and an excluded entry adds nothing. With no included entries, Count is zero and the
      // division throws before any event is raised.
      int averagePercentStarted = itemsWithPid.Sum(x => x.PercentStarted) / itemsWithPid.Count;

      if ((nameCount != null) &&
          e.IncludeInProgress)
        // Deliver the average percent started
        nameCount(averagePercentStarted);

      // The total goes to every registered client even when the reporting app is excluded from
      // progress. Only the nameCount event depends on that inclusion.
      BuildDrive(averagePercentStarted);

      // Send the detailed progress
      CloseAction();
    }

    /// <summary>
    /// Has an event-handler signature and ignores its arguments. It resends detailed progress on a
    /// pool thread through ReplaceAspect, so the thread that raised the event is not held up by
    /// client calls.
    /// </summary>
    public void ListOptions(object nextOutput, EventArgs urlCollection)
    {
      Task.Run(ReplaceAspect);
    }

    /// <summary>
    /// Pushes the overall start percentage to every registered callback. Each call has its own try,
    /// so one broken client does not stop the others from receiving it.
    /// </summary>
    private void BuildDrive(int nextOutput)
    {
      lock (keywordsEnabled)
      {
        foreach (KeyValuePair<string, ISystemStartSequencerCallback> callback in keywordsEnabled)
        {
          try
          {
            callback.Value.TotalStartupProgress(nextOutput);
          }
          catch (Exception e)
          {
            ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                  0,
                                                  $"SendTotalStartupProgress: failed to call TotalStartupProgress for callback ID {callback.Key} because {e}");
          }
        }
      }
    }

    // Send detailed progress to all registered callbacks
    private void CloseAction()
    {
      // In closing mode the detailed map is not sent at all, and ShowForm raises the closing
      // events instead.
      if (uriCache)
                return;

            try
            {
                // First calculate what information is required to be sent.
                Dictionary<String, Progress> progressToSend;
                // The map is built under the entry lock and sent after that lock is released, so
                // clients receive a consistent snapshot and calling them never blocks the creation
                // of entries.
                lock (urlCollection)
                {
                    progressToSend = new Dictionary<String, Progress>(urlCollection.Count);

                    foreach (KeyValuePair<String, ViewEventArgs> itemKeyValuePair in urlCollection)
                    {
                        ProgressStatus progressStatus;
                        // When MethodProvider.BuildTextFile.SelectAssistant returns true for the
                        // ID, the status depends only on whether PercentStarted is exactly 100.
                        // Otherwise ReplaceContext on the same object chooses between the two
                        // remaining statuses.
                        if (MethodProvider.BuildTextFile.SelectAssistant(itemKeyValuePair.Value.Id))
                        {
                            if (itemKeyValuePair.Value.PercentStarted == 100)
                                // Closing phase
                                progressStatus = ProgressStatus.OsStarting;

                            else
                                // Starting phase
                                progressStatus = ProgressStatus.ApplicationStarting;

                        }
                        else
                        {
                            if (MethodProvider.BuildTextFile.ReplaceContext(itemKeyValuePair.Value.Id))
                                progressStatus = ProgressStatus.ProcessKilledButStillInList;
                            else
                                progressStatus = ProgressStatus.ProcessNotRunning;
                        }

                        // The two starting statuses report PercentStarted and the other two report
                        // PercentClosed. For example, an entry at 40% started and 0% closed that
                        // SelectAssistant accepts becomes ApplicationStarting with 40.
                        Progress progress = new Progress(progressStatus,
                                                        progressStatus == ProgressStatus.ApplicationStarting || progressStatus == ProgressStatus.OsStarting
                                                                         ? itemKeyValuePair.Value.PercentStarted
                                                                         : itemKeyValuePair.Value.PercentClosed);

                        // The keys come from a dictionary, so Add cannot meet a duplicate here.
                        progressToSend.Add(itemKeyValuePair.Key,
                                          progress);
                    }
                }

        lock (keywordsEnabled)
        {
          foreach (KeyValuePair<String, ISystemStartSequencerCallback> callback in keywordsEnabled)
          {
            try
            {
              // Each client gets its own event-args object, but all of them wrap the same
              // dictionary, which is not changed after it has been built.
              callback.Value.DetailedProgress(new DetailedProgressEventArgs(progressToSend));
            }
            catch (Exception e)
            {
              ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                    0,
                                                    $"SendDetailedProgress: failed to call DetailedProgress for callback ID {callback.Key} because {e}");
            }
          }
        }
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            $"SendDetailedProgress: Encountered exception {e}");
      }
    }

    /// <summary>
    /// Applies one close report on the close chain. It keeps PercentClosed from going down, then
    /// either raises the closing events with the average closed percent (in closing mode) or sends
    /// detailed progress.
    /// </summary>
    private void ShowForm(string nextOutput, int urlCollection)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.CloseProgressAsync");

        ((TraceSource) activeData).TraceEvent(TraceEventType.Information,
                                              0,
                                              $"Application {nextOutput} reports {urlCollection}% closed");

        // This runs on a pool thread, where OperationContext.Current is normally null, so the call
        // usually records nothing. CloseProgress has already made the registration on the WCF
        // thread.
        AttachActivity(nextOutput);

        ViewEventArgs item = IncreaseEmulator(nextOutput);
        // An equal value is accepted and a lower one is ignored. For example, 30 followed by 20
        // leaves PercentClosed at 30 and logs a warning.
        if (urlCollection >= item.PercentClosed)
        {
          item.PercentClosed = urlCollection;
        }
        else
        {
          ((TraceSource) activeData).TraceEvent(TraceEventType.Warning,
                                                0,
                                                $"Application {nextOutput} sent progress which was less than before.");
        }

        if (uriCache)
        {
          // Calculate the average
          List<ViewEventArgs> itemsInProgress =
              GenerateDockingPane()
                 .Where(x => x.IncludeInProgress).ToList();
          // Same averaging as in LoadContext, but over PercentClosed. For example, 100 and 50 give
          // 75. With no included entries the division throws, and the catch below logs it.
          int averagePercentClosed = itemsInProgress.Sum(x => x.PercentClosed) / itemsInProgress.Count;

          if ((sessionCache != null) &&
              item.IncludeInProgress)
            sessionCache(averagePercentClosed);

          previousKeywords?.Invoke(averagePercentClosed);
        }
        else
        {
          CloseAction();
        }
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                              0,
                                              $"CloseProgressAsync: Got exception: {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Accepts a close report and queues it behind earlier close reports. It uses its own lock and
    /// task chain, so close reports are never held up by the start chain and the two are not
    /// ordered against each other.
    /// </summary>
    public void CloseProgress(string appId, bool is64BitProcess, int percent)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.CloseProgress");

        ((TraceSource) activeData).TraceEvent(TraceEventType.Verbose,
                                              0,
                                              $"Got close progress of {percent}% from \"{appId}\"");

        AttachActivity(appId);

        // Keep the progress reports in the order they arrived.
        lock (lastColor)
        {
          if (cancelInitialized == null)
            cancelInitialized = Task.Run(() => ShowForm(appId, percent));
          else
            cancelInitialized = cancelInitialized.ContinueWith(previous => ShowForm(appId, percent),
                                                               TaskScheduler.Default);
        }
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                              0,
                                              $"CloseProgress: Encountered exception: {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Returns an app's PercentClosed, or 0 for an unknown ID. Because 0 is also a real value, only
    /// the error log tells the two cases apart.
    /// </summary>
    public int RemoveNetwork(string nextOutput)
    {
      ViewEventArgs item = RebuildToolbar(nextOutput);
      if (item != null)
        return item.PercentClosed;

      ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            "GetCloseProgress: ASked about close progress for app with ID \"{0}\" which can't be found.",
                                            new object[] { nextOutput });
      return 0;
    }

    /// <summary>
    /// Stores the endpoint an app reports, creating the entry if needed. Later ChangeAspect results
    /// then include it.
    /// </summary>
    public void InformLocalInformationEndpoint(string appId, string localInformationEndpoint)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.InformLocalInformationEndpoint");

        ((TraceSource) activeData).TraceEvent(TraceEventType.Information,
                                              0,
                                              $"Application {appId} informs local information endpoint \"{localInformationEndpoint}\"");

        AttachActivity(appId);

        IncreaseEmulator(appId).LocalInformationEndpoint = localInformationEndpoint;
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                              0,
                                              $"InformLocalInformationEndpoint: Failed with: {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Builds the endpoint list from every entry's non-blank LocalInformationEndpoint, in
    /// dictionary-snapshot order, and appends lockID if it is not blank. Duplicates are kept and
    /// the list can be empty.
    /// </summary>
    private List<string> ChangeAspect()
    {
      List<string> endpoints = GenerateDockingPane()
                                  .Where(x => !string.IsNullOrWhiteSpace(x.LocalInformationEndpoint))
                                  .Select(x => x.LocalInformationEndpoint)
                                  .ToList();

      if (!string.IsNullOrWhiteSpace(lockID))
        endpoints.Add(lockID);

      return endpoints;
    }

    /// <summary>
    /// Replies to an app with the current endpoint list through its callback. Requests are ignored
    /// in closing mode, and an empty list sends nothing.
    /// </summary>
    public void RequestLocalEndpoints(string appId)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestLocalEndpoints");

        if (!uriCache)
        {
          AttachActivity(appId);

          // The list is built on the WCF thread, so the background task sends the endpoints as
          // they were when the request arrived.
          List<string> endpoints = ChangeAspect();
          if (endpoints.Any())
          {
            Task.Run(() =>
                     {
                       try
                       {
                         ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestLocalEndpoints");

                         ISystemStartSequencerCallback target;
                         // The callback is looked up again inside the task. AttachActivity above
                         // has already stored it while OperationContext was still available.
                         lock (keywordsEnabled)
                           keywordsEnabled.TryGetValue(appId, out target);

                         if (target != null)
                         {
                           target.InformLocalEndpoints(endpoints);
                         }
                         else
                         {
                           ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                                 0,
                                                                 "RequestLocalEndpoints: failed to find app with App ID \"{0}\"",
                                                                 new object[] { appId });
                         }
                       }
                       catch (Exception e)
                       {
                         ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                               0,
                                                               $"RequestLocalEndpoints: Failed calling client: {e}");
                       }
                       finally
                       {
                         ThreadManager.ClearDebugName();
                       }
                     });
          }
        }
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                              0,
                                              $"RequestLocalEndpoints: Failed with: {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Handles NetworkDatabase's DeliverLocalEndpoints event by handing over the current endpoint
    /// list, built the same way as for app requests.
    /// </summary>
    private void HidePath(object nextOutput, EventArgs urlCollection)
    {
      NetworkDatabase.Instance.InformLocalEndpoints(ChangeAspect());
    }
    #region Callbacks from target applications.
    /// <summary>
    /// Sets an extra local endpoint that is reported along with those of the applications.
    /// </summary>
    /// <param name="urlCollection"></param>
    public void TestMemory(string urlCollection)
    {
      // A null or whitespace value drops the extra endpoint from ChangeAspect results.
      lockID = urlCollection;
    }

    /// <summary>
    /// Request that the target application does a GC then dumps its GC.
    /// </summary>
    /// <param name="appId">The target application</param>
    public virtual void RequestGcDump(string appId)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestGcDump");

        // Unless the process is on a console, or is set to pretend it is, the request is only
        // logged and ignored.
        if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
        {
          ((TraceSource) activeData).TraceEvent(TraceEventType.Information,
                                              0,
                                              $"RequestGcDump: GC dump request for app with ID \"{appId}\" ignored as not on a console.");

          return;
        }


        // An unknown ID is not created here, so a dump can only be requested for an app that has
        // already reported in.
        ViewEventArgs e = RebuildToolbar(appId);
        if (e != null)
        {
          ((TraceSource) activeData).TraceEvent(TraceEventType.Information,
                                              0,
                                              $"RequestGcDump: GC dump request for app with ID \"{appId}\" received.");
          e.GcDumpRequested = true;

          MethodProvider.BuildTextFile.QuoteTemplate(appId);
        }
        else
        {
          ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                              0,
                                              $"RequestGcDump: no application with ID \"{appId}\" was found.");
        }
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            $"RequestGcDump: Encountered exception: {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// A named wrapper that QuoteDevice calls for each app. It asks for the dump without waiting
    /// for it to finish.
    /// </summary>
    private void ConnectDockingPane(string nextOutput)
    {
      Hide(nextOutput);
    }

    /// <summary>
    /// Request all applications to dump a stack trace to their log file.
    /// </summary>
    public virtual void RequestCompleteStackDump()
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestCompleteStackDump");

        // The dumps are requested on a pool thread, so this call returns before any client is
        // contacted.
        Task.Run(QuoteDevice);
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            $"RequestCompleteStackDump: Encountered exception: {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    // From IPC Thread
    public void RequestExit(bool isRemote)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestExit");

        ((TraceSource) activeData).TraceEvent(TraceEventType.Information,
                                                0,
                                                $"RequestExit: isRemote {isRemote}");

        // isRemote is only logged, and it does not affect what happens. The exit event is raised
        // from a pool thread once this call has returned.
        Task.Run(DeleteProject);
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            $"RequestExit: Encountered exception: {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    public void RequestExitAndShutdown(bool isRemote)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestExitAndShutdown");

        ((TraceSource) activeData).TraceEvent(TraceEventType.Information,
                                            0,
                                            $"RequestExitAndShutdown: isRemote {isRemote}");

        // Same as RequestExit, except that the raised event asks for a shutdown after the exit.
        Task.Run(DetachFunction);
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            $"RequestExitAndShutdown: Encountered exception: {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    public void RequestRestart(string appIdToRestart, string reason)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestRestart");

        // An unknown ID is only logged. The restart request reaches MethodProvider.BuildTextFile
        // after the entry has been flagged.
        ViewEventArgs e = RebuildToolbar(appIdToRestart);
        if (e != null)
        {
          ((TraceSource) activeData).TraceEvent(TraceEventType.Information,
                                              0,
                                              $"RequestRestart: restart request for app with ID \"{appIdToRestart}\" Reason \"{reason}\" received.");
          e.RestartRequested = true;

          MethodProvider.BuildTextFile.QuoteTemplate(appIdToRestart);
        }
        else
        {
          ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                              0,
                                              $"RequestRestart: no application with ID \"{appIdToRestart}\" was found.");
        }
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            $"RequestRestart: Encountered exception: {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    public void AddConnectedRemoteClient(string ipAddress, int slot)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.AddConnectedRemoteClient");

        // The Pelberia call runs on a pool thread, so a slow or failing Pelberia does not hold up
        // the WCF reply.
        Task.Run(() =>
                 {
                   try
                   {
                     ThreadManager.AddAndSetDebugName("SystemStartSequencer.AddConnectedRemoteClient");

                     // This does nothing when no pelberia instance was supplied.
                     versionToken?.AddRemoteClientIpAddressAndSlot(ipAddress, slot);
                   }
                   catch (Exception e)
                   {
                     ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                         0,
                                                         $"AddConnectedRemoteClient: Encountered exception {e}");
                   }
                   finally
                   {
                     ThreadManager.ClearDebugName();
                   }
                 });
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            $"AddConnectedClient: Encountered exception: {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    public void RemoveConnectedRemoteClient(string ipAddress)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RemoveConnectedRemoteClient");

        // Removal is forwarded on a pool thread, the same way as AddConnectedRemoteClient.
        Task.Run(() =>
                 {
                   try
                   {
                     ThreadManager.AddAndSetDebugName("SystemStartSequencer.RemoveConnectedRemoteClient");

                     versionToken?.RemoveRemoteClientIpAddress(ipAddress);
                   }
                   catch (Exception e)
                   {
                     ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                         0,
                                                         $"RemoveConnectedRemoteClient: Encountered exception {e}");
                   }
                   finally
                   {
                     ThreadManager.ClearDebugName();
                   }
                 });
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            $"RemoveConnectedClient: Encountered exception: {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    public void ModifyAppCommandLineArg(string                     callingAppId,
                                        string                     targetedAppId,
                                        string                     commandLineArg,
                                        CommandLineArgAction commandLineArgAction)
    {
      try
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Information,
                                            0,
                                            "ModifyAppCommandLineArg: Request app '" + targetedAppId + "' take the action '" + commandLineArgAction + "' on its command line arg '" + commandLineArg + "'");

        ThreadManager.AddAndSetDebugName("SystemStartSequencer.ModifyAppCommandLineArg");

        // Only the calling app is registered. The targeted app's command-line change is made on a
        // pool thread.
        AttachActivity(callingAppId);

        Task.Run(() =>
                 {
                   try
                   {
                     ThreadManager.AddAndSetDebugName("SystemStartSequencer.ModifyAppCommandLineArg");

                     // Update the command line, next time the client reads it, it will be the ne command line args.
                     MethodProvider.BuildTextFile.EditView(targetedAppId,
                                                            commandLineArg,
                                                            commandLineArgAction);
                   }
                   catch (Exception e)
                   {
                     ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                         0,
                                                         string.Format("{0}: Background thread failed because {1}",
                                                                       nameof(ModifyAppCommandLineArg),
                                                                       e));
                   }
                   finally
                   {
                     ThreadManager.ClearDebugName();
                   }
                 });
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            string.Format("{0}: Failed because {1}",
                                                          nameof(ModifyAppCommandLineArg),
                                                          e));
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    public void ResetWindowAttributes(string callingAppId,
                                      string targetedAppId)
    {
      try
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Information,
                                            0,
                                            "ResetWindowAttributes: " + callingAppId + " requests that app " + targetedAppId + " reset it's window attributes.");

        ThreadManager.AddAndSetDebugName("SystemStartSequencer.ResetWindowAttributes");

        // Registering the caller happens on the WCF thread, and the target's callback is looked up
        // later on the background task.
        AttachActivity(callingAppId);

        Task.Run(() =>
                 {
                   try
                   {
                     ThreadManager.AddAndSetDebugName("SystemStartSequencer.ResetWindowAttributes");

                     ISystemStartSequencerCallback target;
                     lock (keywordsEnabled)
                       keywordsEnabled.TryGetValue(targetedAppId, out target);
                                    
                                    if (target != null)
                                    {
                                        // A failed client call and a failed lookup are both logged
                                        // at Information level. Only an unexpected error in the
                                        // task is logged as an Error.
                                        try
                                        {
                                            target.ResetWindowAttributes();
                                        }
                                        catch (Exception e)
                                        {
                                            ((TraceSource) activeData).TraceEvent(TraceEventType.Information,
                                                                                0,
                                                                                string.Format("{0}: Failed to call {1} because {2}",
                                                                                              nameof(ResetWindowAttributes),
                                                                                              nameof(ISystemStartSequencerCallback.ResetWindowAttributes),
                                                                                              e));
                                        }
                                    }
                                    else
                                    {
                                        ((TraceSource) activeData).TraceEvent(TraceEventType.Information,
                                                                            0,
                                                                            "ResetWindowAttributes: Failed to find app with App ID " + targetedAppId + " ");
                                    }
                                }
                   catch (Exception e)
                   {
                     ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                         0,
                                                         string.Format("{0}: Background thread failed because {1}",
                                                                       nameof(ResetWindowAttributes),
                                                                       e));
                     }
                     finally
                     {
                         ThreadManager.ClearDebugName();
                     }
                 });
      }
      catch (Exception e)
        {
            ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                0,
                                                string.Format("{0}: Failed because {1}",
                                                              nameof(ResetWindowAttributes),
                                                              e));
        }
        finally
        {
            ThreadManager.ClearDebugName();
        }
    }

    /// <summary>
    /// An app reports that its stack dump has started or finished. The flag it sets is the one that
    /// LoadCondition polls and that Hide sets before asking for a dump.
    /// </summary>
    public void InformStackDumping(string callingAppId,
                                   bool   dumping)
    {
      try
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Information,
                                            0,
                                            string.Format("InformStackDumping: App{0} indicates dumping {1}.",
                                                          callingAppId,
                                                          dumping));

        ThreadManager.AddAndSetDebugName("SystemStartSequencer.InformStackDumping");

        Task.Run(() =>
                 {
                   try
                   {
                     ThreadManager.AddAndSetDebugName("SystemStartSequencer.InformStackDumping");

                     // An unknown ID is ignored without logging. Unlike most handlers, this one
                     // does not register the caller's callback.
                     ViewEventArgs target = RebuildToolbar(callingAppId);
                                    if (target != null)
                                        target.StackDumping = dumping;
                                }
                   catch (Exception e)
                   {
                     ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                         0,
                                                         string.Format("InformStackDumping: Background thread failed because {0}",
                                                                       e));
                   }
                   finally
                   {
                     ThreadManager.ClearDebugName();
                   }
                 });
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            string.Format("InformStackDumping: Failed because {0}",
                                                          e));
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    public void StartApp(string                                      callingAppId,
                         string                                      appIdToStart,
                         List<CommandLineArgAndActionPair> launchArgs)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.StartApp");

        ((TraceSource) activeData).TraceEvent(TraceEventType.Information,
                                            0,
                                            "StartApp: " + callingAppId + " requests that app " + appIdToStart + " starts.");

        // This is called with null before the caller is registered.
        ThreadManager.Add(null);

        AttachActivity(callingAppId);

        Task.Run(() =>
                 {
                   try
                   {
                     ThreadManager.AddAndSetDebugName("SystemStartSequencer.StartApp");

                     // The target app and its launch arguments go to MethodProvider.BuildTextFile
                     // on a pool thread, so the caller does not wait for the launch.
                     MethodProvider.BuildTextFile.CloseXmlFile(appIdToStart,
                                                                launchArgs);
                   }
                   catch (Exception e)
                   {
                     ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                         0,
                                                         string.Format("StartApp: Background thread failed because {0}",
                                                                       e));
                   }
                   finally
                   {
                     ThreadManager.ClearDebugName();
                   }
                 });
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            string.Format("StartApp: Failed because {0}",
                                                          e));
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    public void StopApp(string callingAppId,
                        string appIdToStop)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.StopApp");

        ((TraceSource) activeData).TraceEvent(TraceEventType.Information,
                                            0,
                                            "StopApp: " + callingAppId + " requests that " + appIdToStop + " stops.");

        ThreadManager.Add(null);

        // Only the caller's callback is recorded here. The target is passed by ID to
        // MethodProvider.BuildTextFile.ExtractBookmark on a pool thread.
        AttachActivity(callingAppId);

        Task.Run(() =>
                 {
                   try
                   {
                     ThreadManager.AddAndSetDebugName("SystemStartSequencer.StopApp");

                     MethodProvider.BuildTextFile.ExtractBookmark(appIdToStop);
                   }
                   catch (Exception e)
                   {
                     ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                         0,
                                                         string.Format("StopApp: Background thread failed because {0}",
                                                                       e));
                   }
                   finally
                   {
                     ThreadManager.ClearDebugName();
                   }
                 });
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            string.Format("StopApp: Failed because {0}",
                                                          e));
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    public void BringAppToFront(string callingAppId,
                                string appIdToBringToFront)
    {
      try
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Information,
                                            0,
                                            "BringAppToFront: " + callingAppId + " requests that " + appIdToBringToFront + " is brought to front.");

        ThreadManager.AddAndSetDebugName("SystemStartSequencer.BringAppToFront");

        // The caller is registered first, and the target's callback is then looked up and called
        // on a pool thread.
        AttachActivity(callingAppId);

        Task.Run(() =>
                 {
                   try
                   {
                     ThreadManager.AddAndSetDebugName("SystemStartSequencer.BringAppToFront");

                     ISystemStartSequencerCallback target;
                     lock (keywordsEnabled)
                       keywordsEnabled.TryGetValue(appIdToBringToFront, out target);
                                    if (target != null)
                                    {
                                        try
                                        {
                                            target.BringToFront();
                                        }
                                        catch (Exception e)
                                        {
                                            ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                                                0,
                                                                                $"BringAppToFront: failed to call BeginClose because {e}");
                                        }
                                    }
                                    else
                                    {
                                        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                                            0,
                                                                            "BringAppToFront: failed to find app with App ID \"{0}\"",
                                                                            new object[] { appIdToBringToFront });
                                    }
                                }
                   catch (Exception e)
                   {
                     ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                                         0,
                                                         $"BringAppToFrontTask: Failed because {e}");
                   }
                   finally
                   {
                     ThreadManager.ClearDebugName();
                   }
                 });
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            $"BringAppToFront: Failed because {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    #endregion Callbacks from target applications.
    #region Utility Methods used in Callbacks
    /// <summary>
    /// Returns the entry for an app as a DomainList and creates it if it is missing, so asking
    /// about an unknown ID adds it.
    /// </summary>
    public DomainList OpenSymbol(string nextOutput)
    {
      return IncreaseEmulator(nextOutput);
    }
    /// <summary>
    /// Copies the entries under the lock and returns the copy. Callers can then iterate it and call
    /// out without holding the lock. Entries added later are not in the copy, while the entries in
    /// it are the same shared objects.
    /// </summary>
    private List<ViewEventArgs> GenerateDockingPane()
    {
      var itemsToUpdate = new List<ViewEventArgs>();
      lock (urlCollection)
        itemsToUpdate.AddRange(urlCollection.Values);

      return itemsToUpdate;
    }

    /// <summary>
    /// Calls LoadCondition on every entry in a snapshot, without any lock held during the calls.
    /// </summary>
    public void QuoteTemplate()
    {
      foreach (ViewEventArgs item in GenerateDockingPane())
      {
        item.LoadCondition();
      }
    }

    /// <summary>
    /// Calls DetachDeployment on every entry in a snapshot.
    /// </summary>
    public void CloseXmlFile()
    {
      foreach (ViewEventArgs item in GenerateDockingPane())
      {
        item.DetachDeployment();
      }
    }

    /// <summary>
    /// Tells one app to close and then forgets its callback, so later broadcasts do not reach it.
    /// An unknown ID is only logged.
    /// </summary>
    public void EditView(string nextOutput)
    {
      ISystemStartSequencerCallback target;
      lock (keywordsEnabled)
        keywordsEnabled.TryGetValue(nextOutput, out target);

      if (target != null)
      {
        try
        {
          target.Close();
        }
        catch (Exception e)
        {
          ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                              0,
                                              $"NotifyClose: failed to call Close because {e}");
        }
        // The callback is removed even when Close threw, so a client that cannot be reached is not
        // called again.
        UpdateToolbox(nextOutput);
      }
      else
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            "NotifyClose: failed to find app with App ID {0}",
                                            new object[] { nextOutput });
      }
    }
    /// <summary>
    /// Tells one app to begin closing. Unlike EditView, it keeps the callback registered, so the
    /// app can still send close progress and receive broadcasts.
    /// </summary>
    public void ExtractBookmark(string nextOutput)
    {
      ISystemStartSequencerCallback target;
      lock (keywordsEnabled)
        keywordsEnabled.TryGetValue(nextOutput, out target);

      if (target != null)
      {
        try
        {
          target.BeginClose();
        }
        catch (Exception e)
        {
          ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                              0,
                                              $"NotifyBeginClose: failed to call BeginClose because {e}");
        }
      }
      else
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            "NotifyBeginClose: failed to find app with App ID \"{0}\"",
                                            new object[] { nextOutput });
      }
    }

    /// <summary>
    /// Send a reply back to the given app.
    /// This is a debugging tool.
    /// </summary>
    /// <param name="nextOutput"></param>
    void SelectAssistant(string nextOutput)
    {
      ISystemStartSequencerCallback target;
      lock (keywordsEnabled)
        keywordsEnabled.TryGetValue(nextOutput, out target);

      if (target != null)
      {
        try
        {
          // The app's own ID is sent back to it, which lets the app check the round trip.
          target.Reply(nextOutput);
        }
        catch (Exception e)
        {
          ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                              0,
                                              $"SendReply: failed to call BeginClose because {e}");
        }
      }
      else
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            "SendReply: failed to find app with App ID \"" + nextOutput + "\"");
      }
    }

    /// <summary>
    /// Register Interp Commands
    /// </summary>
    void ReplaceContext()
    {
      // FindOrAddLevel reuses an existing StartSequencer level, and a new SystemStartSequencer
      // sub-level is added under it each time this runs.
      CmdLevel level              = Singleton<Interp>.Instance.FindOrAddLevel("StartSequencer");
      CmdLevel callbackLevel = new CmdLevel("SystemStartSequencer", "System Start Sequencer Commands");
      level.AddCmd(callbackLevel);

      callbackLevel.AddCmd(new Cmd("Callbacks", "List all the App IDs we have callbacks for", RemoveOutline));
      callbackLevel.AddCmd(new Cmd("Metrics", "List the metrics for each App ID", ViewAspect));
      // Dump and Reply declare a mandatory argument named appid. DisposeEmulator and ExtractForm
      // read it back under the same name, so the names must stay in step.
      callbackLevel.AddCmd(new Cmd("Dump",  "<appId> Ask app to dump its stack to its log file", 
                                   DisposeEmulator, 
                                   new MandatoryArgument("appid", "Application ID")));
      callbackLevel.AddCmd(new Cmd("Reply", "<appId> Send a test reply to the client", 
                                   ExtractForm, 
                                   new MandatoryArgument("appid", "Application ID")));
    }

    /// <summary>
    /// Handler for the Reply console command. It reads the appid argument and sends the test reply.
    /// </summary>
    void ExtractForm(UserArgumentValues nextOutput)
    {
      string nextOutput1;
      nextOutput.GetValueForArgument("appid", out nextOutput1);
      SelectAssistant(nextOutput1);
    }

    /// <summary>
    /// Handler for the Callbacks console command. It prints the registered IDs while holding the
    /// callback lock, so the list cannot change while it is being printed.
    /// </summary>
    private void RemoveOutline()
    {
      Console.WriteLine("Callbacks available for the following App ID's:");
      lock (keywordsEnabled)
      {
        foreach (KeyValuePair<string, ISystemStartSequencerCallback> kvp in keywordsEnabled)
        {
          Console.WriteLine("  App ID {0}", kvp.Key);
        }
      }
    }

    /// <summary>
    /// Handler for the Metrics console command. Each entry prints itself with a two-space indent,
    /// followed by a blank line.
    /// </summary>
    private void ViewAspect()
    {
      foreach (ViewEventArgs item in GenerateDockingPane())
      {
        item.LoadRegistry("  ");
        Console.WriteLine();
      }
    }

    /// <summary>
    /// Handler for the Dump console command. It requests one app's stack dump and returns without
    /// waiting.
    /// </summary>
    private void DisposeEmulator(UserArgumentValues nextOutput)
    {
      string nextOutput1;
      nextOutput.GetValueForArgument("appid", out nextOutput1);
      Hide(nextOutput1);
    }

    #endregion Utility Methods used in Callbacks
    #region Callback handlers
    /// <summary>
    /// Runs on the pool thread started by ListOptions. Its own try keeps an exception from being
    /// left unobserved in the discarded task.
    /// </summary>
    private void ReplaceAspect()
    {
      try
      {
        ThreadManager.AddAndSetDebugName("AppClosed - SendDetailedProgress");
        CloseAction();
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            $"AppClosed: Got exception {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }
    /// <summary>
    /// Asks every app included in progress to dump its stack, then forwards the request to the
    /// other sequencers. Entries are walked on a snapshot, so no lock is held while Hide calls out.
    /// </summary>
    private void QuoteDevice()
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestCompleteStackDump");

        {
          // The dumps are requested one after another on this single task, so one slow client
          // delays the requests to the apps after it.
          foreach (ViewEventArgs item in GenerateDockingPane())
            // We are only interested in system applications, not any of the OS processes.
            if (item.IncludeInProgress)
              ConnectDockingPane(item.Id);
        }

        // Tell other system start sequencers to dump there stacks
        versionToken?.RequestStackDumpOfOtherSystemStartSequencers();
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            $"RequestCompleteStackDump: Background thread encountered an exception {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }
    /// <summary>
    /// Runs on a pool thread for RequestExit and raises the exit event without a shutdown. Any
    /// exception a handler throws is logged here.
    /// </summary>
    private void DeleteProject()
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestExit");

        LoadRegistry(false);
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            $"RequestExit: exception: {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }
    /// <summary>
    /// Runs on a pool thread for RequestExitAndShutdown and raises the exit event with the shutdown
    /// flag set.
    /// </summary>
    private void DetachFunction()
    {
      try
      {
          ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestExitAndShutdown");

          LoadRegistry(true);
      }
      catch (Exception e)
      {
        ((TraceSource) activeData).TraceEvent(TraceEventType.Error,
                                            0,
                                            $"RequestExitAndShutdown: exception: {e}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }
    #endregion Callback handlers
    
  }
}
