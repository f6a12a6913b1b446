/*
 * Builds and serves two in-memory trees of group nodes, one for control groups and one for
 * function groups, each built once from the group manager's dictionaries. The top level of each
 * tree holds only groups that no other group contains, and groups sharing a name are batched under
 * a single node. Requests are queued as work items and run one after another on a background
 * thread started by AllocateActivatorAndClearServer. Each item calls back into this singleton,
 * which reports results through firstCancel and progress text through previousPropStore. Node ids
 * come from one counter shared by both trees, so ids stay distinct across them.
 */
namespace PRIRORA.AssignerGroups
{
  using PRIRORA.Severity;
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using System.Threading;
  using PRIRORA.AssignerGroups;
  using PRIRORA.NetworkTypes;
  using PRIRORA.UtilsLib;

  internal class ActivityType : Singleton<ActivityType>
  {
    /// <summary>
    /// Receives error reports for failed lookups and for exceptions thrown by work items.
    /// </summary>
    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("GroupDebugger");

    /// <summary>
    /// Stays null until CleanDeviceAndClearServer runs, and is never replaced once set.
    /// </summary>
    private ConditionLayout controlGroupRoot;
    private ConditionLayout functionGroupRoot;
    /// <summary>
    /// Holds the last id handed out; it starts at 0, so the first id is 1 and it goes to the
    /// control or function root, whichever is built first.
    /// </summary>
    private int lastGuid;

    /// <summary>
    /// Work items are taken in the order they were added, because the collection is backed by a
    /// first-in first-out queue.
    /// </summary>
    private readonly BlockingCollection<GroupInvoker> workQueue =
      new BlockingCollection<GroupInvoker>(new ConcurrentQueue<GroupInvoker>());

    /// <summary>
    /// Raised with progress text such as percentages and "Idle".
    /// </summary>
    public event EventHandler<string> previousPropStore;

    /// <summary>
    /// Raised with every root, child or detailed node result.
    /// </summary>
    public event EventHandler<GroupTreeNodeData> firstCancel;

    internal void CleanDeviceAndClearServer()
    {
      // The early return means the tree is built only once, and later calls reuse it.
      if (controlGroupRoot != null)
      {
        return;
      }

      ReportStatus("Initialising ControlGroup tree...");
      // The root takes its id before any child, so its id is lower than the ids of its children.
      controlGroupRoot = new ConditionLayout(AllocateAssistantAndClearServer());

      // The set drops duplicate ids before the count is taken.
      var pendingGroups = new HashSet<ControlGroupId>(GetRootControlGroupIds());
      // With no root groups, total is 0 and the loop is skipped, so the percentage division by
      // zero never runs.
      int total = pendingGroups.Count;
      int remaining = total;

      while (remaining > 0)
      {
        // Example: with total 8 and remaining 5, the value is 37.5, and adding 0.5 before
        // truncating gives 38%.
        var percentDone = (double)(total - remaining) / total * 100;
        ReportStatus(string.Format("Creating ControlGroup tree ({0}%)...", (int)(percentDone + 0.5)));
        // The set gives no order guarantee, so any remaining id may come first; only its name
        // matters for the batch.
        string groupName = pendingGroups.First().Name;

        // ToList takes the batch before RemoveWhere empties it out of the set.
        var listCopy = pendingGroups.Where(id => id.Name == groupName).ToList();

        pendingGroups.RemoveWhere(id => id.Name == groupName);

        // Example: ids A and B named "X" and id C named "Y" give one ClientStack holding A and B
        // and one DirectoryTree for C.
        if (listCopy.Count == 1)
        {
          controlGroupRoot.CloseAssembly(new DirectoryTree(AllocateAssistantAndClearServer(), listCopy[0]));
        }
        else
        {
          controlGroupRoot.CloseAssembly(new ClientStack(AllocateAssistantAndClearServer(), listCopy));
        }

        // Each pass removes at least the id picked by First, so the loop always ends.
        remaining = pendingGroups.Count;
      }

      ReportStatus("Idle");
    }

    /// <summary>
    /// Starts from every group id and removes any id that some group lists as contained; the ids
    /// left over are the top-level ids. Example: if group 1 contains 2 and 2 contains 3, only 1 is
    /// returned.
    /// </summary>
    private static IEnumerable<ControlGroupId> GetRootControlGroupIds()
    {
      var controlGroups = Singleton<GroupManager>.Instance.GetControlGroupDictionary();

      var remainingGroups = new HashSet<ControlGroupId>(controlGroups.Values.Select(group => group.Id));

      foreach (ControlGroup handleGroup in controlGroups.Values)
      {
        foreach (ControlGroupId containedGroupId in handleGroup.GetContainedControlGroupIds())
        {
          remainingGroups.Remove(containedGroupId);
        }
      }

      return remainingGroups;
    }

    /// <summary>
    /// Builds the function-group tree the same way as the control tree, but uses SymbolTable for
    /// single ids and ConditionSet for batches.
    /// </summary>
    internal void PublishPartitionAndClearServer()
    {
      if (functionGroupRoot != null)
      {
        return;
      }

      ReportStatus("Initialising FunctionGroup tree...");
      functionGroupRoot = new ConditionLayout(AllocateAssistantAndClearServer());

      var pendingGroups = new HashSet<FunctionGroupId>(GetRootFunctionGroupIds());
      int total = pendingGroups.Count;
      int remaining = total;

      while (remaining > 0)
      {
        double percentDone = (double)(total - remaining) / total * 100;
        ReportStatus(string.Format("Creating FunctionGroup tree ({0}%)...", (int)(percentDone + 0.5)));
        string groupName = pendingGroups.First().Name;

        var listCopy = pendingGroups.Where(id => id.Name == groupName).ToList();

        pendingGroups.RemoveWhere(id => id.Name == groupName);

        if (listCopy.Count == 1)
        {
          functionGroupRoot.CloseAssembly(new SymbolTable(AllocateAssistantAndClearServer(), listCopy[0], string.Empty));
        }
        else
        {
          functionGroupRoot.CloseAssembly(new ConditionSet(AllocateAssistantAndClearServer(), listCopy));
        }

        remaining = pendingGroups.Count;
      }

      ReportStatus("Idle");
    }

    private static IEnumerable<FunctionGroupId> GetRootFunctionGroupIds()
    {
      var functionGroups = Singleton<GroupManager>.Instance.GetFunctionGroupDictionary();

      var remainingGroups =
        new HashSet<FunctionGroupId>(functionGroups.Values.Select(group => group.Id));

      foreach (var handleGroup in functionGroups.Values)
      {
        foreach (FunctionGroupId containedGroupId in handleGroup.GetContainedFunctionGroupIds())
        {
          remainingGroups.Remove(containedGroupId);
        }
      }

      return remainingGroups;
    }

    /// <summary>
    /// The public request methods only enqueue a work item, and results arrive later on the worker
    /// thread through the events.
    /// </summary>
    public void BatchBuildStreamAndClearServer(RootNodeType rootNodeType)
    {
      EnqueueWork(new DeviceStack(rootNodeType));
    }

    public void DeleteFormAndClearServer(RootNodeType rootNodeType, int nodeGuid)
    {
      EnqueueWork(new ComponentQueue(rootNodeType, nodeGuid));
    }

    public void SplitConnectionAndClearServer(RootNodeType rootNodeType, int nodeGuid)
    {
      EnqueueWork(new ConnectionFactory(rootNodeType, nodeGuid));
    }

    /// <summary>
    /// Each call starts one more consumer thread; items queued before the first call wait until
    /// then.
    /// </summary>
    public void AllocateActivatorAndClearServer()
    {
      StartProcessing();
    }

    /// <summary>
    /// Builds the requested tree if it does not exist yet, then reports its root id; an unknown
    /// type is only logged.
    /// </summary>
    internal void PublishProjectAndClearServer(RootNodeType rootNodeType)
    {
      switch (rootNodeType)
      {
        case RootNodeType.Function:
          {
            if (functionGroupRoot == null)
            {
              PublishPartitionAndClearServer();
            }

            // If the build did not leave a root in place, nothing is reported.
            if (functionGroupRoot == null)
            {
              break;
            }

            ReportNodeData(new GtRootNodeData(functionGroupRoot.Guid, rootNodeType));
            break;
          }

        case RootNodeType.Control:
          {
            if (controlGroupRoot == null)
            {
              CleanDeviceAndClearServer();
            }

            if (controlGroupRoot == null)
            {
              break;
            }

            ReportNodeData(new GtRootNodeData(controlGroupRoot.Guid, rootNodeType));
            break;
          }

        default:
          traceSource.TraceEvent(TraceEventType.Error, 0, "Unknown root node type {0}", rootNodeType);
          break;
      }
    }

    /// <summary>
    /// Finds the node by a depth-first id search and reports data for its children. The tree is not
    /// built here, so an unbuilt tree or unknown type reports only the status text.
    /// </summary>
    internal void BuildFunctionAndClearServer(RootNodeType rootNodeType, int nodeGuid)
    {
      ReportStatus("Finding children...");
      ConditionLayout goalData = null;

      switch (rootNodeType)
      {
        case RootNodeType.Function:
          goalData = functionGroupRoot;
          break;

        case RootNodeType.Control:
          goalData = controlGroupRoot;
          break;
      }

      if (goalData != null)
      {
        ConditionLayout goalNode = goalData.ChangeSolution(nodeGuid);
        if (goalNode != null)
        {
          GtNodeChildData nodeChildData = goalNode.ConnectForm();
          if (nodeChildData != null)
          {
            ReportNodeData(nodeChildData);
          }
          else
          {
            traceSource.TraceEvent(
              TraceEventType.Error, 0, "Couldn't get child data from node with guid {0}", nodeGuid);
          }
        }
        else
        {
          traceSource.TraceEvent(TraceEventType.Error, 0, "Couldn't find node with guid {0}", nodeGuid);
        }
      }

      ReportStatus("Idle");
    }

    /// <summary>
    /// Works like BuildFunctionAndClearServer but reports the node's detailed data, wrapped with
    /// the tree type so listeners know which tree it came from.
    /// </summary>
    internal void ProcessAssemblyAndClearServer(RootNodeType rootNodeType, int nodeGuid)
    {
      ReportStatus("Finding detailed data...");
      ConditionLayout goalData = null;

      switch (rootNodeType)
      {
        case RootNodeType.Function:
          goalData = functionGroupRoot;
          break;

        case RootNodeType.Control:
          goalData = controlGroupRoot;
          break;
      }

      if (goalData != null)
      {
        ConditionLayout goalNode = goalData.ChangeSolution(nodeGuid);
        if (goalNode != null)
        {
          GroupTreeNodeData nodeDetailedData = goalNode.FreeVector();
          if (nodeDetailedData != null)
          {
            ReportNodeData(new GtNodeDetailedData(rootNodeType, nodeDetailedData));
          }
          else
          {
            traceSource.TraceEvent(
              TraceEventType.Error, 0, "Couldn't get detailed data from node with guid {0}", nodeGuid);
          }
        }
        else
        {
          traceSource.TraceEvent(TraceEventType.Error, 0, "Couldn't find node with guid {0}", nodeGuid);
        }
      }

      ReportStatus("Idle");
    }

    private void ReportStatus(string status)
    {
      // Copying the delegate to a local first means an unsubscribe between the null check and the
      // call cannot cause a null invocation; handlers run on the caller's thread.
      EventHandler<string> previousPropStore = this.previousPropStore;
      if (previousPropStore != null)
      {
        previousPropStore(this, status);
      }
    }

    private void ReportNodeData(GroupTreeNodeData nodeData)
    {
      EventHandler<GroupTreeNodeData> firstCancel = this.firstCancel;
      if (firstCancel != null)
      {
        firstCancel(this, nodeData);
      }
    }

    internal int AllocateAssistantAndClearServer()
    {
      // Pre-increment, so the value returned is always the new one.
      return ++lastGuid;
    }

    private void StartProcessing()
    {
      StartWorkQueueThread();
    }

    private void StartWorkQueueThread()
    {
      // As a background thread it does not keep the process alive at exit.
      var processingThread =
        new Thread(ProcessWorkQueue) {
                                       IsBackground = true,
                                       Name = "Group Debugger Work Queue Thread",
                                       Priority = ThreadPriority.Normal
                                     };
      ThreadManager.Add(processingThread);
      processingThread.Start();
    }

    private void ProcessWorkQueue()
    {
      ThreadManager.Add();

      // The queue is never marked complete here, so the inner foreach ends only through an
      // exception; the shutdown flag is checked again only at that point.
      while (!LifetimeManagement.ApplicationIsShuttingDown)
      {
        try
        {
          foreach (var workItem in workQueue.GetConsumingEnumerable())
          {
            workItem.AttachConnection();
          }
        }
        catch (Exception ex)
        {
          traceSource.TraceEvent(TraceEventType.Error, 0, "Error handling worker {0}", ex);

          // When the option is set, the rethrow ends this worker thread; otherwise the error is
          // logged and consumption starts again.
          if (ProcessUtil.UnhandledExceptionsTerminateProcess)
          {
            throw;
          }
        }
      }

      ThreadManager.ClearDebugName();
    }

    private void EnqueueWork(GroupInvoker workItem)
    {
      workQueue.Add(workItem);
    }

    /// <summary>
    /// Reports the group-debugging option flag.
    /// </summary>
    public static bool AttachTextFileAndClearServer
    {
      get { return Options.Options.HasGroupDebugging; }
    }
  }
}
