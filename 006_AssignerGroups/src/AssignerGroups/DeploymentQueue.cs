/*
 * Takes group-debugger requests from a blocking first-in first-out queue on a background worker
 * thread and publishes the results through two events: nextMessage for status text and
 * activeOutput for node data. OpenCommand, TestDrive and QuoteProject only wrap a request in a
 * work item and queue it, and nothing is processed until InsertPlugin starts the worker. The first
 * root request for the Function or Control type builds that tree from the group manager's
 * dictionaries and caches it in a field. Later child or detail requests search the cached tree by
 * guid. Guids for both trees come from one counter, so no two nodes built here share a guid.
 */
namespace PRIRORA.AssignerGroups
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using Options;
    using PRIRORA.AssignerGroups;
    using PRIRORA.CmdInterp;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    class DeploymentQueue : Singleton<DeploymentQueue>
    {
        /// <summary>
        /// Carries status text such as build progress and Idle. As with activeOutput, handlers run
        /// synchronously on the thread that is running the request.
        /// </summary>
        public event EventHandler<string> nextMessage;
        public event EventHandler<GroupTreeNodeData> activeOutput;

        /// <summary>
        /// The caller gets no result here; the answer comes later through activeOutput, once the
        /// worker runs the queued item.
        /// </summary>
        public void OpenCommand(RootNodeType rootNodeType)
        {
            Enqueue(new ContextQueue(rootNodeType));
        }
        public void TestDrive(RootNodeType rootNodeType, int nodeGuid)
        {
            Enqueue(new ClientEditor(rootNodeType, nodeGuid));
        }
        public void QuoteProject(RootNodeType rootNodeType, int nodeGuid)
        {
            Enqueue(new PartitionConverter(rootNodeType, nodeGuid));
        }
        public void InsertPlugin()
        {
            Start();
        }

        /// <summary>
        /// Builds the tree for the requested root on first use and reports only its root guid,
        /// leaving children to later requests. An unknown root type is traced as an error and
        /// nothing is reported.
        /// </summary>
        internal void ConnectImage(RootNodeType rootNodeType)
        {
            switch (rootNodeType)
            {
                case RootNodeType.Function:
                    if (m_functionGroupRootNodeTreeEntry == null)
                    {
                        ViewVector();
                    }

                    if (m_functionGroupRootNodeTreeEntry != null)
                        ReportNodeData(new GtRootNodeData(
                            m_functionGroupRootNodeTreeEntry.Guid, rootNodeType));
                    break;

                case RootNodeType.Control:
                    if (m_controlGroupRootNodeTreeEntry == null)
                    {
                        BatchBuildGroup();
                    }

                    if (m_controlGroupRootNodeTreeEntry != null)
                        ReportNodeData(new GtRootNodeData(
                            m_controlGroupRootNodeTreeEntry.Guid, rootNodeType));
                    break;

                default:
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Unknown root node type {0}", rootNodeType);
                    break;
            }
        }

        /// <summary>
        /// Reports the direct children of nodeGuid in a tree that is already built. If no root
        /// request has built that tree yet, or the root type is unknown, node stays null and only
        /// the two status messages are sent, with nothing traced. A guid that is not found, or a
        /// node that returns no child data, is traced as an error. Status returns to Idle in every
        /// case.
        /// </summary>
        internal void JoinQueue(RootNodeType rootNodeType, int nodeGuid)
        {
            ReportStatus("Finding children...");
            TeltanexConverter node = null;
            switch (rootNodeType)
            {
                case RootNodeType.Function:
                    node = m_functionGroupRootNodeTreeEntry;
                    break;
                case RootNodeType.Control:
                    node = m_controlGroupRootNodeTreeEntry;
                    break;
            }

            if (node != null)
            {
                TeltanexConverter foundNode = node.GenerateAspect(nodeGuid);
                if (foundNode != null)
                {
                    GtNodeChildData childData = foundNode.EditFile();
                    if (childData != null)
                    {
                        ReportNodeData(childData);
                    }
                    else
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0,
                            "Couldn't get child data from node with guid {0}", nodeGuid);
                    }
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Couldn't find node with guid {0}", nodeGuid);
                }
            }
            
            ReportStatus("Idle");
        }
        /// <summary>
        /// Does the same lookup as JoinQueue but reports the node's detailed data, wrapped together
        /// with the root type it was requested under.
        /// </summary>
        internal void AttachCondition(RootNodeType rootNodeType, int nodeGuid)
        {
            ReportStatus("Finding detailed data...");
            TeltanexConverter node = null;
            switch (rootNodeType)
            {
                case RootNodeType.Function:
                    node = m_functionGroupRootNodeTreeEntry;
                    break;
                case RootNodeType.Control:
                    node = m_controlGroupRootNodeTreeEntry;
                    break;
            }

            if (node != null)
            {
                TeltanexConverter foundNode = node.GenerateAspect(nodeGuid);
                if (foundNode != null)
                {
                    GroupTreeNodeData detailedData = foundNode.UnregisterPane();
                    if (detailedData != null)
                    {
                        ReportNodeData(new GtNodeDetailedData(rootNodeType, detailedData));
                    }
                    else
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0,
                            "Couldn't get detailed data from node with guid {0}", nodeGuid);
                    }
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Couldn't find node with guid {0}", nodeGuid);
                }
            }
            
            ReportStatus("Idle");
        }

        private void ReportStatus(string message)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call can't cause a null reference.
            var nextMessage = this.nextMessage;
            if (nextMessage != null)
                nextMessage(this, message);
        }

        private void ReportNodeData(GroupTreeNodeData data)
        {
            var activeOutput = this.activeOutput;
            if (activeOutput != null)
                activeOutput(this, data);
        }

        private TeltanexConverter m_functionGroupRootNodeTreeEntry;

        private TeltanexConverter m_controlGroupRootNodeTreeEntry;

        /// <summary>
        /// Starts at zero, so the first guid handed out is 1. For example, if the Control tree is
        /// built first, its root gets 1, its top-level children get 2, 3 and so on, and the
        /// Function root later gets the next number.
        /// </summary>
        private int m_lastGuid;

        internal int SelectAddin()
        {
            return ++m_lastGuid;
        }

        private void Start()
        {
            StartWorkerThread();
        }

        private void StartWorkerThread()
        {
            // A background thread does not keep the process alive once all foreground threads have
            // ended.
            var deploymentQueueThread = new Thread(ProcessQueue)
                                            {IsBackground = true, Name = "Group Debugger Work Queue Thread", Priority = ThreadPriority.Normal};
            ThreadManager.Add(deploymentQueueThread);

            deploymentQueueThread.Start();
        }

        private void ProcessQueue()
        {
            ThreadManager.Add();
            // The foreach waits for items and ends only once the collection is marked complete for
            // adding. After a caught exception, the loop checks the shutdown flag again and goes
            // back to consuming.
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    foreach (QueueConverter deployment in m_deploymentQueueStore.GetConsumingEnumerable())
                    {
                        deployment.DeleteStore();
                    }
                }
                catch (Exception e)
                {
                    // A failing work item is traced and the worker moves on to later items, unless
                    // the process is set to terminate on unhandled exceptions, in which case the
                    // exception is rethrown out of the thread.
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Error handling worker {0}", e);
                    if(ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
            }
            ThreadManager.ClearDebugName();
        }

        private void Enqueue(QueueConverter work)
        {
            m_deploymentQueueStore.Add(work);
        }

        /// <summary>
        /// Backed by a ConcurrentQueue, so items come out in the order they were added, and Add may
        /// be called from any thread.
        /// </summary>
        private readonly BlockingCollection<QueueConverter> m_deploymentQueueStore =
            new BlockingCollection<QueueConverter>(new ConcurrentQueue<QueueConverter>());

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("GroupDebugger");
        public static bool FindBitmap
        {
            get { return Options.HasGroupDebugging; }
        }

        /// <summary>
        /// Builds the ControlGroup tree as a root with one child per distinct top-level group name.
        /// A name used by several groups becomes one SolutionSettings child holding all of them,
        /// and a name used once becomes an OutlineService child. For example, top-level ids named
        /// A, A and B give two children. Child order follows HashSet enumeration, which is not
        /// sorted.
        /// </summary>
        internal void BatchBuildGroup()
        {
            // Returns at once if the tree is already built, so repeated root requests reuse the
            // cached tree.
            if (m_controlGroupRootNodeTreeEntry != null) return;

            ReportStatus("Initialising ControlGroup tree...");

            m_controlGroupRootNodeTreeEntry = new TeltanexConverter(SelectAddin());

            var nodeIdsInGroups = new HashSet<ControlGroupId>(GetNodeIdsInGroups());

            int remainingCount = nodeIdsInGroups.Count;

            int totalNumberOfGroups = remainingCount;
            while (remainingCount > 0)
            {
                // The total is the number of ids, not names. For example, with 8 ids and 5
                // remaining, (8-5)/8*100 = 37.5, and adding 0.5 before truncating gives 38%. The
                // division can't be by zero because the loop only runs while ids remain.
                double currentPercentage = (((double)(totalNumberOfGroups - remainingCount)) / totalNumberOfGroups) * 100;
                ReportStatus(string.Format("Creating ControlGroup tree ({0}%)...", (int)(currentPercentage + 0.5)));
                string groupName = nodeIdsInGroups.First().Name;

                var filterCriteria = new ControlGroupNameFilter {GroupName = groupName};

                // Both filters test the same name, so the ids copied into the child are exactly
                // those removed from the set. The first id always matches, so each pass shrinks
                // the set and the loop ends.
                List<ControlGroupId> filteredGroups = nodeIdsInGroups.Where(filterCriteria.IsMatch).ToList();
                nodeIdsInGroups.RemoveWhere(filterCriteria.ShouldRemove);

                if(filteredGroups.Count == 1)
                    m_controlGroupRootNodeTreeEntry.SplitBookmark(
                        new OutlineService(SelectAddin(), filteredGroups[0]));
                else
                    m_controlGroupRootNodeTreeEntry.SplitBookmark(new SolutionSettings(SelectAddin(), filteredGroups));

                remainingCount = nodeIdsInGroups.Count;
            }

            ReportStatus("Idle");
        }

        /// <summary>
        /// Keeps only the groups that no other group contains. For example, if X contains Y and Z
        /// stands alone, the result is X and Z. Contained ids that are not in the dictionary are
        /// ignored by Remove.
        /// </summary>
        private static IEnumerable<ControlGroupId> GetNodeIdsInGroups()
        {
            Dictionary<ulong, ControlGroup> controlGroupDictionary =
                Singleton<GroupManager>.Instance.GetControlGroupDictionary();

            var groupNodeIds =
                new HashSet<ControlGroupId>(
                    controlGroupDictionary.Values.Select(group => group.Id));

            foreach (ControlGroup group in controlGroupDictionary.Values)
            {
                foreach (ControlGroupId containedGuidId in group.GetContainedControlGroupIds())
                {
                    groupNodeIds.Remove(containedGuidId);
                }
            }

            return groupNodeIds;
        }

        /// <summary>
        /// Function-tree version of BatchBuildGroup with the same grouping by name. A single group
        /// becomes an AssemblyProvider child, and several groups with one name become one
        /// OptionsDesigner child.
        /// </summary>
        internal void ViewVector()
        {
            if (m_functionGroupRootNodeTreeEntry != null) return;

            ReportStatus("Initialising FunctionGroup tree...");

            m_functionGroupRootNodeTreeEntry = new TeltanexConverter(SelectAddin());

            var nodeIdsInGroups = new HashSet<FunctionGroupId>(GetFunctionNodeIdsInGroups());

            int remainingCount = nodeIdsInGroups.Count;

            int totalNumberOfGroups = remainingCount;
            while (remainingCount > 0)
            {
                double currentPercentage = (((double)(totalNumberOfGroups - remainingCount)) / totalNumberOfGroups)*100;
                ReportStatus(string.Format("Creating FunctionGroup tree ({0}%)...", (int)(currentPercentage + 0.5)));
                string groupName = nodeIdsInGroups.First().Name;

                var filterCriteria = new FunctionGroupNameFilter {GroupName = groupName};

                List<FunctionGroupId> filteredGroups = nodeIdsInGroups.Where(filterCriteria.IsMatch).ToList();
                nodeIdsInGroups.RemoveWhere(filterCriteria.ShouldRemove);

                if (filteredGroups.Count == 1)
                    m_functionGroupRootNodeTreeEntry.SplitBookmark(
                        new AssemblyProvider(SelectAddin(), filteredGroups[0], string.Empty));
                else
                    m_functionGroupRootNodeTreeEntry.SplitBookmark(new OptionsDesigner(SelectAddin(), filteredGroups));

                remainingCount = nodeIdsInGroups.Count;
            }

            ReportStatus("Idle");
        }
        private static IEnumerable<FunctionGroupId> GetFunctionNodeIdsInGroups()
        {
            Dictionary<ulong, FunctionGroup> functionGroupDictionary =
                Singleton<GroupManager>.Instance.GetFunctionGroupDictionary();

            var groupNodeIds =
                new HashSet<FunctionGroupId>(
                    functionGroupDictionary.Values.Select(group => group.Id));

            foreach (FunctionGroup group in functionGroupDictionary.Values)
            {
                foreach (FunctionGroupId containedGuidId in group.GetContainedFunctionGroupIds())
                {
                    groupNodeIds.Remove(containedGuidId);
                }
            }

            return groupNodeIds;
        }

        /// <summary>
        /// IsMatch and ShouldRemove test the same condition, which keeps the selected ids and the
        /// removed ids identical.
        /// </summary>
        private sealed class ControlGroupNameFilter
        {
            public string GroupName;
            internal bool IsMatch(ControlGroupId groupId)
            {
                return groupId.Name == this.GroupName;
            }

            internal bool ShouldRemove(ControlGroupId groupId)
            {
                return groupId.Name == this.GroupName;
            }
        }

        private sealed class FunctionGroupNameFilter
        {
            public string GroupName;
            internal bool IsMatch(FunctionGroupId groupId)
            {
                return groupId.Name == this.GroupName;
            }

            internal bool ShouldRemove(FunctionGroupId groupId)
            {
                return groupId.Name == this.GroupName;
            }
        }
    }
}
