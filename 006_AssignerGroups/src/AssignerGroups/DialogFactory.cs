/*
 * Builds two trees of StubDesigner nodes on demand, one rooted at function groups and one at
 * control groups, from the GroupManager's group dictionaries, and answers requests for root, child
 * and detailed node data. The public request methods do no work themselves: each wraps its request
 * in a PathLayout item and adds it to a blocking queue. ClearLine starts a background thread that
 * drains the queue and calls each item's EnableQueue, which calls back into QuoteGroup, OrderImage
 * or DisableTextFile on the singleton. Results leave through the NodeChildData event and progress
 * text through DisplayStatus, so both are raised on the worker thread, and queued requests wait
 * until ClearLine has been called.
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

using Options;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// This class builds the group debugging node trees and processes queued requests for their data.
    /// </summary>
    class DialogFactory : Singleton<DialogFactory>
    {
        /// <summary>
        /// Used only to report errors: unknown root types, nodes or data that can't be found, and
        /// exceptions thrown while handling a queued item.
        /// </summary>
        private static readonly SeverityTraceSource sSeveritySource = new SeverityTraceSource("GroupDebugger");

        /// <summary>
        /// Raised with short progress text such as "Finding children..." and always ends a build or
        /// lookup with "Idle".
        /// </summary>
        public event EventHandler<string> DisplayStatus;
        public event EventHandler<GroupTreeNodeData> NodeChildData;

        /// <summary>
        /// Shared by both trees, so every node built through ExtractMenu gets a distinct guid; the
        /// pre-increment makes the first guid 1.
        /// </summary>
        private int nextId;

        /// <summary>
        /// The ConcurrentQueue backing keeps items in first-in first-out order; Add may be called
        /// from any thread, and the consumer blocks while the collection is empty.
        /// </summary>
        private readonly BlockingCollection<PathLayout> queue = new BlockingCollection<PathLayout>(new ConcurrentQueue<PathLayout>());

        /// <summary>
        /// Roots of the two trees; null means not built yet, and once set the build methods return
        /// early, so each tree is built at most once.
        /// </summary>
        private StubDesigner FunctionControlNode;
        private StubDesigner ControlNode;

        public static bool PrintProject
        {
            get { return Options.Options.HasGroupDebugging; }
        }

        /// <summary>
        /// Send the root data back to the client
        /// </summary>
        /// <param name="outputID">The type of root node requested</param>
        public void ProcessStore(RootNodeType outputID)
        {
            // Returns at once; the root data is sent later from the worker thread through
            // NodeChildData.
            EditDockingPane(new StreamList(outputID));
        }

        /// <summary>
        /// Send the children data for the node specified by nodeGuid back to the client
        /// </summary>
        /// <param name="outputID">The type of root node requested</param>
        /// <param name="nodeGuid">The guid of the node to get the child data for</param>
        public void OpenControl(RootNodeType outputID, int nodeGuid)
        {
            // The DatabaseSet item calls OrderImage on the worker thread; it does not build the
            // tree, so this finds nothing until a root request for the same type has run.
            EditDockingPane(new DatabaseSet(outputID, nodeGuid));
        }

        /// <summary>
        /// Send the detailed children data for the node specified by nodeGuid back to the client
        /// </summary>
        /// <param name="outputID">The type of root node requested</param>
        /// <param name="nodeGuid">The guid of the node to get the child data for</param>
        public void FreeDirectory(RootNodeType outputID, int nodeGuid)
        {
            // The WindowSite item calls DisableTextFile on the worker thread.
            EditDockingPane(new WindowSite(outputID, nodeGuid));
        }

        /// <summary>
        /// Each call starts another consumer thread on the same queue, so after several calls items
        /// can be handled on different threads at the same time.
        /// </summary>
        public void ClearLine()
        {
            DeployDevice();
        }

        /// <summary>
        /// Create a node tree representation with FunctionNodes as root if the node tree for FunctionNodes has not been
        /// built.
        /// This is done at first time client requests for root data.
        /// </summary>
        internal void PrintFunction()
        {
            if (this.FunctionControlNode != null)
            {
                return;
            }

            this.FindLine("Initialising FunctionGroup tree...");

            // The root takes its guid before any child node is created, so it gets the lowest guid
            // of its tree.
            this.FunctionControlNode = new StubDesigner(ExtractMenu());

            // Holds only top-level ids; see GenerateSelection.
            var functionGroupIds = new HashSet<FunctionGroupId>(GenerateSelection());
            var initialChildCount = functionGroupIds.Count;
            var currentChildCount = initialChildCount;

            // Each pass takes the name of the first remaining id, gathers every id sharing that
            // name and removes them, so the loop always ends; a name with one id becomes a
            // TreeNodeLayout, a name shared by several becomes one TemplateSettings node.
            while (currentChildCount > 0)
            {
                var outputID = functionGroupIds.First().Name;

                // The loop only runs while ids remain, so initialChildCount is never zero here;
                // with 8 ids and 7 left this gives 12.5, which the +0.5 and truncation turn into
                // "13%".
                var percentComplete = (initialChildCount - currentChildCount) / (double)initialChildCount * 100;
                this.FindLine(string.Format("Creating FunctionGroup tree ({0}%)...", (int)(percentComplete + 0.5)));

                // ToList is needed because Where is lazy: without it, the RemoveWhere below would
                // empty the set before the query ran and the list would come out empty.
                var rootManagingNodes = functionGroupIds.Where(uidControl => uidControl.Name == outputID).ToList();

                functionGroupIds.RemoveWhere(uidControl => uidControl.Name == outputID);

                if (rootManagingNodes.Count == 1)
                {
                    this.FunctionControlNode.PrintPane(new TreeNodeLayout(this.ExtractMenu(), rootManagingNodes[0], string.Empty));
                }
                else
                {
                    this.FunctionControlNode.PrintPane(new TemplateSettings(this.ExtractMenu(), rootManagingNodes));
                }

                currentChildCount = functionGroupIds.Count;
            }

            this.FindLine("Idle");
        }

        private static IEnumerable<FunctionGroupId> GenerateSelection()
        {
            // Starts from every group id and removes each id that some group lists as contained,
            // leaving the top-level groups; for example, if A contains B and B contains C, only A
            // remains, and if every group is contained by another the result is empty and the tree
            // is just its root.
            var allNodes = Singleton<GroupManager>.Instance.GetFunctionGroupDictionary();

            var functionGroupIds = new HashSet<FunctionGroupId>(allNodes.Values.Select(tn => tn.Id));

            //Remove any found children as they are referenced from other nodes and should not be included
            foreach (var node in allNodes.Values)
            {
                foreach (var child in node.GetContainedFunctionGroupIds())
                {
                    functionGroupIds.Remove(child);
                }
            }

            return functionGroupIds;
        }



        /// <summary>
        /// Create a node tree representation with ControlNodes as root if the node tree for ControlNodes has not been
        /// built.
        /// This is done at first time client requests for root data.
        /// </summary>
        internal void QuoteSymbol()
        {
            if (this.ControlNode != null)
            {
                return;
            }

            this.FindLine("Initialising ControlGroup tree...");

            this.ControlNode = new StubDesigner(ExtractMenu());

            // Top-level control groups only, found the same way as in GenerateSelection.
            var controlGroupIds = new HashSet<ControlGroupId>(OrderActivator());
			
            var initialChildCount = controlGroupIds.Count;
            var currentChildCount = initialChildCount;

            while (currentChildCount > 0)
            {
                var outputID = controlGroupIds.First().Name;

                var percentComplete = (initialChildCount - currentChildCount) / (double)initialChildCount * 100;
                this.FindLine(string.Format("Creating ControlGroup tree ({0}%)...", (int)(percentComplete + 0.5)));

                var rootManagingNodes = controlGroupIds.Where(uidControl => uidControl.Name == outputID).ToList();

                controlGroupIds.RemoveWhere(uidControl => uidControl.Name == outputID);

                if (rootManagingNodes.Count == 1)
                {
                    // Built like the function tree, except that single-name groups become
                    // ActivatorQueue nodes and shared names become TextFileFactory nodes.
                    this.ControlNode.PrintPane(new ActivatorQueue(this.ExtractMenu(), rootManagingNodes[0]));
                }
                else
                {
                    this.ControlNode.PrintPane(new TextFileFactory(this.ExtractMenu(), rootManagingNodes));
                }

                currentChildCount = controlGroupIds.Count;
            }

            this.FindLine("Idle");
        }

        private static IEnumerable<ControlGroupId> OrderActivator()
        {
            var groupDictionary = Singleton<GroupManager>.Instance.GetControlGroupDictionary();
            var produceLoginTree = new HashSet<ControlGroupId>(groupDictionary.Values.Select(tn => tn.Id));

            foreach (var node in groupDictionary.Values)
            {
                foreach (var child in node.GetContainedControlGroupIds())
                {
                    produceLoginTree.Remove(child);
                }
            }

            return produceLoginTree;
        }

        /// <summary>
        /// Builds the requested tree on first use, then sends only the root's guid and type; any
        /// other root type is logged and nothing is sent.
        /// </summary>
        internal void QuoteGroup(RootNodeType outputID)
        {
            switch (outputID)
            {
                case RootNodeType.Control:
                    if (this.ControlNode == null)
                    {
                        this.QuoteSymbol();
                    }

                    // QuoteSymbol returns with ControlNode set unless it throws, in which case the
                    // exception goes up to the worker loop.
                    if (this.ControlNode != null)
                    {
                        this.DisposeTemplate(new GtRootNodeData(this.ControlNode.Guid, outputID));
                    }

                    break;
                case RootNodeType.Function:
                    if (this.FunctionControlNode == null)
                    {
                        this.PrintFunction();
                    }

                    if (this.FunctionControlNode != null)
                    {
                        this.DisposeTemplate(new GtRootNodeData(this.FunctionControlNode.Guid, outputID));
                    }

                    break;
                default:
                    sSeveritySource.TraceEvent(TraceEventType.Error, 0, "Unknown root node type {0}", outputID);
                    break;
            }
        }

        internal void OrderImage(RootNodeType outputID, int nodeGuid)
        {
            this.FindLine("Finding children...");

            StubDesigner newRootNode = null;

            // An unknown type or an unbuilt tree leaves newRootNode null, and then nothing is sent
            // and no error is logged; only the status goes back to "Idle".
            switch (outputID)
            {
                case RootNodeType.Function:
                    newRootNode = this.FunctionControlNode;
                    break;
                case RootNodeType.Control:
                    newRootNode = this.ControlNode;
                    break;
            }

            if (newRootNode != null)
            {
                // Depth-first search from the root, returning the first node whose guid matches.
                var foundNode = newRootNode.InsertView(nodeGuid);

                if (foundNode != null)
                {
                    // The reply holds the node's guid plus one summary per direct child, not the
                    // grandchildren.
                    var data = foundNode.SortPartition();

                    if (data != null)
                    {
                        this.DisposeTemplate(data);
                    }
                    else
                    {
                        sSeveritySource.TraceEvent(TraceEventType.Error, 0, "Couldn't get child data from node with guid {0}", nodeGuid);
                    }
                }
                else
                {
                    sSeveritySource.TraceEvent(TraceEventType.Error, 0, "Couldn't find node with guid {0}", nodeGuid);
                }
            }

            this.FindLine("Idle");
        }

        internal void DisableTextFile(RootNodeType outputID, int nodeGuid)
        {
            this.FindLine("Finding detailed data...");

            StubDesigner newRootNode = null;

            switch (outputID)
            {
                case RootNodeType.Function:
                    newRootNode = this.FunctionControlNode;
                    break;
                case RootNodeType.Control:
                    newRootNode = this.ControlNode;
                    break;
            }

            if (newRootNode != null)
            {
                var foundNode = newRootNode.InsertView(nodeGuid);

                if (foundNode != null)
                {
                    var nodeData = foundNode.ListAspect();

                    if (nodeData != null)
                    {
                        // Unlike child data, the detailed data is wrapped together with the root
                        // type it came from.
                        this.DisposeTemplate(new GtNodeDetailedData(outputID, nodeData));
                    }
                    else
                    {
                        sSeveritySource.TraceEvent(TraceEventType.Error, 0, "Couldn't get detailed data from node with guid {0}", nodeGuid);
                    }
                }
                else
                {
                    sSeveritySource.TraceEvent(TraceEventType.Error, 0, "Couldn't find node with guid {0}", nodeGuid);
                }
            }

            this.FindLine("Idle");
        }

        private void FindLine(string outputID)
        {
            // Copying the delegate to a local means a subscriber that leaves between the null
            // check and the call can't cause a NullReferenceException.
            var handler = this.DisplayStatus;
            if (handler != null)
            {
                handler(this, outputID);
            }
        }

        private void DisposeTemplate(GroupTreeNodeData outputID)
        {
            var handler = this.NodeChildData;
            if (handler != null)
            {
                handler(this, outputID);
            }
        }

        /// <summary>
        /// Called from the worker thread while trees are built, and by node constructors that
        /// receive this factory's ids.
        /// </summary>
        internal int ExtractMenu()
        {
            return ++nextId;
        }

        private void DeployDevice()
        {
            BatchBuildControl();
        }

        private void BatchBuildControl()
        {
            // As a background thread it won't keep the process alive at exit.
            var thread = new Thread(this.IncreaseDevice) { IsBackground = true, Name = "Group Debugger Work Queue Thread", Priority = ThreadPriority.Normal };
            ThreadManager.Add(thread);
            thread.Start();
        }

        private void IncreaseDevice()
        {
            ThreadManager.Add();

            // The shutdown flag is read only when the foreach ends, which happens after a caught
            // exception or once the collection is marked complete for adding;
            // GetConsumingEnumerable blocks between items.
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    foreach (var item in this.queue.GetConsumingEnumerable())
                    {
                        item.EnableQueue();
                    }
                }
                catch (Exception e)
                {
                    sSeveritySource.TraceEvent(TraceEventType.Error, 0, "Error handling worker {0}", e);

                    // Otherwise the exception is only logged and the outer loop resumes consuming,
                    // so one failing item does not stop the worker.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }

            ThreadManager.ClearDebugName();
        }

        private void EditDockingPane(PathLayout outputID)
        {
            this.queue.Add(outputID);
        }
    }
}
