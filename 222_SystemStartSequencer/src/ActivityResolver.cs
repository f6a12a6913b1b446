/*
 * Runs a single-instance WCF service through which applications and GUIs register callback
 * channels, report start and close progress, and ask for dumps, restarts, exits and changes to
 * other applications. Each application ID gets a lazily created BookmarkManager record in urlList
 * and a callback channel in logSet, and most handlers look up or create both, then hand the slow
 * work to a thread-pool task. Start reports and close reports each go through their own task
 * chain, so each kind is processed one at a time in the order it arrived. Overall progress is the
 * integer mean of the records flagged IncludeInProgress, and it is sent to every registered
 * callback and raised through the events. FreeStream switches the service into its stopping mode,
 * which changes how later progress reports are handled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
  /// <summary> The class managing the activity </summary>
  [ServiceBehavior(UseSynchronizationContext = false, InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
  public abstract class ActivityResolver : ISystemStartSequencer
  {
    public const int activeKeywords = 30000;

    /// <summary>
    /// Handler type for parentGenerator; closePercent is the integer mean close percentage of the
    /// included apps, computed in ResolvePlugin.
    /// </summary>
    public delegate void PartitionQueue(int closePercent);

    /// <summary>
    /// Raised from CheckDirectory with the integer mean start percentage, and only when the app
    /// that sent the report is included in progress.
    /// </summary>
    public event TeltanexList ContextTable;

    /// <summary>Event that is raised to indicate overall close progress</summary>
    public event TeltanexList MacroTable;

    /// <summary>Event that is raised to indicate overall close progress that also includes the shutdown sequencers</summary>
    public event PartitionQueue parentGenerator;

    /// <summary>Event that is raised when an exit is requested</summary>
    public event EventHandler<ResourceQueue> sessionMap;

    /// <summary>
    /// Event data for sessionMap; DisposeAction creates it and sets ShutdownAfterExit to false for
    /// a plain exit request and true for exit and shutdown.
    /// </summary>
    public class ResourceQueue : EventArgs
    {
      private readonly bool shutdownAfterExit;

      public ResourceQueue(bool shutdown)
      {
        shutdownAfterExit = shutdown;
      }

      public bool ShutdownAfterExit => shutdownAfterExit;
    }

    #region Private Members

    /// <summary>
    /// With no subscribers the null-conditional call does nothing. This runs on a pool thread from
    /// NavigateEmulator or JoinTreeNode, so handlers never run inside the WCF call that asked for
    /// the exit.
    /// </summary>
    private void DisposeAction(bool shutdown)
    {
      sessionMap?.Invoke(this, new ResourceQueue(shutdown));
    }

    /// <summary>
    /// Per-app records keyed by application ID, created by CheckTemplate and locked on the
    /// dictionary itself. No method here removes an entry, so an app keeps its record after its
    /// callback is dropped.
    /// </summary>
    private readonly Dictionary<string, BookmarkManager> urlList = new Dictionary<string, BookmarkManager>();

    /// <summary>
    /// The latest callback channel for each application ID, locked on the dictionary itself.
    /// FindContext and CopyActivity keep this lock while they call remote clients, so a slow client
    /// delays every other user of logSet.
    /// </summary>
    private readonly Dictionary<string, ISystemStartSequencerCallback> logSet = new Dictionary<string, ISystemStartSequencerCallback>();

    /// <summary>
    /// Static, so every instance writes to the same trace source.
    /// </summary>
    private static readonly SeverityTraceSource lastPropStore = new SeverityTraceSource("SystemStartSequencer", SourceLevels.Information);

    /// <summary>
    /// Lock object for reading and replacing currentUserData, the start progress chain.
    /// </summary>
    private readonly object nodeList = new object();

    /// <summary>
    /// Lock object for reading and replacing rootTimer, the close progress chain.
    /// </summary>
    private readonly object currentReason = new object();

    /// <summary>
    /// Set by FreeStream and never cleared here. While it is set, start reports are dropped,
    /// detailed progress is not sent, close reports go to the events instead, and local endpoint
    /// requests are ignored.
    /// </summary>
    private bool pathDisposed;

    /// <summary>
    /// Extra endpoint that FreePackage adds at the end of the endpoint list when it isn't blank. It
    /// is set by the constructor and by RebuildTextFile.
    /// </summary>
    private string optionsEnabled;

    private static SystemStartSequencerPelberia cancelMap;

    /// <summary>
    /// Tail of the start progress chain. Each new report is appended to it, so it always holds the
    /// most recently queued task.
    /// </summary>
    private Task currentUserData;

    /// <summary>
    /// Tail of the close progress chain. It works like currentUserData but is separate, so close
    /// reports never wait behind start reports.
    /// </summary>
    private Task rootTimer;
    #endregion Private Members
    /// <summary>
    /// cancelMap is static, so creating a second instance replaces the pelberia used by every
    /// instance.
    /// </summary>
    protected ActivityResolver(SystemStartSequencerPelberia SystemStartSequencerPelberia, string optionsEnabled)
    {
      this.optionsEnabled = optionsEnabled;

      // This assignment replaces the shared static field that AddConnectedRemoteClient,
      // RemoveConnectedRemoteClient and InsertControl read.
      cancelMap = SystemStartSequencerPelberia;

      // The handler is attached before discovery starts, so any DeliverLocalEndpoints raised once
      // discovery is running reaches ConnectLine.
      NetworkDatabase.Instance.DeliverLocalEndpoints += ConnectLine;

      NetworkDatabase.Instance.StartLocalDiscovery();

      // Add commands
      ReplaceXmlFile();
    }

    /// <summary>
    /// Puts the service into stopping mode by setting pathDisposed. The change cannot be undone
    /// within this class.
    /// </summary>
    public void FreeStream()
    {
      pathDisposed = true;
    }

    /// <summary> Ask App to dump stack. </summary>
    public void DeleteBuilder(string appId)
    {
      // Gets the channel under the logSet lock and releases the lock before the remote call, so a
      // slow client does not block other users of logSet.
      lastPropStore.TraceEvent(TraceEventType.Information, 0, "AskAppToDumpStack: App '{0}' Dumping Stack info.", appId);

      ISystemStartSequencerCallback callbackChannel;
      lock (logSet)
      {
        logSet.TryGetValue(appId, out callbackChannel);
      }

      // ExitQueue does not create a record, so an unknown ID leaves urlList unchanged.
      BookmarkManager bookmarkManager = ExitQueue(appId);

      if (callbackChannel != null)
      {
        try
        {
          if (bookmarkManager != null)
          {
            // StackDumping is raised before the call so that DeleteResource has something to wait
            // on. The app's own InformStackDumping call later clears it.
            bookmarkManager.StackDumping = true;
          }
          callbackChannel.PrintStacktraceToLogfile();
        }
        catch (Exception exception)
        {
          lastPropStore.TraceEvent(TraceEventType.Error, 0, $"AskAppToDumpStack: failed to call PrintStacktraceToLogfile because {exception}");

          if (bookmarkManager != null)
          {
            // If the call throws, the flag is cleared again so that DeleteResource returns at once
            // instead of waiting out its whole timeout.
            bookmarkManager.StackDumping = false;
          }
        }
      }
      else
      {
        // An unknown ID only logs an error, and no StackDumping flag is changed.
        lastPropStore.TraceEvent(TraceEventType.Error, 0, "AskAppToDumpStack: failed to find app with App ID {0}", appId);
      }
    }

    /// <summary> Called after DumpStackRequested to wait for App to finish dumping </summary>
    public void DeleteResource(string appId, int timeoutMs)
    {
      // An unknown ID returns at once.
      BookmarkManager bookmarkManager = ExitQueue(appId);

      if (bookmarkManager != null)
      {
        int started = Environment.TickCount;

        // Polls every 100 ms until InformStackDumping or a failed DeleteBuilder call clears
        // StackDumping, or until the timeout passes. For example, timeoutMs 1000 allows about ten
        // sleeps. A timeout of zero or less skips the loop.
        while (bookmarkManager.StackDumping && Environment.TickCount - started < timeoutMs)
        {
          Thread.Sleep(100);
        }
      }
    }

    /// <summary> Ask App to perform GC. </summary>
    public void ConnectPath(string appId)
    {
      // Uses the same lookup pattern as DeleteBuilder, but it sets no flag on the record and so
      // gives nothing to wait on.
      lastPropStore.TraceEvent(TraceEventType.Information, 0, "AskAppToGarbageCollect: App '{0}' Performing Garbage Collect.", appId);

      ISystemStartSequencerCallback callbackChannel;
      lock (logSet)
      {
        logSet.TryGetValue(appId, out callbackChannel);
      }

      if (callbackChannel != null)
      {
        try
        {
          callbackChannel.ForceGarbageCollection();
        }
        catch (Exception exception)
        {
          lastPropStore.TraceEvent(TraceEventType.Error, 0, $"AskAppToGarbageCollect: failed to call ForceGarbageCollection because {exception}");
        }
      }
      else
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, "AskAppToGarbageCollect: failed to find app with App ID {0}", appId);
      }
    }

    /// <summary>
    /// Get-or-create under the urlList lock. Every report handler uses it, so the first report from
    /// an unseen ID creates that app's record, and later reports with the same ID reuse it.
    /// </summary>
    private BookmarkManager CheckTemplate(string appId)
    {
      BookmarkManager app;
      lock (urlList)
      {
        if (!urlList.TryGetValue(appId, out app))
        {
          app = new BookmarkManager(appId);
          urlList.Add(appId, app);
        }
      }
      return app;
    }

    /// <summary>
    /// Lookup only, returning null for an unknown ID. Request handlers use it so that a request
    /// naming an unknown app does not create a record.
    /// </summary>
    private BookmarkManager ExitQueue(string appId)
    {
      BookmarkManager app;
      lock (urlList)
      {
        urlList.TryGetValue(appId, out app);
      }

      return app;
    }

    /// <summary>
    /// Takes the callback channel from the WCF operation that is running. When
    /// OperationContext.Current is null, for example in a console command, nothing is stored.
    /// </summary>
    private void SplitRegistry(string appId)
    {
      lock (logSet)
      {
        if (OperationContext.Current != null)
        {
          ISystemStartSequencerCallback callback = OperationContext.Current.GetCallbackChannel<ISystemStartSequencerCallback>();
          if (callback != null)
          {
            // A new channel for a known ID replaces the old one, so the most recent connection
            // from an app is the one that receives callbacks.
            if (logSet.ContainsKey(appId))
            {
              logSet[appId] = callback;
            }
            else
            {
              logSet.Add(appId, callback);
            }
          }
        }
      }
    }

    /// <summary> Remove the callback reference for this app</summary>
    public void OrderComponent(string appId)
    {
      // Only the channel is removed. The app's record in urlList stays and still appears in
      // detailed progress.
      lock (logSet)
      {
        logSet.Remove(appId);
      }
    }
    // this area is for methods which handle gui and app requests from the perspective of the gui (restart pinged = the method will be called when a restart is requested by the gui)
    // we also need to handle receiving requests from the apps (app restart requested = the method will be called when an app requests a restart)

    /// <summary>Called when an app starts. Communicates with the application to give it our configuration.</summary>
    public void Ping(string appId, bool is64BitProcess)
    {
      try
      {
        // Ping, like most handlers here, logs exceptions and does not throw them back to the WCF
        // caller.
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.Ping");

        // communicate with app
        SplitRegistry(appId);

        BookmarkManager app = CheckTemplate(appId);
        // A 64-bit report maps to x64OrUnknown and any other report maps to x86.
        app.ProcessBitness = is64BitProcess ? PluginAttribute.x64OrUnknown : PluginAttribute.x86;
        app.DeleteBuilder();
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, "Ping: Encountered exception: {0}", exception);
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    public void PingGui(string appId)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.PingGui");

        // The GUI registers its callback like an app does, so it also receives the overall and
        // detailed progress broadcasts.
        SplitRegistry(appId);

        BookmarkManager bookmarkManager = CheckTemplate(appId);
        bookmarkManager.DeleteResource();
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, $"PingGui: Encountered exception: {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary> Called from UI when the App reports its start progress</summary>
    private void RebuildAssembly(string appId, bool is64BitProcess, int percent)
    {
      // Runs on the start progress chain, one report at a time. The record is created before the
      // stopping check, so a report that arrives while stopping still leaves a record behind.
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.StartProgressAsync");
        BookmarkManager app = CheckTemplate(appId);
        if (pathDisposed)
        {
          // SstInitiated stopping...
          lastPropStore.TraceEvent(TraceEventType.Error, 0, "StartProgress: Received start progress of {0}% from {1} whilst stopping!", percent, appId);
          return;
        }

        // Inform the GUI
        CheckDirectory(appId, is64BitProcess ? PluginAttribute.x64OrUnknown : PluginAttribute.x86, percent);
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, $"StartProgressAsync: Encountered exception {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>Called from the application when the application update start progress</summary>
    public void StartProgress(string appId, bool is64BitProcess, int percent)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.StartProgress");
        // The callback is registered on the WCF calling thread, where OperationContext.Current is
        // available, before the work moves to a pool thread.
        SplitRegistry(appId);

        lock (nodeList)
        {
          // Queue up responses so they can spill over to the next
          if (currentUserData == null)
          {
            currentUserData = Task.Run(() => RebuildAssembly(appId, is64BitProcess, percent));
          }
          else
          {
            // ContinueWith without options runs after the previous task finishes whatever its
            // outcome. RebuildAssembly also catches its own exceptions, so one bad report does not
            // stop the later ones.
            currentUserData = currentUserData.ContinueWith(task => RebuildAssembly(appId, is64BitProcess, percent), TaskScheduler.Default);
          }
        }
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, "StartProgress: Encountered exception: {0}", exception);
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    public void FlagError(string appId, string ex)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.FlagError");

        BookmarkManager app = CheckTemplate(appId);
        // Faulted is set before anything else, so the app is marked even if a later step throws.
        app.Faulted = true;

        SplitRegistry(appId);

        lastPropStore.TraceEvent(TraceEventType.Error, 0, "Critical Error in application {0}: {1}", appId, ex);

        // A null ex makes Contains throw after the trace line has been written. The outer catch
        // logs that exception.
        if (ex.Contains("System.OutOfMemoryException"))
        {
          Task.Run(() =>
          {
            try
            {
              ThreadManager.AddAndSetDebugName("SystemStartSequencer.FlagError.GC2");

              List<BookmarkManager> apps = DisconnectFunction();
              if (apps != null)
              {
                foreach (BookmarkManager liveApp in apps)
                {
                  // The app that reported the out-of-memory error is skipped, and every other
                  // recorded app, included in progress or not, is asked to collect.
                  if (liveApp.Id != appId)
                  {
                    lastPropStore.TraceEvent(TraceEventType.Information, 0, "FlagError: send garbage collection request for app with ID \"{0}\"", liveApp.Id);
                    // The flag is set before the DisconnectFunction call, in the same order used
                    // by RequestRestart and the dump requests.
                    liveApp.GarbageCollectionRequested = true;
                    EditorResolver.UnregisterFunction.DisconnectFunction(liveApp.Id);
                  }
                }
              }
              else
              {
                lastPropStore.TraceEvent(TraceEventType.Error, 0, "FlagError: no applications found.");
              }
            }
            catch (Exception exception)
            {
              lastPropStore.TraceEvent(TraceEventType.Error, 0, "Failed to ask apps to perform GC2 because {0}", exception);
            }
            finally
            {
              ThreadManager.ClearDebugName();
            }
          });
        }
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, "FlagError: Encountered exception: {0}", exception);
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Stores the reported start percentage, then updates bitness unless Unknown is passed, which
    /// leaves it as it was. It then computes the overall mean, raises ContextTable, sends the
    /// overall value to each callback and sends detailed progress. Being internal, it can be called
    /// directly with Unknown bitness.
    /// </summary>
    internal void CheckDirectory(string appId, PluginAttribute is64BitProcess, int percent)
    {
      BookmarkManager app = CheckTemplate(appId);
      // The percentage is stored even when the app is excluded from progress. An excluded app then
      // shows in detailed progress but does not change the mean.
      app.PercentStarted = percent;

      lastPropStore.TraceEvent(TraceEventType.Information, 0, "Application {0} reports {1}% started{2}", appId, percent, app.IncludeInProgress ? "" : " (but is excluded from progress)");

      if (is64BitProcess != PluginAttribute.Unknown)
      {
        app.ProcessBitness = is64BitProcess;
      }

      List<BookmarkManager> apps = DisconnectFunction().Where(a => a.IncludeInProgress).ToList();
      // Integer mean of the start percentages. For example, 100, 40 and 0 give 140 / 3 = 46. With
      // no included apps the overall value is 0.
      int startProgress = apps.Count > 0 ? apps.Sum(a => a.PercentStarted) / apps.Count : 0;

      if (ContextTable != null)
      {
        // An excluded app still triggers FindContext and CopyActivity below, and so still causes a
        // broadcast of the unchanged overall value.
        if (app.IncludeInProgress)
        {
          // Only raise events on overall progress when it should be honoured for this app
          ContextTable(startProgress);
        }
      }

      FindContext(startProgress);
      CopyActivity();
    }

    /// <summary> Tell our clients overall progress of starting the system. </summary>
    private void FindContext(int overall)
    {
      // Each channel gets its own try block, so a client that throws is logged and skipped while
      // the rest are still notified. The failing channel stays registered.
      lock (logSet)
      {
        foreach (KeyValuePair<string, ISystemStartSequencerCallback> callbackChannel in logSet)
        {
          try
          {
            callbackChannel.Value.TotalStartupProgress(overall);
          }
          catch (Exception exception)
          {
            lastPropStore.TraceEvent(TraceEventType.Error, 0, $"SendTotalStartupProgress: failed to call TotalStartupProgress for callback ID {callbackChannel.Key} because {exception}");
          }
        }
      }
    }

    /// <summary>
    /// An event handler signature. It hands CopyActivity to a pool thread through EditDatabase, so
    /// the raiser of the event does not wait for the callbacks.
    /// </summary>
    public void RebuildPage(object sender, EventArgs e)
    {
      Task.Run(() => EditDatabase());
    }

    /// <summary> Send progress to clients. </summary>
    private void CopyActivity()
    {
      // If the GUI is being stopped, all Apps will be stopped in a controlled manner (shut down, callbacks removed)
      // If not processed properly this would stop the progress bar going to 100%, so now just send to the callbacks the last values
      if (pathDisposed)
      {
        return;
      }

      try
      {
        // Builds the whole app map first under the urlList lock. The lock is released before the
        // callbacks are called under the logSet lock, so the two locks are never held together
        // here.
        Dictionary<string, Progress> appList;
        lock (urlList)
        {
          appList = new Dictionary<string, Progress>(urlList.Count);
          foreach (KeyValuePair<string, BookmarkManager> app in urlList)
          {
            ProgressStatus status;
            // The status is chosen in order. If DeletePlugin is true, the app is Finished at
            // exactly 100 percent and Running below that. Otherwise, if IncreaseFunction is true,
            // it is Faulted. In any other case it is Zombie.
            if (EditorResolver.UnregisterFunction.DeletePlugin(app.Value.Id))
            {
              status = app.Value.PercentStarted == 100 ? ProgressStatus.Finished : ProgressStatus.Running;
            }
            else if (EditorResolver.UnregisterFunction.IncreaseFunction(app.Value.Id))
            {
              status = ProgressStatus.Faulted;
            }
            else
            {
              status = ProgressStatus.Zombie;
            }

            // Finished and Running entries carry the start percentage and the other statuses carry
            // the close percentage. For example, a Zombie with PercentStarted 100 and
            // PercentClosed 40 is sent as 40.
            Progress progress = new Progress(status, status == ProgressStatus.Finished || status == ProgressStatus.Running ? app.Value.PercentStarted : app.Value.PercentClosed);
            appList.Add(app.Key, progress);
          }
        }

        lock (logSet)
        {
          foreach (KeyValuePair<string, ISystemStartSequencerCallback> callbackChannel in logSet)
          {
            try
            {
              // Each client gets its own event args object, but all of them wrap the same appList
              // dictionary.
              callbackChannel.Value.DetailedProgress(new DetailedProgressEventArgs(appList));
            }
            catch (Exception exception)
            {
              lastPropStore.TraceEvent(TraceEventType.Error, 0, $"SendDetailedProgress: failed to call DetailedProgress for callback ID {callbackChannel.Key} because {exception}");
            }
          }
        }
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, $"SendDetailedProgress: Encountered exception {exception}");
      }
    }

    /// <summary>
    /// This is called by the client to liaise with our App to present their Close progress
    /// to this one.
    /// </summary>
    public void CloseProgress(string appId, bool is64BitProcess, int percent)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.CloseProgress");

        lastPropStore.TraceEvent(TraceEventType.Verbose, 0, $"Got close progress of {percent}% from \"{appId}\"");
        // The callback is registered on the WCF thread, before the report is queued onto the close
        // chain.
        SplitRegistry(appId);

        // Queue tasks up sequentially when shutting down all Sequencers
        lock (currentReason)
        {
          // The close chain works like the start chain in StartProgress, but has its own lock and
          // tail.
          if (rootTimer == null)
          {
            rootTimer = Task.Run(() => ResolvePlugin(appId, percent));
          }
          else
          {
            rootTimer = rootTimer.ContinueWith(task => ResolvePlugin(appId, percent), TaskScheduler.Default);
          }
        }
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, "CloseProgress: Encountered exception: {0}", exception);
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Runs on the close chain. It stores the close percentage, then either raises the close events
    /// while stopping or sends detailed progress otherwise.
    /// </summary>
    private void ResolvePlugin(string appId, int percent)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.CloseProgressAsync");

        lastPropStore.TraceEvent(TraceEventType.Information, 0, "Application {0} reports {1}% closed", appId, percent);

        // This second registration runs on a pool thread. When OperationContext.Current is null
        // there, it has no effect.
        SplitRegistry(appId);

        BookmarkManager app = CheckTemplate(appId);

        // The stated criteria for progress is that it can stand still (important in some SR testing scenarios) but must not regress.
        if (percent >= app.PercentClosed)
        {
          app.PercentClosed = percent;
        }
        else
        {
          lastPropStore.TraceEvent(TraceEventType.Warning, 0, "Application {0} sent progress which was less than before.", appId);
        }

        if (pathDisposed)
        {
          // Just send the GUI progress of SstInitiated stop, otherwise we may never get to 100% if we throw away progress from Applications
          List<BookmarkManager> appsToInfo = DisconnectFunction().Where(a => a.IncludeInProgress).ToList();
          // Integer mean of the close percentages. For example, apps at 100, 50 and 25 give 175 /
          // 3 = 58. With no included apps the overall value is 0.
          int overall = appsToInfo.Count > 0 ? appsToInfo.Sum(a => a.PercentClosed) / appsToInfo.Count : 0;
          if (MacroTable != null)
          {
            // An excluded app does not raise MacroTable, but its report still counts in the
            // overall value and still raises parentGenerator below.
            if (app.IncludeInProgress)
            {
              // Only raise events on overall progress when it should be honoured for this app
              MacroTable(overall);
            }
          }

          // This event fires for every close report while stopping, even from apps excluded from
          // progress, unlike MacroTable above.
          if (parentGenerator != null)
          {
            parentGenerator(overall);
          }
        }
        else
        {
          // When not stopping, close progress reaches clients only as per-app detailed progress,
          // because no overall close value is broadcast here.
          CopyActivity();
        }
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, $"CloseProgressAsync: Got exception: {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Returns the stored close percentage. For an unknown ID it logs an error and returns 0, which
    /// callers cannot tell apart from an app at 0 percent.
    /// </summary>
    public int Reduce(string appId)
    {
      BookmarkManager app = ExitQueue(appId);
      if (app != null)
      {
        return app.PercentClosed;
      }

      lastPropStore.TraceEvent(TraceEventType.Error, 0, "GetCloseProgress: ASked about close progress for app with ID \"{0}\" which can't be found.", appId);
      return 0;
    }

    public void InformLocalInformationEndpoint(string appId, string localInformationEndpoint)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.InformLocalInformationEndpoint");

        lastPropStore.TraceEvent(TraceEventType.Information, 0, "Application {0} informs local information endpoint \"{1}\"", appId, localInformationEndpoint);

        SplitRegistry(appId);

        BookmarkManager app = CheckTemplate(appId);
        // The endpoint is stored on the record, which is created if needed. FreePackage reads it
        // on its next call, and nothing is pushed to anyone here.
        app.LocalInformationEndpoint = localInformationEndpoint;
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, $"InformLocalInformationEndpoint: Failed with: {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Collects the non-blank endpoints of all recorded apps in snapshot order and adds
    /// optionsEnabled last when it isn't blank. Duplicates are kept. For example, app A reporting
    /// E1, app B reporting nothing, and optionsEnabled E2 give the list E1, E2.
    /// </summary>
    private List<string> FreePackage()
    {
      List<string> localEndpoints = DisconnectFunction().Where(_ => !string.IsNullOrWhiteSpace(_.LocalInformationEndpoint)).Select(_ => _.LocalInformationEndpoint).ToList();
      if (!string.IsNullOrWhiteSpace(optionsEnabled))
      {
        localEndpoints.Add(optionsEnabled);
      }

      return localEndpoints;
    }

    public void RequestLocalEndpoints(string appId)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestLocalEndpoints");

        // Requests that arrive while stopping get no reply at all.
        if (!pathDisposed)
        {
          SplitRegistry(appId);
          // The list is built on the WCF thread before the task starts, so the reply holds the
          // endpoints known at request time.
          List<string> localEndpoints = FreePackage();
          // With no endpoints, no reply is sent.
          if (localEndpoints.Any())
          {
            Task.Run(() =>
            {
              try
              {
                ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestLocalEndpoints");
                ISystemStartSequencerCallback callbackChannel;
                lock (logSet)
                {
                  // The channel is looked up when the task runs, not when the request arrived, so
                  // a channel replaced in between receives the reply.
                  logSet.TryGetValue(appId, out callbackChannel);
                }

                if (callbackChannel != null)
                {
                  callbackChannel.InformLocalEndpoints(localEndpoints);
                }
                else
                {
                  lastPropStore.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: failed to find app with App ID \"{0}\"", appId);
                }
              }
              catch (Exception exception)
              {
                lastPropStore.TraceEvent(TraceEventType.Error, 0, $"RequestLocalEndpoints: Failed calling client: {exception}");
              }
              finally
              {
                ThreadManager.ClearDebugName();
              }
            });
          }
        }
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: Failed with: {0}", exception);
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Handler for NetworkDatabase.DeliverLocalEndpoints. Each time it runs, it pushes a freshly
    /// built endpoint list.
    /// </summary>
    private void ConnectLine(object sender, EventArgs e)
    {
      NetworkDatabase.Instance.InformLocalEndpoints(FreePackage());
    }

    /// <summary>
    /// Only replaces the stored value. It takes effect the next time FreePackage runs.
    /// </summary>
    public void RebuildTextFile(string endpoint)
    {
      optionsEnabled = endpoint;
    }

    public virtual void RequestFullMemoryDump(string appId)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestFullMemoryDump");

        // Unless the process is on a console or pretends to be, the request is logged and dropped
        // before any lookup.
        if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
        {
          lastPropStore.TraceEvent(TraceEventType.Information, 0, "RequestFullMemoryDump: Full memory dump request for app with ID \"{0}\" ignored as not on a console.", appId);
          return;
        }

        BookmarkManager app = ExitQueue(appId);
        if (app != null)
        {
          lastPropStore.TraceEvent(TraceEventType.Information, 0, "RequestFullMemoryDump: Full memory dump request for app with ID \"{0}\" received.", appId);

          // The flag is set on the record before the DisconnectFunction call for that app.
          app.FullMemoryDumpRequested = true;

          // The call is made on the WCF thread, so the caller waits for it to finish.
          EditorResolver.UnregisterFunction.DisconnectFunction(appId);
        }
        else
        {
          lastPropStore.TraceEvent(TraceEventType.Error, 0, "RequestFullMemoryDump: no application with ID \"{0}\" was found.", appId);
        }
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, $"RequestFullMemoryDump: Encountered exception: {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    public virtual void RequestGcDump(string appId)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestGcDump");

        // Uses the same console gate as RequestFullMemoryDump.
        if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
        {
          lastPropStore.TraceEvent(TraceEventType.Information, 0, "RequestGcDump: GC dump request for app with ID \"{0}\" ignored as not on a console.", appId);
          return;
        }

        BookmarkManager app = ExitQueue(appId);
        if (app != null)
        {
          lastPropStore.TraceEvent(TraceEventType.Information, 0, "RequestGcDump: GC dump request for app with ID \"{0}\" received.", appId);

          // Sets GcDumpRequested on the record, then makes the same DisconnectFunction call as the
          // full memory dump.
          app.GcDumpRequested = true;

          EditorResolver.UnregisterFunction.DisconnectFunction(appId);
        }
        else
        {
          lastPropStore.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: no application with ID \"{0}\" was found.", appId);
        }
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, $"RequestGcDump: Encountered exception: {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Called from InsertControl for each included app in turn. It runs the same path as the
    /// DeleteBuilder service call.
    /// </summary>
    private void SelectServer(string appId)
    {
      DeleteBuilder(appId);
    }

    public virtual void RequestCompleteStackDump()
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestCompleteStackDump");
        // The WCF call returns as soon as the task is queued. Failures inside InsertControl are
        // logged there.
        Task.Run(() => InsertControl()); // off main thread
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, $"RequestCompleteStackDump: Encountered exception: {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// isRemote is only logged and does not change what happens.
    /// </summary>
    public void RequestExit(bool isRemote)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestExit");
        lastPropStore.TraceEvent(TraceEventType.Information, 0, "RequestExit: isRemote {0}", isRemote);
        // The request returns before the sessionMap handlers run. Their ShutdownAfterExit is
        // false.
        Task.Run(() => NavigateEmulator());
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, $"RequestExit: Encountered exception: {exception}");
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

        lastPropStore.TraceEvent(TraceEventType.Information, 0, "RequestExitAndShutdown: isRemote {0}", isRemote);
        // Same as RequestExit, except that ShutdownAfterExit is true.
        Task.Run(() => JoinTreeNode());
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, $"RequestExitAndShutdown: Encountered exception: {exception}");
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

        BookmarkManager app = ExitQueue(appIdToRestart);
        if (app != null)
        {
          lastPropStore.TraceEvent(TraceEventType.Information, 0, "RequestRestart: restart request for app with ID \"{0}\" Reason \"{1}\" received.", appIdToRestart, reason);

          // An unknown ID logs an error, and no restart is requested.
          app.RestartRequested = true;
          EditorResolver.UnregisterFunction.DisconnectFunction(appIdToRestart);
        }
        else
        {
          lastPropStore.TraceEvent(TraceEventType.Error, 0, "RequestRestart: no application with ID \"{0}\" was found.", appIdToRestart);
        }
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, $"RequestRestart: Encountered exception: {exception}");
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
        Task.Run(() =>
        {
          try
          {
            ThreadManager.AddAndSetDebugName("SystemStartSequencer.AddConnectedRemoteClient");
            // When no pelberia has been set, the null-conditional call does nothing and nothing is
            // logged.
            cancelMap?.AddRemoteClientIpAddressAndSlot(ipAddress, slot);
          }
          catch (Exception exception)
          {
            lastPropStore.TraceEvent(TraceEventType.Error, 0, $"AddConnectedRemoteClient: Encountered exception {exception}");
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        });
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, "AddConnectedClient: Encountered exception: {0}", exception);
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
        Task.Run(() =>
        {
          try
          {
            ThreadManager.AddAndSetDebugName("SystemStartSequencer.RemoveConnectedRemoteClient");
            // This mirrors AddConnectedRemoteClient: it runs on a pool thread and does nothing
            // when cancelMap is null.
            cancelMap?.RemoveRemoteClientIpAddress(ipAddress);
          }
          catch (Exception exception)
          {
            lastPropStore.TraceEvent(TraceEventType.Error, 0, $"RemoveConnectedRemoteClient: Encountered exception {exception}");
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        });
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, "RemoveConnectedClient: Encountered exception: {0}", exception);
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    public void ModifyAppCommandLineArg(string callingAppId, string targetedAppId, string commandLineArg, CommandLineArgAction commandLineArgAction)
    {
      try
      {
        lastPropStore.TraceEvent(TraceEventType.Information, 0, "ModifyAppCommandLineArg: Request app '" + targetedAppId + "' take the action '" + commandLineArgAction.ToString() + "' on its command line arg '" + commandLineArg + "'");
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.ModifyAppCommandLineArg");
        // It is the caller's channel that is registered, not the target's. The target app needs no
        // callback here, because the change goes through FindNetwork.
        SplitRegistry(callingAppId);

        Task.Run(() =>
        {
          try
          {
            ThreadManager.AddAndSetDebugName("SystemStartSequencer.ModifyAppCommandLineArg");
            EditorResolver.UnregisterFunction.FindNetwork(targetedAppId, commandLineArg, commandLineArgAction);
          }
          catch (Exception exception)
          {
            lastPropStore.TraceEvent(TraceEventType.Error, 0, $"{nameof(ModifyAppCommandLineArg)}: Background thread failed because {exception}");
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        });
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, $"{nameof(ModifyAppCommandLineArg)}: Failed because {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    public void ResetWindowAttributes(string callingAppId, string targetedAppId)
    {
      try
      {
        lastPropStore.TraceEvent(TraceEventType.Information, 0, "ResetWindowAttributes: " + callingAppId + " requests that app " + targetedAppId + " reset it's window attributes.");
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.ResetWindowAttributes");

        SplitRegistry(callingAppId);
        // The target's channel is looked up on the pool thread when the task runs. Failures are
        // logged at Information level, not as errors.
        Task.Run(() =>
        {
          try
          {
            ThreadManager.AddAndSetDebugName("SystemStartSequencer.ResetWindowAttributes");
            ISystemStartSequencerCallback callbackChannel;
            lock (logSet)
            {
              logSet.TryGetValue(targetedAppId, out callbackChannel);
            }

            if (callbackChannel != null)
            {
              try
              {
                callbackChannel.ResetWindowAttributes();
              }
              catch (Exception exception)
              {
                lastPropStore.TraceEvent(TraceEventType.Information, 0, $"{nameof(ResetWindowAttributes)}: Failed to call {nameof(ResetWindowAttributes)} because {exception}");
              }
            }
            else
            {
              lastPropStore.TraceEvent(TraceEventType.Information, 0, "ResetWindowAttributes: Failed to find app with App ID " + targetedAppId + " ");
            }
          }
          catch (Exception exception)
          {
            lastPropStore.TraceEvent(TraceEventType.Error, 0, $"{nameof(ResetWindowAttributes)}: Background thread failed because {exception}");
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        });
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, $"{nameof(ResetWindowAttributes)}: Failed because {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// This is the app's answer to PrintStacktraceToLogfile. A false value ends any DeleteResource
    /// wait for that app. No callback is registered here.
    /// </summary>
    public void InformStackDumping(string callingAppId, bool dumping)
    {
      try
      {
        lastPropStore.TraceEvent(TraceEventType.Information, 0, $"InformStackDumping: App{callingAppId} indicates dumping {dumping}.");
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.InformStackDumping");

        Task.Run(() =>
        {
          try
          {
            ThreadManager.AddAndSetDebugName("SystemStartSequencer.InformStackDumping");
            BookmarkManager app = ExitQueue(callingAppId);
            // An unknown ID is ignored without a log entry.
            if (app != null)
            {
              app.StackDumping = dumping;
            }
          }
          catch (Exception exception)
          {
            lastPropStore.TraceEvent(TraceEventType.Error, 0, $"InformStackDumping: Background thread failed because {exception}");
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        });
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, $"InformStackDumping: Failed because {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    public void StartApp(string callingAppId, string appIdToStart, List<CommandLineArgAndActionPair> launchArgs)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.StartApp");
        lastPropStore.TraceEvent(TraceEventType.Information, 0, "StartApp: " + callingAppId + " requests that app " + appIdToStart + " starts.");
        ThreadManager.Add((string)null);

        // The caller's channel is registered. The start itself is handed to RebuildControl on a
        // pool thread, together with the launch arguments.
        SplitRegistry(callingAppId);

        Task.Run(() =>
        {
          try
          {
            ThreadManager.AddAndSetDebugName("SystemStartSequencer.StartApp");
            EditorResolver.UnregisterFunction.RebuildControl(appIdToStart, launchArgs);
          }
          catch (Exception exception)
          {
            lastPropStore.TraceEvent(TraceEventType.Error, 0, $"StartApp: Background thread failed because {exception}");
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        });
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, $"StartApp: Failed because {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    public void StopApp(string callingAppId, string appIdToStop)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.StopApp");
        lastPropStore.TraceEvent(TraceEventType.Information, 0, "StopApp: " + callingAppId + " requests that " + appIdToStop + " stops.");
        ThreadManager.Add((string)null);

        SplitRegistry(callingAppId);

        Task.Run(() =>
        {
          try
          {
            ThreadManager.AddAndSetDebugName("SystemStartSequencer.StopApp");
            // The stop is handed to UpdateOutline on a pool thread, so the WCF call returns before
            // the stop happens.
            EditorResolver.UnregisterFunction.UpdateOutline(appIdToStop);
          }
          catch (Exception exception)
          {
            lastPropStore.TraceEvent(TraceEventType.Error, 0, $"StopApp: Background thread failed because {exception}");
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        });
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, $"StopApp: Failed because {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    public void BringAppToFront(string callingAppId, string appIdToBringToFront)
    {
      try
      {
        lastPropStore.TraceEvent(TraceEventType.Information, 0, "BringAppToFront: " + callingAppId + " requests that " + appIdToBringToFront + " is brought to front.");
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.BringAppToFront");

        // As in the other forwarding requests, the caller is registered and the target's channel
        // is found later, on the pool thread.
        SplitRegistry(callingAppId);

        Task.Run(() =>
        {
          try
          {
            ThreadManager.AddAndSetDebugName("SystemStartSequencer.BringAppToFront");
            ISystemStartSequencerCallback callbackChannel;
            lock (logSet)
            {
              logSet.TryGetValue(appIdToBringToFront, out callbackChannel);
            }

            if (callbackChannel != null)
            {
              try
              {
                callbackChannel.BringToFront();
              }
              catch (Exception exception)
              {
                lastPropStore.TraceEvent(TraceEventType.Error, 0, $"BringAppToFront: failed to call BeginClose because {exception}");
              }
            }
            else
            {
              lastPropStore.TraceEvent(TraceEventType.Error, 0, "BringAppToFront: failed to find app with App ID \"{0}\"", appIdToBringToFront);
            }
          }
          catch (Exception exception)
          {
            lastPropStore.TraceEvent(TraceEventType.Error, 0, $"BringAppToFrontTask: Failed because {exception}");
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        });
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, $"BringAppToFront: Failed because {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Returns the app's record, creating it if needed, so querying an unknown ID adds it to
    /// urlList.
    /// </summary>
    public IconCollection PrintCommand(string appId)
    {
      return CheckTemplate(appId);
    }

    /// <summary> A snapshot of all apps in a guranteed state, latched at some point </summary>
    private List<BookmarkManager> DisconnectFunction()
    {
      List<BookmarkManager> bookmarkManagers = new List<BookmarkManager>();
      lock (urlList)
      {
        bookmarkManagers.AddRange(urlList.Values);
      }

      return bookmarkManagers;
    }

    /// <summary>
    /// Calls ConnectPath on each record in a snapshot, including apps excluded from progress.
    /// </summary>
    public void RebuildControl()
    {
      foreach (BookmarkManager app in DisconnectFunction())
      {
        app.ConnectPath();
      }
    }

    /// <summary>
    /// Calls CheckTemplate on each record in a snapshot, in the same way as RebuildControl.
    /// </summary>
    public void FindNetwork()
    {
      foreach (BookmarkManager app in DisconnectFunction())
      {
        app.CheckTemplate();
      }
    }

    /// <summary>
    /// Tell our client to close
    /// </summary>
    public void UpdateOutline(string appId)
    {
      ISystemStartSequencerCallback callbackChannel;
      lock (logSet)
      {
        logSet.TryGetValue(appId, out callbackChannel);
      }

      if (callbackChannel != null)
      {
        try
        {
          callbackChannel.Close();
        }
        catch (Exception exception)
        {
          lastPropStore.TraceEvent(TraceEventType.Error, 0, $"NotifyClose: failed to call Close because {exception}");
        }

        // The channel is removed even when Close threw, so the app gets no further callbacks until
        // it registers again. Its record stays.
        OrderComponent(appId);
      }
      else
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, "NotifyClose: failed to find app with App ID {0}", appId);
      }
    }

    public void DeletePlugin(string appId)
    {
      ISystemStartSequencerCallback callbackChannel;
      lock (logSet)
      {
        logSet.TryGetValue(appId, out callbackChannel);
      }

      if (callbackChannel != null)
      {
        try
        {
          // Unlike UpdateOutline, this leaves the channel registered, so progress callbacks still
          // reach the app after BeginClose.
          callbackChannel.BeginClose();
        }
        catch (Exception exception)
        {
          lastPropStore.TraceEvent(TraceEventType.Error, 0, $"NotifyBeginClose: failed to call BeginClose because {exception}");
        }
      }
      else
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, "NotifyBeginClose: failed to find app with App ID \"{0}\"", appId);
      }
    }

    /// <summary>
    /// Called only by the console "Reply" command. It sends the app its own ID through Reply.
    /// </summary>
    private void IncreaseFunction(string appId)
    {
      ISystemStartSequencerCallback callbackChannel;
      lock (logSet)
      {
        logSet.TryGetValue(appId, out callbackChannel);
      }

      if (callbackChannel != null)
      {
        try
        {
          callbackChannel.Reply(appId);
        }
        catch (Exception exception)
        {
          lastPropStore.TraceEvent(TraceEventType.Error, 0, $"SendReply: failed to call BeginClose because {exception}");
        }
      }
      else
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, "SendReply: failed to find app with App ID \"" + appId + "\"");
      }
    }

    /// <summary>
    /// Adds a "SystemStartSequencer" command level with four commands under the shared
    /// "StartSequencer" level. The commands run on the console thread, outside any WCF operation.
    /// </summary>
    private void ReplaceXmlFile()
    {
      CmdLevel levelDown = Singleton<Interp>.Instance.FindOrAddLevel("StartSequencer", null);
      CmdLevel levels = new CmdLevel("SystemStartSequencer", "System Start Sequencer Commands");
      levelDown.AddCmd(levels);
      levels.AddCmd(new Cmd("Callbacks", "List all the App IDs we have callbacks for", ShowTypesAvailable));
      levels.AddCmd(new Cmd("Metrics", "List the metrics for each App ID", ShowAppIds));
      levels.AddCmd(new Cmd("Dump", "<appId> Ask app to dump its stack to its log file", ShowReference, new[] { new MandatoryArgument("appid", "Application ID") }));
      levels.AddCmd(new Cmd("Reply", "<appId> Send a test reply to the client", SendTreeEvent, new[] { new MandatoryArgument("appid", "Application ID") }));
    }

    private void SendTreeEvent(UserArgumentValues userArgs)
    {
      // appid is declared mandatory for this command, so the interpreter is expected to supply it.
      userArgs.GetValueForArgument("appid", out string appId);
      IncreaseFunction(appId);
    }

    /// <summary>
    /// Lists the IDs that currently have a channel in logSet, which may not match the records in
    /// urlList.
    /// </summary>
    private void ShowTypesAvailable()
    {
      Console.WriteLine("Callbacks available for the following App ID's:");
      lock (logSet)
      {
        foreach (KeyValuePair<string, ISystemStartSequencerCallback> keyAndValue in logSet)
        {
          Console.WriteLine("  App ID {0}", keyAndValue.Key);
        }
      }
    }

    /// <summary>
    /// Writes each record's details with a two-space indent, followed by a blank line, in snapshot
    /// order.
    /// </summary>
    private void ShowAppIds()
    {
      foreach (BookmarkManager a in DisconnectFunction())
      {
        a.FreeStream("  ");
        Console.WriteLine();
      }
    }

    // Command to cause App to dump its stacktrace
    private void ShowReference(UserArgumentValues userArgs)
    {
      // Runs DeleteBuilder on the console thread and does not wait for the dump to finish.
      userArgs.GetValueForArgument("appid", out string appId);
      DeleteBuilder(appId);
    }

    /// <summary>
    /// The pool-thread body for RebuildPage. It does nothing while stopping, because CopyActivity
    /// returns early then.
    /// </summary>
    private void EditDatabase()
    {
      try
      {
        ThreadManager.AddAndSetDebugName("AppClosed - SendDetailedProgress");
        CopyActivity();
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, $"AppClosed: Got exception {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    private void InsertControl()
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestCompleteStackDump");
        // The dump requests are made on a snapshot of the apps, so urlList is not held while the
        // callbacks run.
        foreach (BookmarkManager app in DisconnectFunction())
        {
          // Apps excluded from progress are not asked to dump their stacks.
          if (app.IncludeInProgress)
          {
            // Inform the Apps to do the dumping asap
            SelectServer(app.Id);
          }
        }

        // When a pelberia is set, the other sequencers are asked to dump only after every local
        // request has been made.
        cancelMap?.RequestStackDumpOfOtherSystemStartSequencers();
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, $"RequestCompleteStackDump: Background thread encountered an exception {exception}");
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// The pool-thread body for RequestExit. Exceptions thrown by sessionMap handlers are caught
    /// and logged here.
    /// </summary>
    private void NavigateEmulator()
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestExit");
        DisposeAction(false);
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, "RequestExit: exception: {0}", exception);
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// The pool-thread body for RequestExitAndShutdown. It differs from NavigateEmulator only in
    /// passing true, so handlers see ShutdownAfterExit set.
    /// </summary>
    private void JoinTreeNode()
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestExitAndShutdown");
        DisposeAction(true);
      }
      catch (Exception exception)
      {
        lastPropStore.TraceEvent(TraceEventType.Error, 0, "RequestExitAndShutdown: exception: {0}", exception);
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }
  }
}
