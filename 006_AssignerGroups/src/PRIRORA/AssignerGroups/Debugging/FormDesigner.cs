namespace PRIRORA.AssignerGroups.Debugging
{
    using AssignerLib;
    using PRIRORA.CmdInterp;
    using NetworkTypes;
    using Options;
    using Severity;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using UtilsLib;

    /// <summary>
    /// Class to interact with the group manager and provide debugging information.
    /// </summary>
    internal class FormDesigner : Singleton<FormDesigner>
    {
        /// <summary>
        /// Trace source for output.
        /// </summary>
        private static readonly SeverityTraceSource s_containerInstance = new SeverityTraceSource("GroupDebugger");

        /// <summary>
        /// Node reflecting the control group tree
        /// </summary>
        private LineContext _timerCollection;

        /// <summary>
        /// Node reflecting the function group tree
        /// </summary>
        private LineContext _valuesCount;

        /// <summary>
        /// Generator for guids
        /// </summary>
        private int _dataCollection;

        /// <summary>
        /// Work Queue
        /// </summary>
        private readonly BlockingCollection<BookmarkHelper> _childFilter = new BlockingCollection<BookmarkHelper>(new ConcurrentQueue<BookmarkHelper>());

        /// <summary>
        /// Initialises the node containing the control group tree
        /// </summary>
        internal void CloneActionAndClonePane()
        {
            // Building runs only once per tree; a later call keeps the first tree even if the
            // groups have changed since.
            if (_timerCollection != null)
            {
                return;
            }

            // Progress and status text go to generatorHandle listeners and appear only while a
            // listener is attached.
            GenerateDatabaseAndClonePane("Initialising ControlGroup tree...");

            // The root node takes the first guid from the shared counter, so its guid is lower
            // than any node added beneath it.
            _timerCollection = new LineContext(CloseImageAndClonePane());

            // Only groups not contained by any other group are taken, so each loop pass builds one
            // top-level entry.
            HashSet<ControlGroupId> controlGroupIds = new HashSet<ControlGroupId>(UpdateStreamAndClonePane());

            // Each pass removes every id that shares the first id's name, so the loop ends once
            // the set is empty. An empty set skips the loop, which also keeps the division below
            // from running with a count of zero.
            int contCount = controlGroupIds.Count;
            int steps = contCount;
            while (steps > 0)
            {
                DirectoryFactory helper = new DirectoryFactory();
                // Percent is the share of ids already consumed, rounded to nearest: with 8 ids and
                // 3 left, (8 - 3) / 8 * 100 = 62.5, shown as 63%.
                double percent = ((double)(contCount - steps) / contCount) * 100;
                GenerateDatabaseAndClonePane(string.Format("Creating ControlGroup tree ({0}%)...", (int)(percent + 0.5)));

                // First() on a HashSet has no defined order, so the order of names among the
                // children can differ between runs.
                helper.categoryHeader = controlGroupIds.First().Name;
                // The matching ids are collected before RemoveWhere below deletes them; swapping
                // these two steps would leave the list empty.
                List<ControlGroupId> namedGroupIds = controlGroupIds.Where(helper.ClonePane).ToList();

                controlGroupIds.RemoveWhere(helper.LoadActivity);

                // A single id under a name becomes a single-group node; several ids sharing one
                // name are grouped under one node.
                if (namedGroupIds.Count == 1)
                {
                    _timerCollection.DisposeOutline(new ImageStream(CloseImageAndClonePane(), namedGroupIds[0]));
                }
                else
                {
                    _timerCollection.DisposeOutline(new DomainType(CloseImageAndClonePane(), namedGroupIds));
                }

                steps = controlGroupIds.Count;
            }

            GenerateDatabaseAndClonePane("Idle");
        }

        /// <summary>
        /// Obtains all control group ids for the group at the root of the tree.
        /// </summary>
        private static IEnumerable<ControlGroupId> UpdateStreamAndClonePane()
        {
            // Roots are found by starting from every group and removing any group that another
            // group contains.
            Dictionary<ulong, ControlGroup> controlGroups = Singleton<GroupManager>.Instance.GetControlGroupDictionary();

            // A group that contains itself, or groups that contain each other in a cycle, are all
            // removed here, so such groups never show up as roots.
            HashSet<ControlGroupId> storeableControlGroupIds = new HashSet<ControlGroupId>(controlGroups.Values.Select(containerInstance => containerInstance.Id));

            foreach (ControlGroup cg in controlGroups.Values)
            {
                foreach (ControlGroupId refId in cg.GetContainedControlGroupIds())
                {
                    storeableControlGroupIds.Remove(refId);
                }
            }

            return storeableControlGroupIds;
        }

        /// <summary>
        /// Initialises the node containing the function group tree
        /// </summary>
        internal void BuildTemplateAndClonePane()
        {
            // Mirrors the control group build; runs only once, and the first tree is kept for all
            // later requests.
            if (_valuesCount != null)
            {
                return;
            }

            GenerateDatabaseAndClonePane("Initialising FunctionGroup tree...");

            _valuesCount = new LineContext(CloseImageAndClonePane());

            // Top-level function groups only; see DeleteNodeAndClonePane.
            HashSet<FunctionGroupId> functionGroupIds = new HashSet<FunctionGroupId>(DeleteNodeAndClonePane());

            int contCount = functionGroupIds.Count;
            int steps = contCount;
            while (steps > 0)
            {
                StreamProvider helper = new StreamProvider();
                // Rounded percentage of ids already consumed; an empty set skips the loop, so
                // there is no division by zero.
                double percent = ((double)(contCount - steps) / contCount) * 100;
                GenerateDatabaseAndClonePane(string.Format("Creating FunctionGroup tree ({0}%)...", (int)(percent + 0.5)));

                helper.categoryHeader = functionGroupIds.First().Name;
                List<FunctionGroupId> namedGroupIds = functionGroupIds.Where(helper.ClonePane).ToList();

                // Must run after the Where above has collected the ids, because it deletes the
                // same ids from the set.
                functionGroupIds.RemoveWhere(helper.LoadActivity);

                if (namedGroupIds.Count == 1)
                {
                    // The empty string is passed through to QueueContext as its third argument.
                    _valuesCount.DisposeOutline(new QueueContext(CloseImageAndClonePane(), namedGroupIds[0], string.Empty));
                }
                else
                {
                    _valuesCount.DisposeOutline(new StoreLoader(CloseImageAndClonePane(), namedGroupIds));
                }

                steps = functionGroupIds.Count;
            }

            GenerateDatabaseAndClonePane("Idle");
        }

        /// <summary>
        /// Obtains all function group ids for the group at the root of the tree.
        /// </summary>
        private static IEnumerable<FunctionGroupId> DeleteNodeAndClonePane()
        {
            Dictionary<ulong, FunctionGroup> functionGroups = Singleton<GroupManager>.Instance.GetFunctionGroupDictionary();

            // Every function group starts as a candidate root and is dropped once any group is
            // found to contain it.
            HashSet<FunctionGroupId> storeableFunctionGroupIds = new HashSet<FunctionGroupId>(functionGroups.Values.Select(containerInstance => containerInstance.Id));

            foreach (FunctionGroup fg in functionGroups.Values)
            {
                foreach (FunctionGroupId refId in fg.GetContainedFunctionGroupIds())
                {
                    storeableFunctionGroupIds.Remove(refId);
                }
            }

            return storeableFunctionGroupIds;
        }

        /// <summary>
        /// Gets a value indicating whether group debugging is enabled
        /// </summary>
        public static bool ListDiskAndClonePane
        {
            get
            {
                // Reads the Options setting at every access and is never cached.
                return Options.HasGroupDebugging;
            }
        }

        /// <summary>
        /// Event handler which handles messages containing the user's debugging queries.
        /// </summary>
        public event EventHandler<string> generatorHandle;

        /// <summary>
        /// Event handler which handles messages containing the user's debugging results.
        /// </summary>
        public event EventHandler<GroupTreeNodeData> userDataCount;

        /// <summary>
        /// Adds a request for a basic group tree of a given type to the work queue.
        /// </summary>
        /// <param name="categoryHeader">Group type to request information on</param>
        public void CleanAssemblyAndClonePane(RootNodeType categoryHeader)
        {
            // Every request is only queued here and handled later on the worker thread, so callers
            // return at once and results reach listeners through events.
            SelectTextFileAndClonePane(new PaneQueue(categoryHeader));
        }

        /// <summary>
        /// Adds a request for child data of a particular node in a group tree of a given type to the work queue.
        /// </summary>
        /// <param name="categoryHeader">The type of the group tree.</param>
        /// <param name="containerInstance">The guid of the node to request child data from.</param>
        public void ReplaceNetworkAndClonePane(RootNodeType categoryHeader, int containerInstance)
        {
            SelectTextFileAndClonePane(new MemoryContext(categoryHeader, containerInstance));
        }

        /// <summary>
        /// Adds a request for detailed data of a particular node in a group tree of a given type to the work queue.
        /// </summary>
        /// <param name="categoryHeader">The type of the group tree.</param>
        /// <param name="containerInstance">The guid of the node to request child data from.</param>
        public void UnregisterOutlineAndClonePane(RootNodeType categoryHeader, int containerInstance)
        {
            SelectTextFileAndClonePane(new DatabaseToken(categoryHeader, containerInstance));
        }

        /// <summary>
        /// Starts the thread which processes the work queue.
        /// </summary>
        public void EditClientAndClonePane()
        {
            // Each call starts one more worker thread; several workers would take from the same
            // queue and could handle requests in parallel.
            ClearLineAndClonePane();
        }

        /// <summary>
        /// Designs the basic group tree of a particular type and requests it to be sent to all registered listeners.
        /// </summary>
        /// <param name="categoryHeader">The type of group tree to send.</param>
        internal void HideDriveAndClonePane(RootNodeType categoryHeader)
        {
            switch (categoryHeader)
            {
                case RootNodeType.Function:
                    {
                        // Builds the tree on first request. Building runs on the worker thread, so
                        // two workers could build the same tree at the same time.
                        if (_valuesCount == null)
                        {
                            BuildTemplateAndClonePane();
                        }

                        // Checked again after the build and before the root guid is used as it is
                        // sent.
                        if (_valuesCount != null)
                        {
                            FindAssistantAndClonePane(new GtRootNodeData(_valuesCount.Guid, categoryHeader));
                        }
                    }

                    break;
                case RootNodeType.Control:
                    {
                        if (_timerCollection == null)
                        {
                            CloneActionAndClonePane();
                        }

                        if (_timerCollection != null)
                        {
                            FindAssistantAndClonePane(new GtRootNodeData(_timerCollection.Guid, categoryHeader));
                        }
                    }

                    break;
                default:
                    // Any other root type only logs an error, and no result is sent to listeners.
                    s_containerInstance.TraceEvent(TraceEventType.Error, 0, "Unknown root node type {0}", categoryHeader);
                    break;
            }
        }

        /// <summary>
        /// Designs detailed config data of a particular node in a group tree and requests it to be sent to all registered listeners.
        /// </summary>
        /// <param name="categoryHeader">The type of group tree to send.</param>
        /// <param name="containerInstance">The id of the node within the group tree.</param>
        internal void EnableConfigAndClonePane(RootNodeType categoryHeader, int containerInstance)
        {
            // "Idle" is sent at the end even when the root or node is missing, so listeners always
            // see the status return.
            GenerateDatabaseAndClonePane("Finding children...");

            LineContext root = null;

            // An unknown type leaves root null and only the status messages are sent, without an
            // error trace.
            switch (categoryHeader)
            {
                case RootNodeType.Function:
                    // Not built on demand here; a tree that has not been requested yet gives no
                    // result.
                    root = _valuesCount;
                    break;
                case RootNodeType.Control:
                    root = _timerCollection;
                    break;
            }

            if (root != null)
            {
                // Depth-first search from the root for the node; cost grows with the size of the
                // tree.
                LineContext node = root.GenerateFunction(containerInstance);

                if (node != null)
                {
                    GtNodeChildData data = node.RemoveAspect();

                    if (data != null)
                    {
                        FindAssistantAndClonePane(data);
                    }
                    else
                    {
                        s_containerInstance.TraceEvent(TraceEventType.Error, 0, "Couldn't get child data from node with guid {0}", containerInstance);
                    }
                }
                else
                {
                    s_containerInstance.TraceEvent(TraceEventType.Error, 0, "Couldn't find node with guid {0}", containerInstance);
                }
            }

            GenerateDatabaseAndClonePane("Idle");
        }

        /// <summary>
        /// Designs detailed data of a particular node in a group tree and requests it to be sent to all registered listeners.
        /// </summary>
        /// <param name="categoryHeader">The type of group tree to send.</param>
        /// <param name="containerInstance">The id of the node within the group tree.</param>
        internal void EnableBitmapAndClonePane(RootNodeType categoryHeader, int containerInstance)
        {
            GenerateDatabaseAndClonePane("Finding detailed data...");

            LineContext root = null;

            switch (categoryHeader)
            {
                case RootNodeType.Function:
                    root = _valuesCount;
                    break;
                case RootNodeType.Control:
                    root = _timerCollection;
                    break;
            }

            if (root != null)
            {
                LineContext node = root.GenerateFunction(containerInstance);

                if (node != null)
                {
                    GroupTreeNodeData data = node.CloseResource();

                    if (data != null)
                    {
                        FindAssistantAndClonePane(new GtNodeDetailedData(categoryHeader, data));
                    }
                    else
                    {
                        s_containerInstance.TraceEvent(TraceEventType.Error, 0, "Couldn't get detailed data from node with guid {0}", containerInstance);
                    }
                }
                else
                {
                    s_containerInstance.TraceEvent(TraceEventType.Error, 0, "Couldn't find node with guid {0}", containerInstance);
                }
            }

            GenerateDatabaseAndClonePane("Idle");
        }

        /// <summary>
        /// Requests that a message containing the user's debugging query is sent to all interested parties.
        /// </summary>
        /// <param name="categoryHeader">The debugging message of the query.</param>
        private void GenerateDatabaseAndClonePane(string categoryHeader)
        {
            // The delegate is copied to a local first so that a listener removed on another thread
            // between the check and the call cannot cause a null call.
            EventHandler<string> handler = generatorHandle;
            if (handler != null)
            {
                handler(this, categoryHeader);
            }
        }

        /// <summary>
        /// Requests that a message containing the result to the user's debugging query is sent to all interested parties.
        /// </summary>
        /// <param name="categoryHeader">The debugging data requested by the user.</param>
        private void FindAssistantAndClonePane(GroupTreeNodeData categoryHeader)
        {
            EventHandler<GroupTreeNodeData> handler = userDataCount;
            if (handler != null)
            {
                handler(this, categoryHeader);
            }
        }

        /// <summary>
        /// Generates a guid using a incremented integer counter
        /// </summary>
        internal int CloseImageAndClonePane()
        {
            // Not thread-safe: two trees built on separate workers at once could give out the same
            // guid.
            return ++_dataCollection;
        }

        /// <summary>
        /// Starts the work queue thread
        /// </summary>
        private void ClearLineAndClonePane()
        {
            ConnectPathAndClonePane();
        }

        /// <summary>
        /// Creates a new thread to execute all work on.
        /// </summary>
        private void ConnectPathAndClonePane()
        {
            // A background thread, so it does not keep the process alive at shutdown.
            Thread thread = new Thread(PublishConnectionAndClonePane)
            {
                IsBackground = true,
                Name = "Group Debugger Work Queue Thread",
                Priority = ThreadPriority.Normal
            };

            ThreadManager.Add(thread);
            thread.Start();
        }

        /// <summary>
        /// Constantly attempts to take work items from the work queue and execute them.
        /// </summary>
        private void PublishConnectionAndClonePane()
        {
            ThreadManager.Add();

            // The shutdown flag is read only after the enumeration ends. GetConsumingEnumerable
            // blocks while the queue is empty and ends only if adding is completed, so the flag is
            // not seen while the thread waits.
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    foreach (BookmarkHelper item in _childFilter.GetConsumingEnumerable())
                    {
                        item.LoadActivity();
                    }
                }
                catch (Exception ex)
                {
                    s_containerInstance.TraceEvent(TraceEventType.Error, 0, "Error handling worker {0}", ex);
                    // Errors from one item are logged and the loop resumes with the next item,
                    // unless the process is set to end on unhandled exceptions.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }

            ThreadManager.ClearDebugName();
        }

        /// <summary>
        /// Adds a work item to the work queue.
        /// </summary>
        /// <param name="categoryHeader">The work to be done.</param>
        private void SelectTextFileAndClonePane(BookmarkHelper categoryHeader)
        {
            _childFilter.Add(categoryHeader);
        }

        /// <summary>
        /// For use with ControlGroup ids.
        /// </summary>
        private sealed class DirectoryFactory
        {
            /// <summary>
            /// Name of group at the root of a group tree.
            /// </summary>
            public string categoryHeader;

            /// <summary>
            /// Obtains all control groups with the requested root name.
            /// </summary>
            internal bool ClonePane(ControlGroupId categoryHeader)
            {
                // Name match only; two ids with the same name count as one root entry.
                return categoryHeader.Name == this.categoryHeader;
            }

            /// <summary>
            /// Obtains all control groups with the requested root name.
            /// </summary>
            internal bool LoadActivity(ControlGroupId categoryHeader)
            {
                // Same test as ClonePane; used with RemoveWhere so the same ids that were
                // collected are then removed.
                return categoryHeader.Name == this.categoryHeader;
            }
        }

        /// <summary>
        /// For use with FunctionGroup ids.
        /// </summary>
        private sealed class StreamProvider
        {
            /// <summary>
            /// Name of group at the root of a group tree.
            /// </summary>
            public string categoryHeader;

            /// <summary>
            /// Obtains all function groups with the requested root name.
            /// </summary>
            internal bool ClonePane(FunctionGroupId categoryHeader)
            {
                // Matches by name only, so distinct ids that share a name land in one node.
                return categoryHeader.Name == this.categoryHeader;
            }

            /// <summary>
            /// Obtains all function groups with the requested root name.
            /// </summary>
            internal bool LoadActivity(FunctionGroupId categoryHeader)
            {
                return categoryHeader.Name == this.categoryHeader;
            }
        }
    }
}
