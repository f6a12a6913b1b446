/*
 * Owns the two debugging trees, one over function groups and one over control groups, and serves
 * requests for them on a background worker. Callers enqueue VectorTable work items, and the worker
 * thread takes them in order. Each item calls back into this class to build a tree, find a node by
 * guid or produce that node's data. Results are published through windowHeader and progress text
 * through optionsCollection. Node guids come from one shared counter, so both trees and every
 * lazily created child draw from the same sequence.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.AssignerGroups;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkServiceManager;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Events;

namespace PRIRORA.AssignerGroups
{
    internal class PageInfo : Singleton<PageInfo>
    {
        /// <summary>
        /// Root of the control-group tree; it stays null until TestProcessAndDisconnectNetwork
        /// runs, and that method's null check means the tree is built only once.
        /// </summary>
        private OptionsScope controlFinder;
        private OptionsScope groupFinder;
        /// <summary>
        /// Last guid handed out; it starts at 0, so the first guid is 1.
        /// </summary>
        private int currentContainer;
        /// <summary>
        /// FIFO queue between callers and the worker; BlockingCollection lets any thread add items
        /// and lets the consumer block while the queue is empty.
        /// </summary>
        private readonly BlockingCollection<VectorTable> linePosition = new BlockingCollection<VectorTable>(new ConcurrentQueue<VectorTable>());

        #region Construction

        public PageInfo()
        {
        }

        #endregion

        private static readonly SeverityTraceSource outputDisposed = new SeverityTraceSource("GroupDebugger");

        internal void TestProcessAndDisconnectNetwork()
        {
            // A tree is built only once; later calls keep the existing nodes, including any
            // children that were already expanded.
            if (controlFinder != null)
            {
                return;
            }

            AddAndDisconnectNetwork("Initialising ControlGroup tree...");

            controlFinder = new OptionsScope(AllocateActivatorAndDisconnectNetwork());

            // Holds the deduplicated root ids; ids that share a Name are grouped into one
            // top-level node below.
            var controlGroupIdHashSet = new HashSet<ControlGroupId>(SortFunctionAndDisconnectNetwork());
            int numControlGroups = controlGroupIdHashSet.Count;
            int numControlGroupsRemaining = numControlGroups;
            while (numControlGroupsRemaining > 0)
            {
                // Progress is the share of ids already used, rounded to the nearest percent: with
                // 8 ids and 5 remaining, 3/8 * 100 = 37.5, and adding 0.5 before truncating gives
                // 38. An empty set skips the loop, so the divisor is never zero.
                double percentageComplete = ((double)(numControlGroups - numControlGroupsRemaining) / (double)numControlGroups) * 100.0;
                AddAndDisconnectNetwork(string.Format("Creating ControlGroup tree ({0}%)...", (int)(percentageComplete + 0.5)));

                // The first remaining id always matches its own name, so each pass removes at
                // least one id and the loop ends.
                var name = controlGroupIdHashSet.First().Name;
                var controlGroupIdsForControlGroup = new List<ControlGroupId>(controlGroupIdHashSet.Where(id => id.Name == name));
                controlGroupIdHashSet.RemoveWhere(id => id.Name == name);

                // A single id becomes a StoreInfo node; several ids with one name become a single
                // ConnectionLayout node.
                if (controlGroupIdsForControlGroup.Count == 1)
                {
                    controlFinder.ReducePackage(new StoreInfo(AllocateActivatorAndDisconnectNetwork(), controlGroupIdsForControlGroup[0]));
                }
                else
                {
                    controlFinder.ReducePackage(new ConnectionLayout(AllocateActivatorAndDisconnectNetwork(), controlGroupIdsForControlGroup));
                }

                numControlGroupsRemaining = controlGroupIdHashSet.Count;
            }

            AddAndDisconnectNetwork("Idle");
        }

        private static IEnumerable<ControlGroupId> SortFunctionAndDisconnectNetwork()
        {
            // Gather all ControlGroupIds in map.
            var controlGroupsDictionary = Singleton<GroupManager>.Instance.GetControlGroupDictionary();
            // The set drops duplicate ids, and Remove below does nothing for an id that is already
            // absent.
            var controlGroupIdHashSet = new HashSet<ControlGroupId>(controlGroupsDictionary.Values.Select(c => c.Id));

            // Remove any ControlGroupIds that are contained by other ControlGroups. What's left are the roots.
            foreach (var controlGroup in controlGroupsDictionary.Values)
            {
                foreach (var containedControlGroupId in controlGroup.GetContainedControlGroupIds())
                {
                    controlGroupIdHashSet.Remove(containedControlGroupId);
                }
            }

            return controlGroupIdHashSet;
        }

        /// <summary>
        /// Mirrors TestProcessAndDisconnectNetwork for function groups: a single id becomes an
        /// AddinContext node with an empty swap point key, and a shared name becomes one
        /// FunctionScope node.
        /// </summary>
        internal void PublishControlAndDisconnectNetwork()
        {
            if (groupFinder != null)
            {
                return;
            }

            AddAndDisconnectNetwork("Initialising FunctionGroup tree...");

            groupFinder = new OptionsScope(AllocateActivatorAndDisconnectNetwork());

            var functionGroupIdHashSet = new HashSet<FunctionGroupId>(UncheckBookmarkAndDisconnectNetwork());
            int numFunctionGroups = functionGroupIdHashSet.Count;
            int numFunctionGroupsRemaining = numFunctionGroups;
            while (numFunctionGroupsRemaining > 0)
            {
                double percentageComplete = ((double)(numFunctionGroups - numFunctionGroupsRemaining) / (double)numFunctionGroups) * 100.0;
                AddAndDisconnectNetwork(string.Format("Creating FunctionGroup tree ({0}%)...", (int)(percentageComplete + 0.5)));

                var name = functionGroupIdHashSet.First().Name;
                var functionGroupIdsForFunctionGroup = new List<FunctionGroupId>(functionGroupIdHashSet.Where(id => id.Name == name));
                functionGroupIdHashSet.RemoveWhere(id => id.Name == name);

                if (functionGroupIdsForFunctionGroup.Count == 1)
                {
                    groupFinder.ReducePackage(new AddinContext(AllocateActivatorAndDisconnectNetwork(), functionGroupIdsForFunctionGroup[0], string.Empty));
                }
                else
                {
                    groupFinder.ReducePackage(new FunctionScope(AllocateActivatorAndDisconnectNetwork(), functionGroupIdsForFunctionGroup));
                }

                numFunctionGroupsRemaining = functionGroupIdHashSet.Count;
            }

            AddAndDisconnectNetwork("Idle");
        }

        private static IEnumerable<FunctionGroupId> UncheckBookmarkAndDisconnectNetwork()
        {
            // Gather all FunctionGroupIds in map.
            var functionGroupsDictionary = Singleton<GroupManager>.Instance.GetFunctionGroupDictionary();
            var functionGroupIdHashSet = new HashSet<FunctionGroupId>(functionGroupsDictionary.Values.Select(g => g.Id));

            // Remove any FunctionGroupIds that are contained by other FunctionGroups. What's left are the roots.
            foreach (var functionGroup in functionGroupsDictionary.Values)
            {
                foreach (var containedFunctionGroupId in functionGroup.GetContainedFunctionGroupIds())
                {
                    functionGroupIdHashSet.Remove(containedFunctionGroupId);
                }
            }

            return functionGroupIdHashSet;
        }

        public static bool FormatNetworkAndDisconnectNetwork
        {
            get
            {
                return Options.Options.HasGroupDebugging;
            }
        }

        /// <summary>
        /// Both events are raised synchronously on the thread that runs the request, which for
        /// queued items is the worker thread.
        /// </summary>
        public event EventHandler<string> optionsCollection;
        public event EventHandler<GroupTreeNodeData> windowHeader;

        /// <summary>
        /// These entry points only enqueue work; each request runs later on the worker, in the
        /// order it was submitted.
        /// </summary>
        public void EditReferenceAndDisconnectNetwork(RootNodeType activeManager)
        {
            RegisterPageAndDisconnectNetwork(new StreamLayout(activeManager));
        }

        public void LoadDialogAndDisconnectNetwork(RootNodeType activeManager, int wrapperSet)
        {
            RegisterPageAndDisconnectNetwork(new DatabaseStack(activeManager, wrapperSet));
        }

        public void OrderSolutionAndDisconnectNetwork(RootNodeType activeManager, int wrapperSet)
        {
            RegisterPageAndDisconnectNetwork(new SolutionStack(activeManager, wrapperSet));
        }

        /// <summary>
        /// Every call starts another consumer thread on the same queue.
        /// </summary>
        public void AllocateProcessAndDisconnectNetwork()
        {
            PublishIconAndDisconnectNetwork();
        }

        /// <summary>
        /// Builds the requested tree on first use, then publishes its root node data; an unknown
        /// root type is logged and nothing is published.
        /// </summary>
        internal void AllocateSolutionAndDisconnectNetwork(RootNodeType activeManager)
        {
            switch (activeManager)
            {
                case (RootNodeType.Function):
                {
                    if (groupFinder == null)
                    {
                        PublishControlAndDisconnectNetwork();
                    }

                    if (groupFinder != null)
                    {
                        UncheckClientAndDisconnectNetwork(new GtRootNodeData(groupFinder.Guid, activeManager));
                    }
                }
                break;

                case (RootNodeType.Control):
                {
                    if (controlFinder == null)
                    {
                        TestProcessAndDisconnectNetwork();
                    }

                    if (controlFinder != null)
                    {
                        UncheckClientAndDisconnectNetwork(new GtRootNodeData(controlFinder.Guid, activeManager));
                    }
                }
                break;

                default:
                {
                    outputDisposed.TraceEvent(TraceEventType.Error, 0, "Unknown root node type {0}", activeManager);
                }
                break;
            }
        }

        /// <summary>
        /// Finds the node by guid and publishes its child data; for AddinContext nodes this is when
        /// children are first created. A tree that has not been built yet, or any other root type,
        /// publishes and logs nothing but still reports Idle.
        /// </summary>
        internal void HideAndDisconnectNetwork(RootNodeType activeManager, int wrapperSet)
        {
            AddAndDisconnectNetwork("Finding children...");

            OptionsScope scope = null;

            switch (activeManager)
            {
                case (RootNodeType.Function):
                {
                    scope = groupFinder;
                }
                break;

                case (RootNodeType.Control):
                {
                    scope = controlFinder;
                }
                break;
            }

            if (scope != null)
            {
                var scope2 = scope.SelectDomain(wrapperSet);
                if (scope2 != null)
                {
                    GtNodeChildData childData = scope2.AddDeployment();
                    if (childData != null)
                    {
                        UncheckClientAndDisconnectNetwork(childData);
                    }
                    else
                    {
                        outputDisposed.TraceEvent(TraceEventType.Error, 0, "Couldn't get child data from node with guid {0}", wrapperSet);
                    }
                }
                else
                {
                    outputDisposed.TraceEvent(TraceEventType.Error, 0, "Couldn't find node with guid {0}", wrapperSet);
                }
            }

            AddAndDisconnectNetwork("Idle");
        }

        /// <summary>
        /// Uses the same lookup as HideAndDisconnectNetwork, but wraps the node's detailed data
        /// with the root type.
        /// </summary>
        internal void UpdateServerAndDisconnectNetwork(RootNodeType activeManager, int wrapperSet)
        {
            AddAndDisconnectNetwork("Finding detailed data...");

            OptionsScope scope = null;

            switch (activeManager)
            {
                case (RootNodeType.Function):
                {
                    scope = groupFinder;
                }
                break;

                case (RootNodeType.Control):
                {
                    scope = controlFinder;
                }
                break;
            }

            if (scope != null)
            {
                var node = scope.SelectDomain(wrapperSet);
                if (node != null)
                {
                    var nodeData = node.PrintCommand();
                    if (nodeData != null)
                    {
                        UncheckClientAndDisconnectNetwork(new GtNodeDetailedData(activeManager, nodeData));
                    }
                    else
                    {
                        outputDisposed.TraceEvent(TraceEventType.Error, 0, "Couldn't get detailed data from node with guid {0}", wrapperSet);
                    }
                }
                else
                {
                    outputDisposed.TraceEvent(TraceEventType.Error, 0, "Couldn't find node with guid {0}", wrapperSet);
                }
            }

            AddAndDisconnectNetwork("Idle");
        }

        /// <summary>
        /// Copying the delegate to a local before the null check keeps a handler removed in between
        /// from causing a null call.
        /// </summary>
        private void AddAndDisconnectNetwork(string activeManager)
        {
            EventHandler<string> handler = optionsCollection;
            if (handler != null)
            {
                handler(this, activeManager);
            }
        }

        private void UncheckClientAndDisconnectNetwork(GroupTreeNodeData activeManager)
        {
            EventHandler<GroupTreeNodeData> handler = windowHeader;
            if (handler != null)
            {
                handler(this, activeManager);
            }
        }

        internal int AllocateActivatorAndDisconnectNetwork()
        {
            return ++currentContainer;
        }

        private void PublishIconAndDisconnectNetwork()
        {
            DisposeSelectionAndDisconnectNetwork();
        }

        private void DisposeSelectionAndDisconnectNetwork()
        {
            // Because it is a background thread, it does not keep the process alive at exit.
            var thread = new System.Threading.Thread(ViewDialogAndDisconnectNetwork) {IsBackground = true, Name = "Group Debugger Work Queue Thread", Priority = System.Threading.ThreadPriority.Normal};
            ThreadManager.Add(thread);
            thread.Start();
        }

        private void ViewDialogAndDisconnectNetwork()
        {
            ThreadManager.Add();
            // The shutdown flag is checked only when the consuming loop ends; after a logged
            // exception that is not rethrown, consumption resumes on the same queue and the failed
            // item is not retried.
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    // Removes each item as it is yielded and blocks while the queue is empty.
                    foreach (var work in linePosition.GetConsumingEnumerable())
                    {
                        work.ReplaceControl();
                    }
                }
                catch (Exception error)
                {
                    outputDisposed.TraceEvent(TraceEventType.Error, 0, "Error handling worker {0}", error);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        // Rethrowing ends this worker loop with the exception unhandled on its
                        // thread.
                        throw;
                    }
                }
            }
            ThreadManager.ClearDebugName();
        }

        private void RegisterPageAndDisconnectNetwork(VectorTable activeManager)
        {
            linePosition.Add(activeManager);
        }
    }
}
