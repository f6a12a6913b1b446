/*
 * Keeps lazily built trees of the function groups and control groups and serves them to debugger
 * clients one request at a time. Callers enqueue request objects through the Request methods. A
 * background thread started by Initialise drains the queue in order and runs the matching Send
 * method, which builds the tree on first use, finds a node by guid and publishes the result
 * through NodeDataUpdated, reporting progress through StatusUpdated. Both trees draw node guids
 * from one counter, so a guid is unique across the two.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AssignerGroups.Debugger;
using Options;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    public class GroupDebugger : Singleton<GroupDebugger>
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("GroupDebugger");
        /// <summary>
        /// Root of the control group tree. It is null until RequestControlGroupData first runs, and
        /// after that it is never replaced.
        /// </summary>
        private ToolboxProvider m_controlGroupRoot;
        private EventHandler<string> m_statusCallback;
        private EventHandler<GroupTreeNodeData> m_dataCallback;
        /// <summary>
        /// Last guid handed out. It starts at 0 and is pre-incremented, so the first guid issued is
        /// 1 and 0 never names a node.
        /// </summary>
        private int m_lastGuid;

        /// <summary>
        /// FIFO work queue backed by a ConcurrentQueue. Request methods on any thread add to it,
        /// and the thread started in RegisterThread takes from it.
        /// </summary>
        private readonly BlockingCollection<PackageQueue> m_commands =
            new BlockingCollection<PackageQueue>(new ConcurrentQueue<PackageQueue>());

        private ToolboxProvider m_functionGroupRoot;

        public GroupDebugger()
        {
        }

        /// <summary>
        /// Builds the control group tree once; later calls return at once because the root is
        /// already set. Only top-level ids are used, grouped by Name. A name held by one id becomes
        /// a ConfigContext child of the root, and a name shared by several ids becomes one
        /// DirectoryInfo child holding all of them.
        /// </summary>
        internal void RequestControlGroupData()
        {
            if (m_controlGroupRoot != null)
            {
                return;
            }

            UpdateStatus("Initialising ControlGroup tree...");
            m_controlGroupRoot = new ToolboxProvider(GetNextGuid());

            var idSet = new HashSet<ControlGroupId>(GetControlGroupIds());
            var total = idSet.Count;

            var remainder = total;
            // Each pass removes every id of one name, so the loop runs once per distinct name.
            // With no ids, total is 0 and the loop, with its division, is skipped.
            while (remainder > 0)
            {
                // Progress is rounded to the nearest percent. With total 3 and remainder 1,
                // (3-1)/3*100 = 66.67, and adding 0.5 then truncating gives 67. It is reported
                // before each pass, so the last message shows less than 100%.
                var percentageCompleted = (total - remainder) / (double) total * 100;
                UpdateStatus($"Creating ControlGroup tree ({(int) (percentageCompleted + 0.5)}%)...");
                // HashSet order is unspecified, so the order of the root's children can vary
                // between runs.
                var theDeviceName = idSet.First().Name;

                var ids = idSet.Where(id => id.Name == theDeviceName).ToList();
                idSet.RemoveWhere(id => id.Name == theDeviceName);
                if (ids.Count == 1)
                {
                    m_controlGroupRoot.SearchPath(new ConfigContext(GetNextGuid(), ids[0]));
                }
                else
                {
                    m_controlGroupRoot.SearchPath(new DirectoryInfo(GetNextGuid(), ids));
                }

                remainder = idSet.Count;
            }

            UpdateStatus("Idle");
        }

        /// <summary>
        /// Returns only top-level control group ids. It starts with every group's Id and removes
        /// any id that some group lists as contained. Example: if A contains B, {A, B} minus {B}
        /// leaves {A}.
        /// </summary>
        private static IEnumerable<ControlGroupId> GetControlGroupIds()
        {
            var fullMap = Singleton<GroupManager>.Instance.GetControlGroupDictionary();

            var idSet = new HashSet<ControlGroupId>(fullMap.Values.Select(controlGroup => controlGroup.Id));

            foreach (var eachControlGroup in fullMap.Values)
            {
                foreach (var id in eachControlGroup.GetContainedControlGroupIds())
                {
                    idSet.Remove(id);
                }
            }

            return idSet;
        }

        public static bool Enabled => Options.Options.HasGroupDebugging;

        /// <summary>
        /// Subscribing and unsubscribing need no lock. The new delegate list is built from a
        /// snapshot and swapped in with CompareExchange, and the loop retries if another thread
        /// changed the field in between, so no concurrent change is lost. NodeDataUpdated below
        /// follows the same pattern.
        /// </summary>
        public event EventHandler<string> StatusUpdated
        {
            add
            {
                EventHandler<string> oldEventHandler = m_statusCallback;
                EventHandler<string> assumed;
                do
                {
                    assumed = oldEventHandler;
                    EventHandler<string> newEventHandler = (EventHandler<string>) Delegate.Combine(assumed, value);
                    oldEventHandler =
                        Interlocked.CompareExchange(ref m_statusCallback, newEventHandler, assumed);
                } while (oldEventHandler != assumed);
            }
            remove
            {
                EventHandler<string> oldEventHandler = m_statusCallback;
                EventHandler<string> assumed;
                do
                {
                    assumed = oldEventHandler;
                    EventHandler<string> newEventHandler = (EventHandler<string>) Delegate.Remove(assumed, value);
                    oldEventHandler =
                        Interlocked.CompareExchange(ref m_statusCallback, newEventHandler, assumed);
                } while (oldEventHandler != assumed);
            }
        }

        public event EventHandler<GroupTreeNodeData> NodeDataUpdated
        {
            add
            {
                EventHandler<GroupTreeNodeData> oldEventHandler = m_dataCallback;
                EventHandler<GroupTreeNodeData> assumed;
                do
                {
                    assumed = oldEventHandler;
                    EventHandler<GroupTreeNodeData> newEventHandler =
                        (EventHandler<GroupTreeNodeData>) Delegate.Combine(assumed, value);
                    oldEventHandler =
                        Interlocked.CompareExchange(ref m_dataCallback, newEventHandler, assumed);
                } while (oldEventHandler != assumed);
            }
            remove
            {
                EventHandler<GroupTreeNodeData> oldEventHandler = m_dataCallback;
                EventHandler<GroupTreeNodeData> assumed;
                do
                {
                    assumed = oldEventHandler;
                    EventHandler<GroupTreeNodeData> newEventHandler =
                        (EventHandler<GroupTreeNodeData>) Delegate.Remove(assumed, value);
                    oldEventHandler =
                        Interlocked.CompareExchange(ref m_dataCallback, newEventHandler, assumed);
                } while (oldEventHandler != assumed);
            }
        }

        /// <summary>
        /// Returns as soon as the request is queued. The worker later calls SendRootNode, and the
        /// answer arrives through NodeDataUpdated.
        /// </summary>
        public void RequestRootNode(RootNodeType rootNodeType)
        {
            Enqueue(new RootNodeRequest(rootNodeType));
        }

        public void RequestChildrenOf(RootNodeType rootNodeType, int nodeGuid)
        {
            Enqueue(new ChildrenRequest(rootNodeType, nodeGuid));
        }

        public void RequestDetailedData(RootNodeType rootNodeType, int nodeGuid)
        {
            Enqueue(new DetailedDataRequest(rootNodeType, nodeGuid));
        }

        /// <summary>
        /// Starts the queue worker, registers the console commands under the GroupManager's command
        /// level, and opens the WCF service, so both front ends feed the same queue.
        /// </summary>
        public void Initialise()
        {
            RegisterThread();
            GroupDebuggerCommands.RegisterCommands(Singleton<GroupManager>.Instance.GroupCmdLevel);
            GroupDebuggerWcfInterface.Initialise();
        }

        /// <summary>
        /// The requested tree is built on the first request for it. Every request, first or later,
        /// then publishes a GtRootNodeData carrying the root's guid. An unknown type is traced and
        /// nothing is published.
        /// </summary>
        internal void SendRootNode(RootNodeType rootNodeType)
        {
            switch (rootNodeType)
            {
                case RootNodeType.Function:
                    if (m_functionGroupRoot == null)
                    {
                        RequestFunctionGroupData();
                    }

                    if (m_functionGroupRoot != null)
                    {
                        NotifyNodeData(new GtRootNodeData(m_functionGroupRoot.Guid, rootNodeType));
                    }

                    break;

                case RootNodeType.Control:
                    if (m_controlGroupRoot == null)
                    {
                        RequestControlGroupData();
                    }

                    if (m_controlGroupRoot != null)
                    {
                        NotifyNodeData(new GtRootNodeData(m_controlGroupRoot.Guid, rootNodeType));
                    }

                    break;

                default:
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unknown root node type {0}",
                        rootNodeType);
                    break;
            }
        }

        /// <summary>
        /// Finds the node by guid in the chosen tree and publishes its one-level child list from
        /// DeploySymbol. If that tree hasn't been built yet or the type is unknown, nodeProvider
        /// stays null and only the two status messages go out. A guid missing from a built tree is
        /// traced as an error.
        /// </summary>
        internal void SendChildren(RootNodeType rootNodeType, int nodeGuid)
        {
            UpdateStatus("Finding children...");

            ToolboxProvider nodeProvider = null;
            switch (rootNodeType)
            {
                case RootNodeType.Function:
                    nodeProvider = m_functionGroupRoot;
                    break;

                case RootNodeType.Control:
                    nodeProvider = m_controlGroupRoot;
                    break;
            }

            if (nodeProvider != null)
            {
                var tmp = nodeProvider.RemoveXmlFile(nodeGuid);
                if (tmp != null)
                {
                    var childData = tmp.DeploySymbol();
                    if (childData != null)
                    {
                        NotifyNodeData(childData);
                    }
                    else
                    {
                        Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                            "Couldn't get child data from node with guid {0}",
                            nodeGuid);
                    }
                }
                else
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Couldn't find node with guid {0}",
                        nodeGuid);
                }
            }

            UpdateStatus("Idle");
        }

        /// <summary>
        /// Works like SendChildren, but publishes the node's CheckEmulator result wrapped in
        /// GtNodeDetailedData together with the tree type.
        /// </summary>
        internal void SendDetailedData(RootNodeType rootNodeType, int nodeGuid)
        {
            UpdateStatus("Finding detailed data...");

            ToolboxProvider nodeProvider = null;
            switch (rootNodeType)
            {
                case RootNodeType.Function:
                    nodeProvider = m_functionGroupRoot;
                    break;

                case RootNodeType.Control:
                    nodeProvider = m_controlGroupRoot;
                    break;
            }

            if (nodeProvider != null)
            {
                var tmp = nodeProvider.RemoveXmlFile(nodeGuid);
                if (tmp != null)
                {
                    var detailedData = tmp.CheckEmulator();
                    if (detailedData != null)
                    {
                        NotifyNodeData(new GtNodeDetailedData(rootNodeType, detailedData));
                    }
                    else
                    {
                        Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                            "Couldn't get detailed data from node with guid {0}", nodeGuid);
                    }
                }
                else
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Couldn't find node with guid {0}",
                        nodeGuid);
                }
            }

            UpdateStatus("Idle");
        }

        /// <summary>
        /// Copies the delegate field to a local before the null check, so a concurrent unsubscribe
        /// that empties the field can't cause a null call between the check and the invoke.
        /// Handlers run synchronously on the caller's thread.
        /// </summary>
        private void UpdateStatus(string status)
        {
            EventHandler<string> handler = m_statusCallback;
            if (handler != null)
            {
                handler(this, status);
            }
        }

        /// <summary>
        /// Uses the same snapshot-then-invoke pattern as UpdateStatus. An exception from a handler
        /// propagates back through the Send method to the worker loop.
        /// </summary>
        private void NotifyNodeData(GroupTreeNodeData data)
        {
            EventHandler<GroupTreeNodeData> handler = m_dataCallback;
            if (handler != null)
            {
                handler(this, data);
            }
        }

        /// <summary>
        /// One counter serves both trees, so a guid alone does not say which tree holds it.
        /// Requests therefore also pass the tree type, which selects the tree to search.
        /// </summary>
        internal int GetNextGuid()
        {
            return ++m_lastGuid;
        }

        /// <summary>
        /// Function group counterpart of RequestControlGroupData. Single ids become ServerDesigner
        /// nodes, passed string.Empty, and shared names become ResourceScope nodes.
        /// </summary>
        internal void RequestFunctionGroupData()
        {
            if (m_functionGroupRoot != null)
            {
                return;
            }

            UpdateStatus("Initialising FunctionGroup tree...");
            m_functionGroupRoot = new ToolboxProvider(GetNextGuid());

            var idSet = new HashSet<FunctionGroupId>(GetFunctionGroupIds());
            var total = idSet.Count;

            var remainder = total;
            while (remainder > 0)
            {
                var percentageCompleted = (total - remainder) / (double) total * 100;
                UpdateStatus($"Creating FunctionGroup tree ({(int) (percentageCompleted + 0.5)}%)...");
                var theFunctionGroupName = idSet.First().Name;

                var ids = idSet.Where(id => id.Name == theFunctionGroupName).ToList();
                idSet.RemoveWhere(id => id.Name == theFunctionGroupName);
                if (ids.Count == 1)
                {
                    m_functionGroupRoot.SearchPath(new ServerDesigner(GetNextGuid(), ids[0],
                        string.Empty));
                }
                else
                {
                    m_functionGroupRoot.SearchPath(new ResourceScope(GetNextGuid(), ids));
                }

                remainder = idSet.Count;
            }

            UpdateStatus("Idle");
        }

        /// <summary>
        /// Same top-level filtering as GetControlGroupIds, applied to function groups.
        /// </summary>
        private static IEnumerable<FunctionGroupId> GetFunctionGroupIds()
        {
            var fullMap = Singleton<GroupManager>.Instance.GetFunctionGroupDictionary();

            var idSet = new HashSet<FunctionGroupId>(fullMap.Values.Select(functionGroup =>
                functionGroup.Id));

            // Remove all sub IDs
            foreach (var functionGroup in fullMap.Values)
            {
                foreach (var subGroup in functionGroup.GetContainedFunctionGroupIds())
                {
                    idSet.Remove(subGroup);
                }
            }

            return idSet;
        }

        /// <summary>
        /// Runs as a background thread, so it doesn't keep the process alive at exit. It is
        /// registered with ThreadManager before it starts.
        /// </summary>
        private void RegisterThread()
        {
            var worker = new Thread(ProcessQueue) {Name = "Group Debugger Work Queue Thread", IsBackground = true,
                Priority = ThreadPriority.Normal};
            ThreadManager.Add(worker);
            worker.Start();
        }

        /// <summary>
        /// GetConsumingEnumerable blocks while the queue is empty and yields packages in order, so
        /// requests run one at a time. If one throws, the error is logged and the outer loop
        /// resumes consuming, unless UnhandledExceptionsTerminateProcess is set; then the exception
        /// is rethrown and the thread ends. The shutdown flag is checked only when the enumeration
        /// ends or throws.
        /// </summary>
        private void ProcessQueue()
        {
            ThreadManager.Add((string) null);
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    foreach (var package in m_commands.GetConsumingEnumerable())
                    {
                        package.CheckComponent();
                    }
                }
                catch (Exception exception)
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error handling worker {0}", exception);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }

            ThreadManager.ClearDebugName();
        }

        private void Enqueue(PackageQueue package)
        {
            m_commands.Add(package);
        }
    }
}
