/*
 * Serves requests for the function-group and control-group trees on one background thread. The
 * Request methods only wrap their arguments in a task object and queue it. The thread started by
 * Start takes tasks in order and runs them, and the shown task types call back into GetRootNode
 * and GetNodeChildren. Each tree is built from GroupManager on its first root request, then kept
 * and searched by node guid. Results and progress text go out through GroupDataChanged and
 * NotifyMessage, raised on the worker thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    internal class ActivityHelper : Singleton<ActivityHelper>
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("GroupDebugger");

        /// <summary>
        /// Unbounded first-in first-out queue between callers and the worker thread. Add does not
        /// block, so requests made before Start wait here until a worker consumes them.
        /// </summary>
        private readonly BlockingCollection<MethodAttribute> _taskQueue = new BlockingCollection<MethodAttribute>(new ConcurrentQueue<MethodAttribute>());

        /// <summary>
        /// Both roots stay null until the matching Create method runs, and no code here resets
        /// them, so a built tree is kept for the life of the instance.
        /// </summary>
        private MethodStack _controlRootNode;
        private MethodStack _functionRootNode;
        /// <summary>
        /// Shared by both trees, so guids handed out by GetNodeGuid are distinct across the control
        /// and function trees.
        /// </summary>
        private int _nextNodeGuid;

        public static bool Enabled => Options.Options.HasGroupDebugging;

        public event EventHandler<string> NotifyMessage;

        public event EventHandler<GroupTreeNodeData> GroupDataChanged;

        /// <summary>
        /// Returns at once; the root arrives later through GroupDataChanged as a GtRootNodeData
        /// holding only the root's guid and type.
        /// </summary>
        public void RequestRootNode(RootNodeType rootNodeType)
        {
            QueueTask(new NodeQueue(rootNodeType));
        }

        public void RequestNodeChildren(RootNodeType rootNodeType, int nodeGuid)
        {
            QueueTask(new SolutionSet(rootNodeType, nodeGuid));
        }

        public void RequestNodeDetailedData(RootNodeType rootNodeType, int nodeGuid)
        {
            QueueTask(new OutlineEditor(rootNodeType, nodeGuid));
        }

        /// <summary>
        /// Queued requests run only after this is called. Each call starts another thread that
        /// consumes the same queue, so tasks would then run concurrently.
        /// </summary>
        public void Start()
        {
            StartWorker();
        }

        /// <summary>
        /// Runs on the worker thread. Builds the requested tree on first use, then publishes the
        /// root's guid, which later child requests use. An unknown type is traced as an error and
        /// nothing is published.
        /// </summary>
        internal void GetRootNode(RootNodeType rootNodeType)
        {
            switch (rootNodeType)
            {
                case RootNodeType.Function:
                    if (_functionRootNode == null)
                    {
                        CreateFunctionTree();
                    }

                    if (_functionRootNode != null)
                    {
                        DraftGroupStateData(new GtRootNodeData(_functionRootNode.Guid, rootNodeType));
                    }

                    break;
                case RootNodeType.Control:
                    if (_controlRootNode == null)
                    {
                        CreateControlTree();
                    }

                    if (_controlRootNode != null)
                    {
                        DraftGroupStateData(new GtRootNodeData(_controlRootNode.Guid, rootNodeType));
                    }

                    break;
                default:
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Unknown root node type {0}", rootNodeType);
                    break;
            }
        }

        /// <summary>
        /// Searches only the tree of the given type and publishes the found node's child data
        /// between a busy message and "Idle". An unknown type, or a tree not yet built (this method
        /// never builds one), leaves parentNode null, so only the two messages go out, with no
        /// error trace.
        /// </summary>
        internal void GetNodeChildren(RootNodeType rootNodeType, int nodeGuid)
        {
            SendMessage("Finding children...");

            MethodStack parentNode = null;
            switch (rootNodeType)
            {
                case RootNodeType.Function:
                    parentNode = _functionRootNode;
                    break;
                case RootNodeType.Control:
                    parentNode = _controlRootNode;
                    break;
            }

            if (parentNode != null)
            {
                MethodStack foundNode = parentNode.SearchNodeWithGuid(nodeGuid);
                if (foundNode != null)
                {
                    GtNodeChildData nodeChildData = foundNode.GetNodeChildData();
                    if (nodeChildData != null)
                    {
                        DraftGroupStateData(nodeChildData);
                    }
                    else
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "Couldn't get child data from node with guid {0}", nodeGuid);
                    }
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Couldn't find node with guid {0}", nodeGuid);
                }
            }

            SendMessage("Idle");
        }

        /// <summary>
        /// Same lookup as GetNodeChildren, but publishes the node's root-node data wrapped together
        /// with the tree type.
        /// </summary>
        internal void GetDetailedNodeData(RootNodeType rootNodeType, int nodeGuid)
        {
            SendMessage("Finding detailed data...");

            MethodStack parentNode = null;
            switch (rootNodeType)
            {
                case RootNodeType.Function:
                    parentNode = _functionRootNode;
                    break;
                case RootNodeType.Control:
                    parentNode = _controlRootNode;
                    break;
            }

            if (parentNode != null)
            {
                MethodStack foundNode = parentNode.SearchNodeWithGuid(nodeGuid);
                if (foundNode != null)
                {
                    GroupTreeNodeData rootNode = foundNode.GetRootNodeData();
                    if (rootNode != null)
                    {
                        DraftGroupStateData(new GtNodeDetailedData(rootNodeType, rootNode));
                    }
                    else
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "Couldn't get detailed data from node with guid {0}", nodeGuid);
                    }
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Couldn't find node with guid {0}", nodeGuid);
                }
            }

            SendMessage("Idle");
        }

        private void SendMessage(string message)
        {
            // The handlers run synchronously on the calling thread, which for queued requests is
            // the worker thread.
            var thisEvent = NotifyMessage;
            thisEvent?.Invoke(this, message);
        }

        private void DraftGroupStateData(GroupTreeNodeData groupTreeNodeData)
        {
            var thisEvent = GroupDataChanged;
            thisEvent?.Invoke(this, groupTreeNodeData);
        }

        /// <summary>
        /// Builds only the top level of the control tree: each control group that no other group
        /// contains becomes a child of a new root. The root is assigned before the loop, so a later
        /// call returns early and keeps whatever was built.
        /// </summary>
        internal void CreateControlTree()
        {
            if (_controlRootNode != null)
            {
                return;
            }

            SendMessage("Initialising ControlGroup tree...");
            _controlRootNode = new MethodStack(GetNodeGuid());
            var unparentedIDs = new HashSet<ControlGroupId>(FindControlGroupIdsWithNoParent());
            int totalNodes = unparentedIDs.Count;
            int remainingNodes = totalNodes;
            while (remainingNodes > 0)
            {
                // Progress example: with 4 roots and 3 left, (4 - 3) / 4 * 100 = 25, and adding
                // 0.5 before the cast rounds to the nearest whole percent. The first pass shows 0%
                // and 100% is never shown. Division by zero cannot occur because the loop runs
                // only when totalNodes > 0.
                double ratio = totalNodes - remainingNodes;
                ratio /= totalNodes;
                ratio *= 100;

                SendMessage($"Creating ControlGroup tree ({(int)(ratio + 0.5)}%)...");
                // Each pass takes whichever ID the set yields first, then collects and removes
                // every ID with the same Name, so there is one pass per distinct name. Example:
                // IDs A, A, B give two passes, one node holding both A IDs and one for B.
                string groupName = unparentedIDs.First().Name;
                var childNodeIDs = unparentedIDs.Where(id => id.Name == groupName).ToList();
                unparentedIDs.RemoveWhere(id => id.Name == groupName);

                // A lone ID becomes a ReferenceTree node. Several IDs sharing a name are all
                // passed to one DeviceHelper node.
                if (childNodeIDs.Count == 1)
                {
                    _controlRootNode.ExtractWindow(new ReferenceTree(GetNodeGuid(), childNodeIDs[0]));
                }
                else
                {
                    _controlRootNode.ExtractWindow(new DeviceHelper(GetNodeGuid(), childNodeIDs));
                }

                remainingNodes = unparentedIDs.Count;
            }

            SendMessage("Idle");
        }

        /// <summary>
        /// Roots are all group IDs minus every ID that any group lists as contained. A contained ID
        /// missing from the dictionary is ignored by Remove, and a group listing itself is not a
        /// root.
        /// </summary>
        private static IEnumerable<ControlGroupId> FindControlGroupIdsWithNoParent()
        {
            var allGroups = GroupManager.Instance.GetControlGroupDictionary();
            var allIDs = new HashSet<ControlGroupId>(allGroups.Values.Select(g => g.Id));
            foreach (var group in allGroups.Values)
            {
                foreach (var groupId in group.GetContainedControlGroupIds())
                {
                    allIDs.Remove(groupId);
                }
            }

            return allIDs;
        }

        /// <summary>
        /// Same steps as CreateControlTree, applied to function groups, with its own root and
        /// progress text.
        /// </summary>
        internal void CreateFunctionTree()
        {
            if (_functionRootNode != null)
            {
                return;
            }

            SendMessage("Initialising FunctionGroup tree...");
            _functionRootNode = new MethodStack(GetNodeGuid());
            var unparentedIDs = new HashSet<FunctionGroupId>(FindGroupIdsWithNoParent());
            int totalNodes = unparentedIDs.Count;
            int remainingNodes = totalNodes;
            while (remainingNodes > 0)
            {
                double ratio = totalNodes - remainingNodes;
                ratio /= totalNodes;
                ratio *= 100;

                SendMessage($"Creating FunctionGroup tree ({(int)(ratio + 0.5)}%)...");
                string groupName = unparentedIDs.First().Name;
                var childNodeIDs = unparentedIDs.Where(id => id.Name == groupName).ToList();
                unparentedIDs.RemoveWhere(id => id.Name == groupName);

                // A lone ID becomes a VectorConverter node, given string.Empty as its third
                // argument. Same-named IDs share one MethodEventArgs node.
                if (childNodeIDs.Count == 1)
                {
                    _functionRootNode.ExtractWindow(new VectorConverter(GetNodeGuid(), childNodeIDs[0], string.Empty));
                }
                else
                {
                    _functionRootNode.ExtractWindow(new MethodEventArgs(GetNodeGuid(), childNodeIDs));
                }

                remainingNodes = unparentedIDs.Count;
            }

            SendMessage("Idle");
        }

        private static IEnumerable<FunctionGroupId> FindGroupIdsWithNoParent()
        {
            var allTools = GroupManager.Instance.GetFunctionGroupDictionary();
            var allIDs = new HashSet<FunctionGroupId>(allTools.Values.Select(t => t.Id));
            foreach (var functionGroup in allTools.Values)
            {
                foreach (var functionId in functionGroup.GetContainedFunctionGroupIds())
                {
                    allIDs.Remove(functionId);
                }
            }

            return allIDs;
        }

        /// <summary>
        /// The pre-increment makes the first guid 1. The plain increment is not atomic, so results
        /// are distinct only when all calls come from one thread.
        /// </summary>
        internal int GetNodeGuid()
        {
            return ++_nextNodeGuid;
        }

        private void StartWorker()
        {
            StartWorkerThread();
        }

        private void StartWorkerThread()
        {
            // A background thread does not keep the process alive when the application exits.
            Thread workerThread = new Thread(WorkerThread)
            {
                IsBackground = true,
                Name = "Group Debugger Work Queue Thread",
                Priority = ThreadPriority.Normal
            };
            ThreadManager.Add(workerThread);

            workerThread.Start();
        }

        private void WorkerThread()
        {
            ThreadManager.Add();

            // GetConsumingEnumerable blocks while the queue is empty, so the shutdown flag is
            // re-checked only after the inner loop exits, which here happens when a task throws.
            // Tasks run one at a time in queue order.
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    foreach (var task in _taskQueue.GetConsumingEnumerable())
                    {
                        task.LoadEditor();
                    }
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Error handling worker {0}", ex);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }

            ThreadManager.ClearDebugName();
        }

        private void QueueTask(MethodAttribute task)
        {
            _taskQueue.Add(task);
        }
    }
}
