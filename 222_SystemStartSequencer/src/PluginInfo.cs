/*
 * Runs a WCF service that tracks client applications by app ID in two tables: per-app records
 * created on first mention, and duplex callback channels refreshed from the current call on many
 * operations. Start and close progress reports are queued on two separate task chains so each kind
 * is processed in arrival order off the service thread. Processing a report averages the percents
 * of apps included in progress, raises events and pushes totals and per-app status to every
 * callback. Other requests either set flags on an app record and call
 * ClientScope.UnregisterClient, or call the target app back on a pool thread. Once ClearActivity
 * sets the stopping flag, start reports are rejected, detailed progress stops and close reports
 * drive the close events instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.UtilsLib;
using ProcessUtil = PRIRORA.TempestUtils.ProcessUtil;

namespace SystemStartSequencer
{
  /// <summary>
  /// A single service instance serves every client and WCF dispatches one call at a time, not on a
  /// captured synchronization context. Slow work and calls back into clients are therefore moved to
  /// Task.Run, and the tables shared with those tasks are locked.
  /// </summary>
  [ServiceBehavior(
    UseSynchronizationContext = false, InstanceContextMode = InstanceContextMode.Single,
    ConcurrencyMode = ConcurrencyMode.Single)]
  public abstract class PluginInfo : ISystemStartSequencer
  {
    /// <summary>
    /// Raised by ClearEditor with the whole-number average start percent over included apps, and
    /// only when the app that reported is itself included.
    /// </summary>
    public event PaneStack managerCache;

    /// <summary>
    /// Raised by EditDomain in stopping mode with the average close percent, and only when the
    /// reporting app is included in progress.
    /// </summary>
    public event PaneStack generatorMap;

    /// <summary>
    /// Raised with the same average close percent as generatorMap, but whether or not the reporting
    /// app is included.
    /// </summary>
    public event Condition urlLength;

    /// <summary>
    /// Carries a flag saying whether the machine should shut down after exiting: RequestExit leads
    /// here with false, RequestExitAndShutdown with true, both from a pool thread.
    /// </summary>
    public event EventHandler<TextFileAttribute> managerPosition;

    /// <summary>
    /// The null-conditional invoke means an exit request with no subscriber does nothing beyond the
    /// log line written by the caller.
    /// </summary>
    private void SaveStateAndExit(bool shutdownAfterExit)
    {
      managerPosition?.Invoke(this, new TextFileAttribute(shutdownAfterExit));
    }

    public const int syncObject = 30000;

    /// <summary>
    /// Static, so every instance writes to the same "SystemStartSequencer" trace source.
    /// </summary>
    private static readonly SeverityTraceSource rootQuery = new SeverityTraceSource("SystemStartSequencer", SourceLevels.Information);

    /// <summary>
    /// Per-app records keyed by app ID, locked on the dictionary itself. LoadCondition adds entries
    /// and nothing in this class removes them, so an app keeps its record and its place in the
    /// averages after it closes.
    /// </summary>
    private readonly Dictionary<string, CommandEditor> nameEnabled = new Dictionary<string, CommandEditor>();

    /// <summary>
    /// Duplex callback channels keyed by app ID, locked on the dictionary itself. CloseView adds or
    /// replaces entries, and UncheckPane and ResolveSolution remove them.
    /// </summary>
    private readonly Dictionary<string, ISystemStartSequencerCallback> sessionList =
      new Dictionary<string, ISystemStartSequencerCallback>();

    /// <summary>
    /// Guards reads and replacement of optionsMap so two concurrent StartProgress calls cannot both
    /// continue from the same tail.
    /// </summary>
    private readonly object dataLength = new object();

    /// <summary>
    /// Guards timerEnabled for CloseProgress in the same way dataLength guards optionsMap.
    /// </summary>
    private readonly object rootUri = new object();

    /// <summary>
    /// Tail of the start-progress chain. Each report is continued from the previous tail, so
    /// reports run one at a time in the order they were queued.
    /// </summary>
    private Task optionsMap;

    /// <summary>
    /// Tail of the close-progress chain. It is independent of the start chain, so a start report
    /// and a close report can be processed at the same time.
    /// </summary>
    private Task timerEnabled;

    /// <summary>
    /// Stopping flag: set by ClearActivity and never cleared here. It blocks start reports,
    /// detailed progress and endpoint requests, and makes close reports raise the close events.
    /// </summary>
    private bool previousHandler;

    /// <summary>
    /// Extra endpoint appended last by ReplaceVector; set by the constructor and replaced by
    /// DisableView.
    /// </summary>
    private string firstOptions;

    /// <summary>
    /// Static, so the most recently constructed instance's object is used by every instance for
    /// remote-client and cross-sequencer stack-dump requests.
    /// </summary>
    private static SystemStartSequencerPelberia reasonInitialized;

    /// <summary>
    /// The handler is attached before StartLocalDiscovery so endpoint deliveries raised once
    /// discovery starts already reach ChangeProcess.
    /// </summary>
    protected PluginInfo(SystemStartSequencerPelberia syncObject, string nameEnabled)
    {
      firstOptions = nameEnabled;
      reasonInitialized = syncObject;
      NetworkDatabase.Instance.DeliverLocalEndpoints += ChangeProcess;
      NetworkDatabase.Instance.StartLocalDiscovery();
      BuildPackage();
    }

    /// <summary>
    /// Switches to stopping mode; later start reports are logged as errors and dropped in
    /// RebuildTextFile.
    /// </summary>
    public void ClearActivity()
    {
      previousHandler = true;
    }

    /// <summary>
    /// Asks one app to write its stack to its log. The channel is looked up under the lock but
    /// called outside it, so a slow client does not block other users of sessionList.
    /// </summary>
    public void IncreaseBitmap(string syncObject)
    {
      rootQuery.TraceEvent(TraceEventType.Information, 0, "AskAppToDumpStack: App '{0}' Dumping Stack info.", new object[] { syncObject });

      ISystemStartSequencerCallback callback;

      lock (sessionList)
      {
        sessionList.TryGetValue(syncObject, out callback);
      }

      // AllocateIcon does not create a record, so an app with a channel but no record still gets
      // the request, just without the StackDumping flag.
      var key = AllocateIcon(syncObject);

      if (callback != null)
      {
        try
        {
          if (key != null)
          {
            // Set before the call so DetachVector has something to wait on; the app clears it
            // through InformStackDumping.
            key.StackDumping = true;
          }

          callback.PrintStacktraceToLogfile();
        }
        catch (Exception ex)
        {
          rootQuery.TraceEvent(TraceEventType.Error, 0, $"AskAppToDumpStack: failed to call PrintStacktraceToLogfile because {ex}");

          // Cleared on failure so a DetachVector waiter returns at once instead of running out its
          // whole timeout.
          if (key != null)
          {
            key.StackDumping = false;
          }
        }
      }
      else
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "AskAppToDumpStack: failed to find app with App ID {0}", new object[] { syncObject });
      }
    }

    /// <summary>
    /// Waits until the app's StackDumping flag clears or nameEnabled milliseconds pass, polling
    /// every 100 ms. With a timeout of 1000 it polls about ten times; an unknown app returns at
    /// once.
    /// </summary>
    public void DetachVector(string syncObject, int nameEnabled)
    {
      var key = AllocateIcon(syncObject);

      if (key != null)
      {
        var timeWaitStarted = Environment.TickCount;

        while (key.StackDumping)
        {
          // TickCount is subtracted as ints, so the elapsed time stays correct when the counter
          // wraps during the wait.
          if ((Environment.TickCount - timeWaitStarted) >= nameEnabled)
            break;

          System.Threading.Thread.Sleep(100);
        }
      }
    }

    /// <summary>
    /// Asks one app to force a garbage collection; lookup and call follow the same lock-then-call
    /// pattern as IncreaseBitmap.
    /// </summary>
    public void ChangeVector(string syncObject)
    {
      rootQuery.TraceEvent(TraceEventType.Information, 0, "AskAppToGarbageCollect: App '{0}' Performing Garbage Collect.", new object[] { syncObject });

      ISystemStartSequencerCallback callback;

      lock (sessionList)
      {
        sessionList.TryGetValue(syncObject, out callback);
      }

      if (callback != null)
      {
        try
        {
          callback.ForceGarbageCollection();
        }
        catch (Exception ex)
        {
          rootQuery.TraceEvent(TraceEventType.Error, 0, $"AskAppToGarbageCollect: failed to call ForceGarbageCollection because {ex}");
        }
      }
      else
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "AskAppToGarbageCollect: failed to find app with App ID {0}", new object[] { syncObject });
      }
    }

    /// <summary>
    /// Get-or-create: the first call for an ID adds a new record and later calls, including
    /// duplicates, return that same instance. Check and add share one lock, so two threads cannot
    /// both create a record.
    /// </summary>
    private CommandEditor LoadCondition(string syncObject)
    {
      CommandEditor value;

      lock (nameEnabled)
      {
        if (!nameEnabled.TryGetValue(syncObject, out value))
        {
          value = new CommandEditor(syncObject);

          nameEnabled.Add(syncObject, value);
        }
      }

      return value;
    }

    /// <summary>
    /// Lookup only: returns null for an unknown ID and never creates a record, for requests that
    /// should not enrol an app.
    /// </summary>
    private CommandEditor AllocateIcon(string syncObject)
    {
      CommandEditor value;

      lock (nameEnabled)
      {
        nameEnabled.TryGetValue(syncObject, out value);
      }

      return value;
    }

    /// <summary>
    /// Records the callback channel of the WCF call being served under the app ID, replacing any
    /// older channel so a reconnected client is reached on its newest one.
    /// </summary>
    private void CloseView(string syncObject)
    {
      lock (sessionList)
      {
        // We might not have callback if our app is started after tempest for graphics so that is why
        // we should call this from all calls not just registration.
        if (OperationContext.Current != null)
        {
          // OperationContext.Current is checked first because it is null when this runs outside a
          // service call, and then nothing is recorded.
          var nameType = OperationContext.Current.GetCallbackChannel<ISystemStartSequencerCallback>();

          if (nameType != null)
          {
            if (sessionList.ContainsKey(syncObject))
            {
              sessionList[syncObject] = nameType;
            }
            else
            {
              sessionList.Add(syncObject, nameType);
            }
          }
        }
      }
    }

    /// <summary>
    /// Removing an ID that is not present leaves the table unchanged.
    /// </summary>
    public void UncheckPane(string syncObject)
    {
      lock (sessionList)
      {
        sessionList.Remove(syncObject);
      }
    }

    /// <summary>
    /// Refreshes the caller's channel, enrols the app if new, stores its bitness, then calls the
    /// record's own IncreaseBitmap. Errors are logged and not passed back to the client.
    /// </summary>
    public void Ping(string appId, bool is64BitProcess)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.Ping");

        CloseView(appId);

        var @default = LoadCondition(appId);
        @default.ProcessBitness = (is64BitProcess ? TeltanexSite.Bit64 : TeltanexSite.Bit32);

        @default.IncreaseBitmap();
      }
      catch (Exception ex)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "Ping: Encountered exception: {0}", new object[] { ex });
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Same as Ping without bitness, ending in the record's DetachVector.
    /// </summary>
    public void PingGui(string appId)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.PingGui");

        CloseView(appId);
        
        LoadCondition(appId).DetachVector();
      }
      catch (Exception ex)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "PingGui: Encountered exception: {0}", new object[] { ex });
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Runs on the start-progress chain. The record is created before the stopping check, so even a
    /// rejected report leaves the app enrolled.
    /// </summary>
    private void RebuildTextFile(string syncObject, bool nameEnabled, int sessionList)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.StartProgressAsync");

        LoadCondition(syncObject);

        if (previousHandler)
        {
          rootQuery.TraceEvent(TraceEventType.Error, 0, "StartProgress: Received start progress of {0}% from {1} whilst stopping!", new object[] { sessionList, syncObject });
          return;
        }

        // The bool becomes Bit64 or Bit32, never Unknown, so ClearEditor always overwrites the
        // stored bitness on this path.
        ClearEditor(syncObject, (nameEnabled ? TeltanexSite.Bit64 : TeltanexSite.Bit32), sessionList);
      }
      catch (Exception ex)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, $"StartProgressAsync: Encountered exception {ex}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Queues the report and returns. If reports from A at 20% and then B at 50% arrive, B's task
    /// continues from A's and runs after it, whatever A's outcome.
    /// </summary>
    public void StartProgress(string appId, bool is64BitProcess, int percent)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.StartProgress");

        CloseView(appId);
        
        lock (dataLength)
        {
          if (optionsMap == null)
          {
            optionsMap = Task.Run(() => RebuildTextFile(appId, is64BitProcess, percent));
          }
          else
          {
            // ContinueWith with default options runs whether the previous task succeeded or
            // failed, and RebuildTextFile catches its own exceptions, so the chain keeps going.
            optionsMap = optionsMap.ContinueWith(_ => RebuildTextFile(appId, is64BitProcess, percent), TaskScheduler.Default);
          }
        }
      }
      catch (Exception ex)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "StartProgress: Encountered exception: {0}", new object[] { ex });
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Marks the app faulted, refreshes its channel and logs the error text. An out-of-memory
    /// report also starts a background pass that asks every other app to collect garbage.
    /// </summary>
    public void FlagError(string appId, string ex)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.FlagError");

        LoadCondition(appId).Faulted = true;

        // We might not have callback. Need to make sure that we have it
        CloseView(appId);

        rootQuery.TraceEvent(TraceEventType.Error, 0, "Critical Error in application {0}: {1}", new object[] { appId, ex });

        // The error arrives as text, so the check is a case-sensitive substring match on the
        // exception type name anywhere in the message.
        if (ex.Contains(@"System.OutOfMemoryException"))
        {
          Task.Run(() =>
          {
            try
            {
              ThreadManager.AddAndSetDebugName("SystemStartSequencer.FlagError.GC2");
              
              var applicationList = ShowDockingPane();

              if (applicationList != null)
              {
                foreach (var application in applicationList)
                {
                  // The app that reported the error is skipped; every other record is flagged and
                  // handed to ResolvePath.
                  if (application.Id != appId)
                  {
                    rootQuery.TraceEvent(TraceEventType.Information, 0, "FlagError: send garbage collection request for app with ID \"{0}\"", new object[] { application.Id });

                    application.GarbageCollectionRequested = true;
                    ClientScope.UnregisterClient.ResolvePath(application.Id);
                  }
                }
              }
              else
              {
                rootQuery.TraceEvent(TraceEventType.Error, 0, "FlagError: no applications found.");
              }
            }
            catch (Exception exception)
            {
              rootQuery.TraceEvent(TraceEventType.Error, 0, "Failed to ask apps to perform GC2 because {0}", new object[] { exception });
            }
            finally
            {
              ThreadManager.ClearDebugName();
            }
          });
        }
      }
      catch (Exception ex2)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "FlagError: Encountered exception: {0}", new object[] { ex2 });
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Stores the app's start percent, updates bitness unless Unknown, then publishes the total
    /// three ways: managerCache, TotalStartupProgress to every channel, and per-app detailed
    /// progress.
    /// </summary>
    internal void ClearEditor(string syncObject, TeltanexSite nameEnabled, int sessionList)
    {
      var commandEditor = LoadCondition(syncObject);
      commandEditor.PercentStarted = sessionList;

      rootQuery.TraceEvent(TraceEventType.Information, 0, $"Application {syncObject} reports {sessionList}% started{(commandEditor.IncludeInProgress ? "" : " (but is excluded from progress)")}");

      if (nameEnabled != TeltanexSite.Unknown)
      {
        commandEditor.ProcessBitness = nameEnabled;
      }

      // Apps excluded from progress still have their percent stored and appear in detailed
      // progress, but they do not count in the average.
      var list = ShowDockingPane().Where(editor => editor.IncludeInProgress).ToList();
      // Integer division truncates: included apps at 100, 50 and 51 give 201 / 3 = 67.
      var num = list.Sum(editor => editor.PercentStarted) / list.Count;

      // The event is raised only for a report from an included app, but the broadcast after it
      // runs for every report.
      if (managerCache != null && commandEditor.IncludeInProgress)
      {
        managerCache(num);
      }

      ViewAction(num);

      ProcessProject();
    }

    /// <summary>
    /// Sends the total to every registered channel. A failing client is logged and skipped, and the
    /// lock is held across the calls, so CloseView and UncheckPane wait until the broadcast ends.
    /// </summary>
    private void ViewAction(int syncObject)
    {
      lock (sessionList)
      {
        foreach (KeyValuePair<string, ISystemStartSequencerCallback> item in sessionList)
        {
          try
          {
            item.Value.TotalStartupProgress(syncObject);
          }
          catch (Exception ex)
          {
            rootQuery.TraceEvent(TraceEventType.Error, 0, $"SendTotalStartupProgress: failed to call TotalStartupProgress for callback ID {item.Key} because {ex}");
          }
        }
      }
    }

    /// <summary>
    /// Has event-handler shape and only moves FindBitmap onto a pool thread so the raiser is not
    /// held up by client calls.
    /// </summary>
    public void IncreaseClient(object syncObject, EventArgs nameEnabled)
    {
      Task.Run(() =>
      {
        FindBitmap();
      });
    }

    /// <summary>
    /// Builds a status map for every app, then sends it to every channel. The two locks are taken
    /// one after the other, never nested. Does nothing in stopping mode.
    /// </summary>
    private void ProcessProject()
    {
      if (previousHandler)
      {
        return;
      }

      try
      {
        Dictionary<string, Progress> dictionary;

        lock (nameEnabled)
        {
          dictionary = new Dictionary<string, Progress>(nameEnabled.Count);

          foreach (var item in nameEnabled)
          {
            // If SaveAspect(id) is true the app is Complete at exactly 100% and Starting below
            // that; if false it is Closing when BuildPackage(id) is true and Closed otherwise.
            var progressStatus = (ClientScope.UnregisterClient.SaveAspect(item.Value.Id) ? ((item.Value.PercentStarted == 100) ? ProgressStatus.Complete : ProgressStatus.Starting) : ((!ClientScope.UnregisterClient.BuildPackage(item.Value.Id)) ? ProgressStatus.Closed : ProgressStatus.Closing));
            // Starting and Complete report the start percent; Closing and Closed report the close
            // percent, so an app at 100% started that goes Closing shows its close percent
            // instead.
            var value = new Progress(progressStatus, (progressStatus != ProgressStatus.Starting && progressStatus != ProgressStatus.Complete) ? item.Value.PercentClosed : item.Value.PercentStarted);
            dictionary.Add(item.Key, value);
          }
        }

        lock (sessionList)
        {
          foreach (KeyValuePair<string, ISystemStartSequencerCallback> item2 in sessionList)
          {
            try
            {
              item2.Value.DetailedProgress(new DetailedProgressEventArgs(dictionary));
            }
            catch (Exception ex)
            {
              rootQuery.TraceEvent(TraceEventType.Error, 0,  $"SendDetailedProgress: failed to call DetailedProgress for callback ID {item2.Key} because {ex}");
            }
          }
        }
      }
      catch (Exception ex2)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, $"SendDetailedProgress: Encountered exception {ex2}");
      }
    }

    /// <summary>
    /// Runs on the close chain. PercentClosed only rises: stored 60 and report 40 leaves 60 with a
    /// warning, while an equal value is accepted.
    /// </summary>
    private void EditDomain(string syncObject, int nameEnabled)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.CloseProgressAsync");

        rootQuery.TraceEvent(TraceEventType.Information, 0, "Application {0} reports {1}% closed", new object[] { syncObject, nameEnabled });

        CloseView(syncObject);

        var key = LoadCondition(syncObject);

        if (nameEnabled >= key.PercentClosed)
        {
          key.PercentClosed = nameEnabled;
        }
        else
        {
          rootQuery.TraceEvent(TraceEventType.Warning, 0, "Application {0} sent progress which was less than before.", new object[] { syncObject });
        }

        // In stopping mode close reports feed the close events; before that they only refresh the
        // detailed view.
        if (previousHandler)
        {
          var all = ShowDockingPane().Where(editor => editor.IncludeInProgress).ToList();
          // Averages close percent over included apps with truncation: 100 and 45 give 145 / 2 =
          // 72.
          var num = all.Sum(editor => editor.PercentClosed) / all.Count;

          if (generatorMap != null && key.IncludeInProgress)
          {
            generatorMap(num);
          }

          if (urlLength != null)
          {
            urlLength(num);
          }
        }
        else
        {
          ProcessProject();
        }
      }
      catch (Exception ex)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, $"CloseProgressAsync: Got exception: {ex}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Queues the close report on its own chain and returns. The order and failure rules match
    /// StartProgress, but this chain is separate from the start chain.
    /// </summary>
    public void CloseProgress(string appId, bool is64BitProcess, int percent)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.CloseProgress");

        rootQuery.TraceEvent(TraceEventType.Verbose, 0, $"Got close progress of {percent}% from \"{appId}\"");

        CloseView(appId);

        lock (rootUri)
        {
          if (timerEnabled == null)
          {
            timerEnabled = Task.Run(() => EditDomain(appId, percent));
          }
          else
          {
            timerEnabled = timerEnabled.ContinueWith(_ => EditDomain(appId, percent), TaskScheduler.Default);
          }
        }
      }
      catch (Exception ex)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "CloseProgress: Encountered exception: {0}", new object[] { ex });
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Reads the stored close percent without creating a record; an unknown ID is logged and reads
    /// as 0.
    /// </summary>
    public int LoadXmlFile(string syncObject)
    {
      var editor = AllocateIcon(syncObject);

      if (editor != null)
      {
        return editor.PercentClosed;
      }

      rootQuery.TraceEvent(TraceEventType.Error, 0, "GetCloseProgress: ASked about close progress for app with ID \"{0}\" which can't be found.", new object[] { syncObject });
      return 0;
    }

    /// <summary>
    /// Stores the endpoint on the app's record, creating the record if needed. ReplaceVector will
    /// include it from then on.
    /// </summary>
    public void InformLocalInformationEndpoint(string appId, string localInformationEndpoint)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.InformLocalInformationEndpoint");

        rootQuery.TraceEvent(TraceEventType.Information, 0, $"Application {appId} informs local information endpoint \"{localInformationEndpoint}\"");

        CloseView(appId);
        LoadCondition(appId).LocalInformationEndpoint = localInformationEndpoint;
      }
      catch (Exception ex)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "InformLocalInformationEndpoint: Failed with: {0}", new object[] { ex });
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Collects each record's non-blank endpoint and then firstOptions if that is non-blank.
    /// Records with "a", "" and null plus firstOptions "x" give ["a", "x"]; duplicates are kept.
    /// </summary>
    private List<string> ReplaceVector()
    {
      List<string> list =
        ShowDockingPane().Where((CommandEditor syncObject) =>
            !string.IsNullOrWhiteSpace(syncObject.LocalInformationEndpoint)).Select(syncObject => syncObject.LocalInformationEndpoint)
          .ToList();

      if (!string.IsNullOrWhiteSpace(firstOptions))
      {
        list.Add(firstOptions);
      }

      return list;
    }

    /// <summary>
    /// Ignored in stopping mode. The endpoint list is built on the service thread and sent from a
    /// pool thread; nothing is sent when the list is empty.
    /// </summary>
    public void RequestLocalEndpoints(string appId)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestLocalEndpoints");

        if (!previousHandler)
        {
          CloseView(appId);

          List<string> endpoints = ReplaceVector();

          if (endpoints.Any())
          {
            Task.Run(() =>
            {
              try
              {
                ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestLocalEndpoints");

                ISystemStartSequencerCallback callback;
                lock (sessionList)
                {
                  sessionList.TryGetValue(appId, out callback);
                }

                if (callback != null)
                {
                  // The channel is looked up on the pool thread, so a channel replaced meanwhile
                  // by CloseView is the one used.
                  callback.InformLocalEndpoints(endpoints);
                }
                else
                {
                  rootQuery.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: failed to find app with App ID \"{0}\"", new object[] { appId });
                }
              }
              catch (Exception ex)
              {
                rootQuery.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: Failed calling client: {0}", new object[] { ex });
              }
              finally
              {
                ThreadManager.ClearDebugName();
              }
            });
          }
        }
      }
      catch (Exception ex)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: Failed with: {0}", new object[] { ex });
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Answers each DeliverLocalEndpoints event with the current list, on whatever thread raises
    /// the event.
    /// </summary>
    private void ChangeProcess(object syncObject, EventArgs nameEnabled)
    {
      NetworkDatabase.Instance.InformLocalEndpoints(ReplaceVector());
    }

    /// <summary>
    /// Takes effect on the next ReplaceVector call; a null or blank value means no extra endpoint
    /// is appended.
    /// </summary>
    public void DisableView(string syncObject)
    {
      firstOptions = syncObject;
    }

    /// <summary>
    /// Does nothing unless ProcessUtil reports a console or the pretend flag is set. It then flags
    /// an already-known app and passes its ID to ResolvePath; unknown IDs are logged and no record
    /// is created.
    /// </summary>
    public virtual void RequestFullMemoryDump(string appId)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestFullMemoryDump");

        if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
        {
          rootQuery.TraceEvent(TraceEventType.Information, 0, "RequestFullMemoryDump: Full memory dump request for app with ID \"{0}\" ignored as not on a console.", new object[] { appId });
          return;
        }

        var editor = AllocateIcon(appId);

        if (editor != null)
        {
          rootQuery.TraceEvent(TraceEventType.Information, 0, "RequestFullMemoryDump: Full memory dump request for app with ID \"{0}\" received.", new object[] { appId });
          editor.FullMemoryDumpRequested = true;
          ClientScope.UnregisterClient.ResolvePath(appId);
        }
        else
        {
          rootQuery.TraceEvent(TraceEventType.Error, 0, "RequestFullMemoryDump: no application with ID \"{0}\" was found.", new object[] { appId });
        }
      }
      catch (Exception ex)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "RequestFullMemoryDump: Encountered exception: {0}", new object[] { ex });
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Same gate and steps as RequestFullMemoryDump, setting GcDumpRequested instead.
    /// </summary>
    public virtual void RequestGcDump(string appId)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestGcDump");

        if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
        {
          rootQuery.TraceEvent(TraceEventType.Information, 0, "RequestGcDump: GC dump request for app with ID \"{0}\" ignored as not on a console.", new object[] { appId });
          return;
        }

        var commandEditor = AllocateIcon(appId);

        if (commandEditor != null)
        {
          rootQuery.TraceEvent(TraceEventType.Information, 0, "RequestGcDump: GC dump request for app with ID \"{0}\" received.", new object[] { appId });
          commandEditor.GcDumpRequested = true;
          ClientScope.UnregisterClient.ResolvePath(appId);
        }
        else
        {
          rootQuery.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: no application with ID \"{0}\" was found.", new object[] { appId });
        }
      }
      catch (Exception ex)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: Encountered exception: {0}", new object[] { ex });
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

      /// <summary>
      /// Synchronous per-app stack dump, called from the background pass in UnregisterPartition.
      /// </summary>
      private void BuildForm(string syncObject)
    {
      IncreaseBitmap(syncObject);
    }

    /// <summary>
    /// Returns at once; UnregisterPartition does the dumps on a pool thread.
    /// </summary>
    public virtual void RequestCompleteStackDump()
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestCompleteStackDump");

        Task.Run(() => UnregisterPartition());
      }
      catch (Exception ex)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "RequestCompleteStackDump: Encountered exception: {0}", new object[] { ex });
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// isRemote is only logged; the exit itself runs on a pool thread through PublishServer.
    /// </summary>
    public void RequestExit(bool isRemote)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestExit");

        rootQuery.TraceEvent(TraceEventType.Information, 0, "RequestExit: isRemote {0}", new object[] { isRemote });

        Task.Run(() => PublishServer());
      }
      catch (Exception ex)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "RequestExit: Encountered exception: {0}", new object[] { ex });
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }

    }

    /// <summary>
    /// Same as RequestExit, except the event argument asks for shutdown after the exit.
    /// </summary>
    public void RequestExitAndShutdown(bool isRemote)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestExitAndShutdown");

        rootQuery.TraceEvent(TraceEventType.Information, 0, "RequestExitAndShutdown: isRemote {0}", new object[] { isRemote });

        Task.Run(() => LoadActivator());
      }
      catch (Exception ex)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "RequestExitAndShutdown: Encountered exception: {0}", new object[] { ex });
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Unlike the dump requests there is no console check; only a known app is flagged and passed
    /// to ResolvePath.
    /// </summary>
    public void RequestRestart(string appIdToRestart, string reason)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestRestart");

        var key = AllocateIcon(appIdToRestart);

        if (key != null)
        {
          rootQuery.TraceEvent(TraceEventType.Information, 0, "RequestRestart: restart request for app with ID \"{0}\" Reason \"{1}\" received.", new object[] { appIdToRestart, reason });
          key.RestartRequested = true;
          ClientScope.UnregisterClient.ResolvePath(appIdToRestart);
        }
        else
        {
          rootQuery.TraceEvent(TraceEventType.Error, 0, "RequestRestart: no application with ID \"{0}\" was found.", new object[] { appIdToRestart });
        }
      }
      catch (Exception ex)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "RequestRestart: Encountered exception: {0}", new object[] { ex });
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Forwards to the static object on a pool thread and does nothing when none has been set.
    /// </summary>
    public void AddConnectedRemoteClient(string ipAddress, int slot)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.AddConnectedRemoteClient");

        Task.Run(() =>
        {
          try
          {
            ThreadManager.AddAndSetDebugName("SystemStartSequencer.AddConnectedRemoteClient");

            reasonInitialized?.AddRemoteClientIpAddressAndSlot(ipAddress, slot);
          }
          catch (Exception exception)
          {
            rootQuery.TraceEvent(TraceEventType.Error, 0, $"AddConnectedRemoteClient: Encountered exception {exception}");
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        });
      }
      catch (Exception ex)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "AddConnectedClient: Encountered exception: {0}", new object[] { ex });
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Same pattern as AddConnectedRemoteClient, removing the address.
    /// </summary>
    public void RemoveConnectedRemoteClient(string ipAddress)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RemoveConnectedRemoteClient");

        Task.Run(() =>
        {
          try
          {
            ThreadManager.AddAndSetDebugName("SystemStartSequencer.RemoveConnectedRemoteClient");

            reasonInitialized?.RemoveRemoteClientIpAddress(ipAddress);
          }
          catch (Exception exception)
          {
            rootQuery.TraceEvent(TraceEventType.Error, 0, $"RemoveConnectedRemoteClient: Encountered exception {exception}");
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        });
      }
      catch (Exception ex)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "RemoveConnectedClient: Encountered exception: {0}", new object[] { ex });
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Only the caller's channel is refreshed; the target is addressed by ID through
    /// ClientScope.UnregisterClient on a pool thread.
    /// </summary>
    public void ModifyAppCommandLineArg(string callingAppId, string targetedAppId, string commandLineArg,
      CommandLineArgAction commandLineArgAction)
    {
      try
      {
        rootQuery.TraceEvent(TraceEventType.Information, 0,
          "ModifyAppCommandLineArg: Request app '" + targetedAppId + "' take the action '" +
          commandLineArgAction + "' on its command line arg '" + commandLineArg + "'");

        ThreadManager.AddAndSetDebugName("SystemStartSequencer.ModifyAppCommandLineArg");

        CloseView(callingAppId);

        Task.Run(() =>
        {
          try
          {
            ThreadManager.AddAndSetDebugName("SystemStartSequencer.ModifyAppCommandLineArg");

            ClientScope.UnregisterClient.ResolveSolution(targetedAppId, commandLineArg, commandLineArgAction);
          }
          catch (Exception exception)
          {
            rootQuery.TraceEvent(TraceEventType.Error, 0,
              $"{"ModifyAppCommandLineArg"}: Background thread failed because {exception}");
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        });
      }
      catch (Exception exception)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, $"{"ModifyAppCommandLineArg"}: Failed because {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Calls the target app back on a pool thread. A failed call or a missing channel is logged at
    /// Information level, not Error.
    /// </summary>
    public void ResetWindowAttributes(string callingAppId, string targetedAppId)
    {
      try
      {
        rootQuery.TraceEvent(TraceEventType.Information, 0,
          "ResetWindowAttributes: " + callingAppId + " requests that app " + targetedAppId + " reset it's window attributes.");

        ThreadManager.AddAndSetDebugName("SystemStartSequencer.ResetWindowAttributes");

        CloseView(callingAppId);

        Task.Run(() =>
        {
          try
          {
            ThreadManager.AddAndSetDebugName("SystemStartSequencer.ResetWindowAttributes");

            ISystemStartSequencerCallback systemStartSequencerCallback;

            lock (sessionList)
            {
              sessionList.TryGetValue(targetedAppId, out systemStartSequencerCallback);
            }

            if (systemStartSequencerCallback != null)
            {
              try
              {
                systemStartSequencerCallback.ResetWindowAttributes();
              }
              catch (Exception exception)
              {
                rootQuery.TraceEvent(TraceEventType.Information, 0,
                  $"{"ResetWindowAttributes"}: Failed to call {"ResetWindowAttributes"} because {exception}");
              }
            }
            else
            {
              rootQuery.TraceEvent(TraceEventType.Information, 0,
                "ResetWindowAttributes: Failed to find app with App ID " + targetedAppId + " ");
            }
          }
          catch (Exception exception)
          {
            rootQuery.TraceEvent(TraceEventType.Error, 0,
              $"{"ResetWindowAttributes"}: Background thread failed because {exception}");
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        });
      }
      catch (Exception exception)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, $"{"ResetWindowAttributes"}: Failed because {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }


    /// <summary>
    /// An app's own report of dump state, which is how the StackDumping flag set by IncreaseBitmap
    /// is cleared to end a DetachVector wait. Unknown IDs are ignored and no channel is refreshed.
    /// </summary>
    public void InformStackDumping(string callingAppId, bool dumping)
    {
      try
      {
        rootQuery.TraceEvent(TraceEventType.Information, 0,
          $"InformStackDumping: App{callingAppId} indicates dumping {dumping}.");

        ThreadManager.AddAndSetDebugName("SystemStartSequencer.InformStackDumping");

        Task.Run(() =>
        {
          try
          {
            ThreadManager.AddAndSetDebugName("SystemStartSequencer.InformStackDumping");

            var editor = AllocateIcon(callingAppId);

            if (editor != null)
            {
              editor.StackDumping = dumping;
            }
          }
          catch (Exception exception)
          {
            rootQuery.TraceEvent(TraceEventType.Error, 0,
              $"{"InformStackDumping"}: Background thread failed because {exception}");
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        });
      }
      catch (Exception exception)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, $"InformStackDumping: Failed because {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Refreshes the caller's channel, then hands the target ID and launch arguments to
    /// BatchBuildFile on a pool thread and returns.
    /// </summary>
    public void StartApp(string callingAppId, string appIdToStart, List<CommandLineArgAndActionPair> launchArgs)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.StartApp");

        rootQuery.TraceEvent(TraceEventType.Information, 0, "StartApp: " + callingAppId + " requests that app " + appIdToStart + " starts.");

        ThreadManager.Add(null);

        CloseView(callingAppId);

        Task.Run(() =>
        {
          try
          {
            ThreadManager.AddAndSetDebugName("SystemStartSequencer.StartApp");

            ClientScope.UnregisterClient.BatchBuildFile(appIdToStart, launchArgs);
          }
          catch (Exception exception)
          {
            rootQuery.TraceEvent(TraceEventType.Error, 0, $"{"StartApp"}: Background thread failed because {exception}");
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        });
      }
      catch (Exception exception)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, $"{"StartApp"}: Failed because {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Same shape as StartApp, passing the target ID to BatchBuildAssembly.
    /// </summary>
    public void StopApp(string callingAppId, string appIdToStop)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.StopApp");

        rootQuery.TraceEvent(TraceEventType.Information, 0, "StopApp: " + callingAppId + " requests that " + appIdToStop + " stops.");

        ThreadManager.Add(null);

        CloseView(callingAppId);

        Task.Run(() =>
        {
          try
          {
            ThreadManager.AddAndSetDebugName("SystemStartSequencer.StopApp");

            ClientScope.UnregisterClient.BatchBuildAssembly(appIdToStop);
          }
          catch (Exception exception)
          {
            rootQuery.TraceEvent(TraceEventType.Error, 0, $"{"StopApp"}: Background thread failed because {exception}");
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        });
      }
      catch (Exception exception)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, $"{"StopApp"}: Failed because {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Looks up the target's channel on a pool thread and calls BringToFront; a missing channel or
    /// failed call is logged.
    /// </summary>
    public void BringAppToFront(string callingAppId, string appIdToBringToFront)
    {
      try
      {
        rootQuery.TraceEvent(TraceEventType.Information, 0, "BringAppToFront: " + callingAppId + " requests that " + appIdToBringToFront + " is brought to front.");

        ThreadManager.AddAndSetDebugName("SystemStartSequencer.BringAppToFront");

        CloseView(callingAppId);

        Task.Run(() =>
        {
          try
          {
            ThreadManager.AddAndSetDebugName("SystemStartSequencer.BringAppToFront");

            ISystemStartSequencerCallback callback;
            lock (sessionList)
            {
              sessionList.TryGetValue(appIdToBringToFront, out callback);
            }

            if (callback != null)
            {
              try
              {
                callback.BringToFront();
              }
              catch (Exception exception)
              {
                rootQuery.TraceEvent(TraceEventType.Error, 0, $"BringAppToFront: failed to call BeginClose because {exception}");
              }
            }
            else
            {
              rootQuery.TraceEvent(TraceEventType.Error, 0, "BringAppToFront: failed to find app with App ID \"{0}\"", new object[] { appIdToBringToFront });
            }
          }
          catch (Exception exception)
          {
            rootQuery.TraceEvent(TraceEventType.Error, 0, $"BringAppToFrontTask: Failed because {exception}");
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        });
      }
      catch (Exception exception)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, $"{"BringAppToFront"}: Failed because {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Because the record is created here, an app that asks for its configuration is enrolled in
    /// progress before it sends any ping.
    /// </summary>
    public AspectDesigner SelectTeltanex(string syncObject)
    {
      // Configurations can be requested more than once, so we won't throw an error if the app has already been added
      return LoadCondition(syncObject);
    }

    /// <summary>
    /// Copies the records under the lock so callers can loop over them, and make client calls,
    /// without holding it; records added later are not in the copy.
    /// </summary>
    private List<CommandEditor> ShowDockingPane()
    {
      List<CommandEditor> list = new List<CommandEditor>();

      lock (nameEnabled)
      {
        list.AddRange(nameEnabled.Values);
      }
      return list;
    }

    /// <summary>
    /// Calls ChangeVector on every record in a snapshot.
    /// </summary>
    public void ResolvePath()
    {
      foreach (var item in ShowDockingPane())
      {
        item.ChangeVector();
      }
    }

    /// <summary>
    /// Calls LoadCondition on every record in a snapshot.
    /// </summary>
    public void BatchBuildFile()
    {
      foreach (var item in ShowDockingPane())
      {
        item.LoadCondition();
      }
    }

    /// <summary>
    /// Calls Close on the app's channel and then drops the channel even if Close threw. The app's
    /// record is kept, so it still counts in the averages.
    /// </summary>
    public void ResolveSolution(string syncObject)
    {
      ISystemStartSequencerCallback callback;
      lock (sessionList)
      {
        sessionList.TryGetValue(syncObject, out callback);
      }

      if (callback != null)
      {
        try
        {
          callback.Close();
        }
        catch (Exception ex)
        {
          rootQuery.TraceEvent(TraceEventType.Error, 0, $"NotifyClose: failed to call Close because {ex}");
        }

        UncheckPane(syncObject);
      }
      else
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "NotifyClose: failed to find app with App ID {0}", new object[] { syncObject });
      }
    }

    /// <summary>
    /// Calls BeginClose on the app's channel; unlike ResolveSolution the channel stays registered.
    /// </summary>
    public void BatchBuildAssembly(string syncObject)
    {
      ISystemStartSequencerCallback callback;
      lock (sessionList)
      {
        sessionList.TryGetValue(syncObject, out callback);
      }

      if (callback != null)
      {
        try
        {
          callback.BeginClose();
        }
        catch (Exception ex)
        {
          rootQuery.TraceEvent(TraceEventType.Error, 0, $"NotifyBeginClose: failed to call BeginClose because {ex}");
        }
      }
      else
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "NotifyBeginClose: failed to find app with App ID \"{0}\"", new object[] { syncObject });
      }
    }

    /// <summary>
    /// Sends a test reply carrying the app's own ID; reached from the "Reply" console command.
    /// </summary>
    private void SaveAspect(string syncObject)
    {
      ISystemStartSequencerCallback callback;
      lock (sessionList)
      {
        sessionList.TryGetValue(syncObject, out callback);
      }

      if (callback != null)
      {
        try
        {
          callback.Reply(syncObject);
        }
        catch (Exception ex)
        {
          rootQuery.TraceEvent(TraceEventType.Error, 0, $"SendReply: failed to call BeginClose because {ex}");
        }
      }
      else
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, "SendReply: failed to find app with App ID \"" + syncObject + "\"");
      }
    }

    /// <summary>
    /// FindOrAddLevel reuses a "StartSequencer" level if one exists. The new sublevel holds four
    /// commands, and "Dump" and "Reply" require an appid argument.
    /// </summary>
    private void BuildPackage()
    {
      CmdLevel subLevel = Singleton<Interp>.Instance.FindOrAddLevel("StartSequencer");

      CmdLevel cmdLevel = new CmdLevel("SystemStartSequencer", "System Start Sequencer Commands");
      subLevel.AddCmd(cmdLevel);

      cmdLevel.AddCmd(new Cmd("Callbacks", "List all the App IDs we have callbacks for", CheckRegistry));
      cmdLevel.AddCmd(new Cmd("Metrics", "List the metrics for each App ID", FormatReference));

      cmdLevel.AddCmd(new Cmd("Dump", "<appId> Ask app to dump its stack to its log file", TestQueue,
        new MandatoryArgument("appid", "Application ID", new object[0])
      ));

      cmdLevel.AddCmd(new Cmd("Reply", "<appId> Send a test reply to the client", ToggleTeltanex,
        new MandatoryArgument("appid", "Application ID", new object[0])
      ));
    }

    private void ToggleTeltanex(UserArgumentValues syncObject)
    {
      syncObject.GetValueForArgument("appid", out string text);
      SaveAspect(text);
    }

    /// <summary>
    /// Lists registered channel IDs under the lock, so output may briefly hold up CloseView.
    /// </summary>
    private void CheckRegistry()
    {
      Console.WriteLine("Callbacks available for the following App ID's:");

      lock (sessionList)
      {
        foreach (KeyValuePair<string, ISystemStartSequencerCallback> item in sessionList)
        {
          Console.WriteLine("  App ID {0}", item.Key);
        }
      }
    }

    /// <summary>
    /// Uses each record's own ClearActivity with an indent, not this class's stopping switch, and
    /// writes a blank line after each record.
    /// </summary>
    private void FormatReference()
    {
      foreach (var item in ShowDockingPane())
      {
        item.ClearActivity("  ");
        Console.WriteLine();
      }
    }

    /// <summary>
    /// Console route into the same path as a remote stack-dump request.
    /// </summary>
    private void TestQueue(UserArgumentValues syncObject)
    {
      syncObject.GetValueForArgument("appid", out string text);
      IncreaseBitmap(text);
    }

    /// <summary>
    /// Thread-named wrapper so detailed progress sent for an app-closed notification logs its own
    /// failures.
    /// </summary>
    private void FindBitmap()
    {
      try
      {
        ThreadManager.AddAndSetDebugName("AppClosed - SendDetailedProgress");

        ProcessProject();
      }
      catch (Exception ex)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, $"AppClosed: Got exception {ex}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    private void UnregisterPartition()
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestCompleteStackDump");

        // BuildForm makes a synchronous callback to each app, so it works on a snapshot and the
        // app table stays unlocked while the dump calls run.
        foreach (var item2 in ShowDockingPane())
        {
          // Apps excluded from progress are not asked to dump.
          if (item2.IncludeInProgress)
          {
            BuildForm(item2.Id);
          }
        }

        // Runs after every local app has been asked in turn, and is skipped when no static object
        // is set.
        reasonInitialized?.RequestStackDumpOfOtherSystemStartSequencers();
      }
      catch (Exception ex2)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, $"RequestCompleteStackDump: Background thread encountered an exception {ex2}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Pool-thread body of RequestExit: raises the exit event asking for no shutdown.
    /// </summary>
    private void PublishServer()
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestExit");

        SaveStateAndExit(false);
      }
      catch (Exception exception)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, $"RequestExit: exception: {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Pool-thread body of RequestExitAndShutdown: raises the exit event asking for shutdown.
    /// </summary>
    private void LoadActivator()
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestExitAndShutdown");

        SaveStateAndExit(true);
      }
      catch (Exception exception)
      {
        rootQuery.TraceEvent(TraceEventType.Error, 0, $"RequestExitAndShutdown: exception: {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Event arguments for managerPosition; the flag is fixed at construction and read through
    /// ShutdownAfterExit.
    /// </summary>
    public class TextFileAttribute : EventArgs
    {
      private readonly bool syncObject;

      public TextFileAttribute(bool syncObject)
      {
        this.syncObject = syncObject;
      }

      public bool ShutdownAfterExit => syncObject;
    }

    /// <summary>
    /// Signature of the urlLength event, which receives the average close percent.
    /// </summary>
    public delegate void Condition(int closePercent);
  }
}
