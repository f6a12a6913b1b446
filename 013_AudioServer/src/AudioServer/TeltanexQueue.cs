using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using static PRIRORA.AudioServer.PathLib.Path;

namespace AudioServer
{
    /// <summary>
    /// Processing Order Block.
    /// </summary>
    internal class TeltanexQueue : ProcessingBlock
    {
        #region Public and Internal Interface

        /// <summary>
        /// Initializes a new instance of the <see cref="TeltanexQueue"/> class.
        /// </summary>
        /// <param name="regularity">
        /// Regularity of the block.
        /// </param>
        /// <param name="regular">
        /// Regular of the block.
        /// </param>
        /// <param name="pathSettings">
        /// The path the block belongs to.
        /// </param>
        /// <param name="location">
        /// Id of block.
        /// </param>
        /// <param name="initialOrder">
        /// Initial order. May be null.
        /// </param>
        /// <param name="availableOrder">
        /// Available order. May be null.
        /// </param>
        /// <param name="switchOrder">
        /// Switch order. May be null.
        /// </param>
        /// <param name="initialLocations">
        /// Processing locations each movable element may be hosted by. May be null.
        /// </param>
        public TeltanexQueue(
            AssignerRegularity regularity,
            int regular,
            QueueSettings pathSettings,
            AutoSection location,
            IEnumerable<ProcessingOrderElement> initialOrder = null,
            IEnumerable<ProcessingOrderElement> availableOrder = null,
            IEnumerable<ProcessingOrderElement> switchOrder = null,
            Dictionary<ProcessingOrderElement, PathProcessingLocation[]> initialLocations = null)
            : base(regularity, regular, location, LedColourType.Black)
        {
            PriroraAssert.Assert(pathSettings != null);

            this.pathSettings = pathSettings;

            if (initialOrder != null)
            {
                this.initialOrder = new List<ProcessingOrderElement>(initialOrder);
            }

            if (availableOrder != null)
            {
                this.availableOrder = new List<ProcessingOrderElement>(availableOrder);
            }

            if (switchOrder != null)
            {
                this.switchOrder = new List<ProcessingOrderElement>(switchOrder);
            }

            // The processing order function exists only when an available order was given.
            // functionCache stays null otherwise, and later code checks for that.
            if (this.availableOrder != null)
            {
                var startValue = new ProcessingOrderValueEventArgs(this.availableOrder);
                this.StoreFunction(this.functionCache = new VectorSerializer("ProcessingOrder", regularity, regular, 0, startValue, this));
            }

            if (initialLocations != null)
            {
                foreach (var e in initialLocations)
                {
                    var element = e.Key;
                    var hosts = e.Value;
                    // The function name is the element name followed by "Location". It starts at
                    // TeltanexQueue, meaning the element is hosted in the main order.
                    var function = new ConfigHelper(element + ProcessingLocationSuffix, regularity, regular, 0, ProcessingLocationManySoundChoiceNames, ProcessingLocationManySoundDefaultValue, this, element, hosts);
                    this.StoreFunction(function);
                    this.initialElementLocations.Add(element, function);
                }
            }

            // The order must be built before PublishServer, which routes from processingOrder. No
            // element is external yet, so every element is included.
            this.RebuildTreeNode();

            this.PublishServer();

            // The local block is only looked up and subscribed to when the option is set. The
            // handler is also called once here so the input validity is correct from the start.
            if (Options.Options.MuteLocksProcessingOrder)
            {
                this.localiseUtilsBlock = pathSettings.GetProcessingBlock(ProcessingBlockType.Local) as TemplateLoader;
                if (this.localiseUtilsBlock != null)
                {
                    this.localiseUtilsBlock.rootManagerAndcurrentKeywords += this.ConnectOptions;
                    this.ConnectOptions(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Initializes static members of the <see cref="TeltanexQueue"/> class.
        /// </summary>
        static TeltanexQueue()
        {
            // The console commands are registered once per process, when the type is first used.
            ProcessPane();
        }

        /// <summary>
        /// Returns the list of processing blocks that correspond with the given process element.
        /// </summary>
        /// <param name="element">
        /// The element to get processing blocks for.
        /// </param>
        /// <returns>
        /// List of blocks, or null if this element isn't known.
        /// </returns>
        public static List<ProcessingBlockType> SearchAssembly(ProcessingOrderElement element)
        {
            List<ProcessingBlockType> result;
            // TryGetValue leaves result null for elements with no entry in elementBlockTypes.
            elementBlockTypes.TryGetValue(element, out result);

            return result;
        }

        /// <summary>
        /// Gets the elements that are currently hosted outside the main processing order.
        /// </summary>
        public ProcessingOrderElement[] IncreasePath
        {
            get
            {
                lock (this.orderLock)
                {
                    return this.externalElementHosts.Keys.ToArray();
                }
            }
        }

        /// <summary>
        /// Adds an external processing host. External hosts may not be used for the main processing order, so should only be set in the constructor for processing elements that are not used in that main order.
        /// </summary>
        /// <param name="host">
        /// The external host location id.
        /// </param>
        /// <param name="paramHelper">
        /// The external host function.
        /// </param>
        public void ChangeTextFile(PathProcessingLocation host, PageOptions paramHelper)
        {
            // TeltanexQueue is the value that means "hosted in the main order", so it can never be
            // used as an external host key. Add throws if the same host is added twice.
            PriroraAssert.Assert(host != PathProcessingLocation.TeltanexQueue);

            this.externalProcessingHosts.Add(host, paramHelper);
        }

        /// <summary>
        /// Rebuilds processing order using the given available order.
        /// </summary>
        /// <param name="availableOrder">
        /// The available processing order.
        /// </param>
        public void ReduceView(IList<ProcessingOrderElement> availableOrder)
        {
            lock (this.orderLock)
            {
                // This throws a NullReferenceException if the block was built without an available
                // order, because the list is only created when the constructor gets one.
                this.availableOrder.Clear();
                this.availableOrder.AddRange(availableOrder);

                // This runs inside orderLock, so readers never see the half-rebuilt
                // processingOrder. Unrouting and routing happen after the lock is released,
                // because DisconnectPage takes the path lock before orderLock.
                this.RebuildTreeNode();
            }

            // Unroute all the blocks in our ordering
            this.DisconnectPage(true, false);

            // Recalculate routing
            this.pathSettings.OpenEmulator();

            // Route all the blocks in our new ordering
            this.DisconnectPage(false, true);
        }

        /// <summary>
        /// Tries to set routes for each block, while updating the internal cache to reflect the ordering.
        /// </summary>
        /// <returns>
        /// True if all routes successfully set. False otherwise.
        /// </returns>
        internal bool PublishServer()
        {
            return this.DisconnectPage(false, true);
        }

        /// <summary>
        /// Routes the block that follows the given block in the processing order from that block.
        /// </summary>
        /// <param name="driverListDestination">
        /// The block whose successor is routed. All blocks are routed if <paramref name="driverListDestination"/> is null.
        /// </param>
        /// <returns>
        /// True if all routes successfully set. False otherwise.
        /// </returns>
        internal bool BuildCommand(ControlInfo driverListDestination)
        {
            return this.DisconnectPage(false, true, driverListDestination);
        }

        #endregion

        #region Classwide Query and Utility Functions

        /// <summary>
        /// Utility function to append the ProcessingBlockTypes that correspond to each element in 'itemElements' to the list 'allElements'. Elements in the optional set 'newBlocks' are skipped. If 'itemElements' is null the method returns immediately. Not all ProcessingOrderElements have corresponding processing blocks.
        /// </summary>
        /// <param name="allElements">
        /// List to expand.
        /// </param>
        /// <param name="itemElements">
        /// Processing order elements.
        /// </param>
        /// <param name="newBlocks">
        /// Elements not expanded in the results. May be null.
        /// </param>
        private static void EditPlugin(List<ProcessingBlockType> allElements, List<ProcessingOrderElement> itemElements, HashSet<ProcessingOrderElement> newBlocks = null)
        {
            PriroraAssert.Assert(allElements != null);

            if (itemElements != null)
            {
                foreach (ProcessingOrderElement nextElement in itemElements)
                {
                    if (newBlocks == null || !newBlocks.Contains(nextElement))
                    {
                        List<ProcessingBlockType> elementType = SearchAssembly(nextElement);
                        if (elementType == null)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "No processing blocks stored for element {0}", nextElement);
                        }
                        else
                        {
                            foreach (ProcessingBlockType type in elementType)
                            {
                                allElements.Add(type);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the cached processing block order after a processing order element change has been detected.
        /// </summary>
        private void RebuildTreeNode()
        {
            lock (this.orderLock)
            {
                // Elements hosted externally are left out of all three orders, so their blocks are
                // never chained into the main routing.
                var extraElements = new HashSet<ProcessingOrderElement>(this.externalElementHosts.Keys);
                this.processingOrder = new List<ProcessingBlockType>();
                // The result is the initial, available and switch elements in that order, each
                // expanded to its block types. Null lists add nothing.
                EditPlugin(this.processingOrder, this.initialOrder, extraElements);
                EditPlugin(this.processingOrder, this.availableOrder, extraElements);
                EditPlugin(this.processingOrder, this.switchOrder, extraElements);
            }
        }

        /// <summary>
        /// Routes the blocks of the processing order.
        /// </summary>
        /// <param name="initial">
        /// True to route SILENCE into the blocks first.
        /// </param>
        /// <param name="route">
        /// True to route each block from the block before it.
        /// </param>
        /// <param name="driverListDestination">
        /// If set, only the block following this block is routed.
        /// </param>
        /// <returns>
        /// True if all query routes successfully set. False otherwise.
        /// </returns>
        private bool DisconnectPage(bool initial, bool route, ControlInfo driverListDestination = null)
        {
            bool result = true;

            // The path's queue lock is taken before orderLock. Other callers that nest these two
            // locks must use the same order to avoid deadlock.
            lock (this.pathSettings.GenerateQueue())
            {
                // When RegisterDisk is false nothing is routed and the result stays true.
                if (this.pathSettings.RegisterDisk)
                {
                    lock (this.orderLock)
                    {
                        // Collect the blocks in processing order
                        var blocks = new List<ControlInfo>();
                        foreach (ProcessingBlockType type in this.processingOrder)
                        {
                            ControlInfo block = this.pathSettings.GetProcessingBlock(type) as ControlInfo;
                            blocks.Add(block);
                            if (block == null)
                            {
                                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find block of type {0} when setting Processing order for {1}", type, this.pathSettings);
                                result = false;
                            }
                        }

                        // Routing is skipped entirely if any block is missing, because a null
                        // entry would break the upstream/downstream pairing below. The method then
                        // returns false without touching any route.
                        if (result)
                        {
                            // With no target, indexes run 1..Count-1, so block 0 (the head of the
                            // order) is never rerouted. Example: 4 blocks give indexes 1, 2, 3.
                            // With a target, only the index after each match is kept, and a match
                            // on the last block yields nothing.
                            int[] blockIndexes = driverListDestination == null
                                ? (from i in Enumerable.Range(1, Math.Max(0, blocks.Count - 1)) select i).ToArray()
                                : (from b in blocks.Select((block, curIndex) => new { curIndex, curBlock = block }) where b.curBlock == driverListDestination select b.curIndex + 1).
                                      Where(i => i < blocks.Count).ToArray();

                            // Route SILENCE into the blocks
                            if (initial)
                            {
                                foreach (int curIndex in blockIndexes)
                                {
                                    if (!blocks[curIndex].ResolveForm(FixedRoutes.SILENCE))
                                    {
                                        traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to route SILENCE to block {0}", blocks[curIndex]);
                                    }
                                }
                            }

                            // Route blocks
                            if (route)
                            {
                                foreach (int curIndex in blockIndexes)
                                {
                                    bool succeeded = false;
                                    // Each block takes its input from the output slot of the block
                                    // before it, which is why index 0 is excluded from
                                    // blockIndexes.
                                    ControlInfo blockUpstream = blocks[curIndex - 1];
                                    ControlInfo block = blocks[curIndex];

                                    int slot;
                                    if (!blockUpstream.ChangeNetwork(out slot))
                                    {
                                        traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to get output slot for block {0} in path {1}", blockUpstream, this.pathSettings);
                                    }
                                    else if (!block.ResolveForm(slot))
                                    {
                                        traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to SetInputRoute {0} for block {1} in path {2}", slot, block, this.pathSettings);
                                    }
                                    else
                                    {
                                        succeeded = true;
                                    }

                                    if (!succeeded)
                                    {
                                        result = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the current ProcessingOrder.
        /// </summary>
        /// <returns>
        /// The array of blocks in the ProcessingOrder.
        /// </returns>
        public IList<ProcessingBlockType> DeployPath()
        {
            ProcessingBlockType[] result;
            lock (this.orderLock)
            {
                result = this.processingOrder.ToArray();
            }

            return result;
        }

        /// <summary>
        /// Sets the input validity of the processing order function if the MuteLocksProcessingOrder option is enabled.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        /// <param name="e">
        /// The event parameters.
        /// </param>
        private void ConnectOptions(object sender, EventArgs e)
        {
            if (Options.Options.MuteLocksProcessingOrder)
            {
                bool local = true;

                if (this.localiseUtilsBlock != null)
                {
                    // With no local block, the input is treated as local.
                    local = this.localiseUtilsBlock.PrintEditor;
                }

                if (this.functionCache != null)
                {
                    this.functionCache.GenericAssignerFunction.SetInputValidity(local ? InputValidity.Local : InputValidity.Remote, true);
                }
            }
        }

        /// <summary>
        /// Gets the element's host.
        /// </summary>
        /// <param name="element">
        /// Element in question.
        /// </param>
        /// <returns>
        /// The host.
        /// </returns>
        private PathProcessingLocation JoinComponent(ProcessingOrderElement element)
        {
            lock (this.orderLock)
            {
                // An element with no map entry is reported as hosted by TeltanexQueue, meaning it
                // is in the main order.
                return this.externalElementHosts.TryGetValueOrDefault(element, PathProcessingLocation.TeltanexQueue);
            }
        }

        /// <summary>
        /// Removes or Adds the function element location to the appropriate external host (if they weren't already in the appropriate place)
        /// </summary>
        public void LoadPlugin(ProcessingOrderElement host)
        {
            // Only elements given locations in the constructor can be moved. Any other element is
            // logged and ignored.
            if (!this.initialElementLocations.TryGetValue(host, out ConfigHelper function))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find processing location function for {0}.", host);
                return;
            }

            PathProcessingLocation functionHost = function.CurrentEnumValue.EnumValue;

            // Deal with pushing off all previous processing elements at the old location
            if (functionHost != PathProcessingLocation.TeltanexQueue)
            {
                foreach (ConfigHelper otherFunction in this.initialElementLocations.Values.Where(f => f != function))
                {
                    if (otherFunction.CurrentEnumValue.EnumValue == functionHost)
                    {
                        // This one needs switching to use local hosting
                        otherFunction.SetValue(new EnumValueEventArgs<PathProcessingLocation>(PathProcessingLocation.TeltanexQueue), false, FunctionNewValueOrigin.XMLOrStartup);
                    }
                }
            }

            bool shouldUpdateOrdering = false;

            lock (this.orderLock)
            {
                // newLocation is the element's previous host, taken from the map. functionHost is
                // the newly requested host. Nothing changes when they are equal.
                PathProcessingLocation newLocation = this.JoinComponent(host);

                if (functionHost != newLocation)
                {
                    // The function's host should be changed
                    if (functionHost == PathProcessingLocation.TeltanexQueue)
                    {
                        // Remove from the map
                        this.externalElementHosts.Remove(host);
                    }
                    else
                    {
                        // Lazy add/replace in the map
                        this.externalElementHosts[host] = functionHost;
                    }

                    // Remove the element from its old host
                    if (newLocation != PathProcessingLocation.TeltanexQueue)
                    {
                        PageOptions oldHost;
                        if (this.externalProcessingHosts.TryGetValue(newLocation, out oldHost))
                        {
                            // The old external host is cleared completely. This is consistent with
                            // one element per host.
                            oldHost.DisposePage();
                        }
                        else
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find processing host for {0} whilst removing element {1}.", newLocation, host);
                        }
                    }

                    // Add the elements to the new host
                    if (functionHost != PathProcessingLocation.TeltanexQueue)
                    {
                        PageOptions newHost;
                        if (this.externalProcessingHosts.TryGetValue(functionHost, out newHost))
                        {
                            List<ProcessingBlockType> blockTypes = SearchAssembly(host);
                            // An element can be hosted externally only if it maps to exactly one
                            // block type.
                            if (blockTypes == null || blockTypes.Count != 1)
                            {
                                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find exactly 1 block type for element {0} when hosting in {1}.", host, functionHost);
                            }
                            else
                            {
                                newHost.DisposePage(blockTypes[0]);
                            }
                        }
                        else
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find processing host for {0} to hold element {1}.", functionHost, host);
                        }
                    }

                    // The main order only needs rebuilding when the element enters or leaves the
                    // main order. A move between two external hosts leaves it unchanged.
                    if (newLocation == PathProcessingLocation.TeltanexQueue || functionHost == PathProcessingLocation.TeltanexQueue)
                    {
                        // Participation in the main ordering has changed
                        this.RebuildTreeNode();
                        shouldUpdateOrdering = true;
                    }
                }
            }

            if (shouldUpdateOrdering)
            {
                // Routing and OpenEmulator run outside orderLock, so the path lock is not taken
                // while orderLock is held.
                this.DisconnectPage(false, true);
                this.pathSettings.OpenEmulator();

                if (this.functionCache != null)
                {
                    this.functionCache.RefreshAssignerFunction();
                }
            }
        }

        #endregion

        #region Console Commands

        /// <summary>
        /// Displays the master regularities.
        /// </summary>
        private static void ChangeActivator()
        {
            Console.WriteLine("Regularities available are:");
            foreach (AssignerRegularity e in Enum.GetValues(typeof(AssignerRegularity)))
            {
                if (e.IsMasterRegularity())
                {
                    Console.WriteLine("{0} {1}", (int)e, e);
                }
            }
        }

        /// <summary>
        /// Prints a slave's ProcessingOrder info.
        /// </summary>
        private static void IncreaseCondition()
        {
            DeleteTreeNode(true);
        }

        /// <summary>
        /// Prints a slave's ProcessingOrder info.
        /// </summary>
        private static void SplitDevice()
        {
            DeleteTreeNode(false);
        }

        /// <summary>
        /// Shows the Processing Order of the slaves of another Path.
        /// </summary>
        /// <param name="verbose">
        /// Detailed view (True) or not
        /// </param>
        private static void DeleteTreeNode(bool verbose)
        {
            int regularity;
            Singleton<Interp>.Instance.GetInt(out regularity);

            int regular;
            Singleton<Interp>.Instance.GetInt(out regular);

            if (!Enum.IsDefined(typeof(AssignerRegularity), regularity))
            {
                Console.WriteLine("Regularity {0} is not a valid regularity. Use ShowRegularities to see valid entries", regularity);
                return;
            }

            var master = (AssignerRegularity)regularity;
            if (!master.IsMasterRegularity())
            {
                Console.WriteLine("Regularity {0} is not a Master regularity. Use ShowRegularities to see valid entries", master);
                return;
            }

            PathFormatter formatter = ProcessStack.SelectQueue.JoinBitmap(master, regular);
            if (formatter == null)
            {
                Console.WriteLine("Couldn't find formatted entry for {0} {1}", master, regular);
                return;
            }

            var slaves = formatter.QuoteMemory.ToList();
            if (slaves.Count == 0)
            {
                Console.WriteLine("{0} {1} doesn't have a format, so doesn't have any slaves to show", master, regular);
                return;
            }

            int startIndex;
            int endIndex;

            if (Singleton<Interp>.Instance.EndOfLine())
            {
                startIndex = 0;
                // With no slave number given, every slave is shown. Otherwise only the one asked
                // for is shown.
                endIndex = slaves.Count - 1;
            }
            else
            {
                Singleton<Interp>.Instance.GetInt(out startIndex);
                endIndex = startIndex;
            }

            for (int slaveIndex = startIndex; slaveIndex <= endIndex; ++slaveIndex)
            {
                // Both bounds are checked before slaves[slaveIndex] is read.
                if (slaveIndex < 0 || slaveIndex >= slaves.Count)
                {
                    Console.WriteLine("{0} {1} doesn't have slave number {2} - valid range is 0.." + (slaves.Count - 1), master, regular, slaveIndex);
                    continue;
                }

                Path path = slaves[slaveIndex];
                ShowReference(path);
                if (verbose)
                {
                    Console.WriteLine();
                    BitmapFactory.PublishDeployment(path);
                    Console.WriteLine();
                    BitmapFactory.FindStore(path);
                    Console.WriteLine();
                    BitmapFactory.BuildAssistant(path);
                }
            }
        }

        /// <summary>
        /// Shows the path's processing order.
        /// </summary>
        private void DeleteTreeNode()
        {
            Console.WriteLine("");
            Console.WriteLine("Path {0} has processing order:", this.pathSettings);
            Console.WriteLine("{0,-20} {1,-11} {2,-6}", "<Block Type>", "<Block Num>", "<Block Output Slot>");

            var locationOverride = new Dictionary<ProcessingBlockType, PathProcessingLocation>();
            lock (this.orderLock)
            {
                foreach (var e in this.externalElementHosts)
                {
                    // This throws if an external element has no block types, because
                    // SearchAssembly returns null for it.
                    foreach (ProcessingBlockType type in SearchAssembly(e.Key))
                    {
                        locationOverride.Add(type, e.Value);
                    }
                }
            }

            // processingOrder is copied under orderLock by DeployPath. Moved blocks are listed
            // after the main order and tagged with their host.
            foreach (ProcessingBlockType type in this.DeployPath().Concat(locationOverride.Keys))
            {
                ControlInfo block = this.pathSettings.GetProcessingBlock(type) as ControlInfo;

                int blockIndex, outputSlot;
                bool bypassed;
                if (block != null)
                {
                    block.QuoteStub(out blockIndex);
                    block.ChangeNetwork(out outputSlot);
                    bypassed = block.CheckFile();
                }
                else
                {
                    // -1 marks a block that the path does not have.
                    blockIndex = -1;
                    outputSlot = -1;
                    bypassed = false;
                }

                List<string> extra = new List<string>();
                if (this.pathSettings.DeactivatedBlockReporter.EditDevice(type))
                {
                    extra.Add("Deactivated");
                }

                if (bypassed)
                {
                    extra.Add("Bypassed");
                }

                if (locationOverride.ContainsKey(type))
                {
                    extra.Add("Moved to " + locationOverride[type]);
                }

                Console.WriteLine("{0,-20} {1,-11} {2,-6}   {3}", type, blockIndex, outputSlot, extra.AsString());
            }
        }

        /// <summary>
        /// Shows the Processing Order for a path
        /// </summary>
        /// <param name="path">
        /// The path to explore
        /// </param>
        private static void ShowReference(Path path)
        {
            PriroraAssert.Assert(path != null);

            TeltanexQueue order = path.GetProcessingBlock(ProcessingBlockType.ProcessOrderWrapper) as TeltanexQueue;
            if (order == null)
            {
                Console.WriteLine("Path {0} doesn't have a processing order block", path);
                return;
            }

            order.DeleteTreeNode();
        }

        /// <summary>
        /// Adds the Processing Order diagnostics commands.
        /// </summary>
        private static void ProcessPane()
        {
            CmdLevel command = new CmdLevel("PROCOrder", "Processing Order diagnostics");

            command.AddCmd(new Cmd("REG", "Shows the regularity numbers taken by other commands", ChangeActivator));
            command.AddCmd(new Cmd("SHOW", "<MasterRegularity> <MasterRegular> [Slave Num (0 based)] Displays Path's process order and extra slot routing info.", IncreaseCondition));
            command.AddCmd(new Cmd("SHOWReduced", "<MasterRegularity> <MasterRegular> [Slave Num (0 based)] Displays Path's process order with no extra info.", SplitDevice));

            Singleton<Interp>.Instance.AddCmd(command);
        }

        #endregion

        #region Data

        /// <summary>
        /// The processing blocks of each processing order element.
        /// </summary>
        private static readonly Dictionary<ProcessingOrderElement, List<ProcessingBlockType>> elementBlockTypes =
            new Dictionary<ProcessingOrderElement, List<ProcessingBlockType>>
            {
                { ProcessingOrderElement.Hide, new List<ProcessingBlockType> { ProcessingBlockType.BackupUtilsBlock } },
                { ProcessingOrderElement.Downloader, new List<ProcessingBlockType> { ProcessingBlockType.DownloadUtilsBlock } },
                { ProcessingOrderElement.MicUsb, new List<ProcessingBlockType> { ProcessingBlockType.MicUsbUtilsBlock } },
                { ProcessingOrderElement.Local, new List<ProcessingBlockType> { ProcessingBlockType.Local } },
                { ProcessingOrderElement.RouteObj, new List<ProcessingBlockType> { ProcessingBlockType.BatteryDrivenTriggerer } },
                { ProcessingOrderElement.Axis, new List<ProcessingBlockType> { ProcessingBlockType.VoltagePowerChecker } },
                { ProcessingOrderElement.Layout, new List<ProcessingBlockType> { ProcessingBlockType.ActiveLowLevelInteractorTriggerer } },
                { ProcessingOrderElement.EqUsb, new List<ProcessingBlockType> { ProcessingBlockType.EqUsbUtilsBlock } },
                { ProcessingOrderElement.EqSd, new List<ProcessingBlockType> { ProcessingBlockType.EqSdUtilsBlock } },
                { ProcessingOrderElement.Va, new List<ProcessingBlockType> { ProcessingBlockType.BasicSmallComputerLandingButtonBlock } },
                { ProcessingOrderElement.Vb, new List<ProcessingBlockType> { ProcessingBlockType.SsdConnectionEthernetAddonBlock } },
                { ProcessingOrderElement.Vc, new List<ProcessingBlockType> { ProcessingBlockType.WarningCalculatorTriggerer } },
                { ProcessingOrderElement.Vd, new List<ProcessingBlockType> { ProcessingBlockType.BoardNumberNameTemplateTriggerer } },
                { ProcessingOrderElement.Ve, new List<ProcessingBlockType> { ProcessingBlockType.CangenEquipmentIdentifierEquipmentTrigger } },
                { ProcessingOrderElement.Daw, new List<ProcessingBlockType> { ProcessingBlockType.SmartboardSdInteraction } },
                { ProcessingOrderElement.InputBayCrosstalk, new List<ProcessingBlockType> { ProcessingBlockType.NavigationIndex } },
                { ProcessingOrderElement.Trim, new List<ProcessingBlockType> { ProcessingBlockType.BasicSmallComputingLogicContRunner } },
                { ProcessingOrderElement.Aux, new List<ProcessingBlockType> { ProcessingBlockType.ImpedeActivator } },
                { ProcessingOrderElement.Input, new List<ProcessingBlockType> { ProcessingBlockType.DisHideTriggerer } },
                { ProcessingOrderElement.NoClickState, new List<ProcessingBlockType> { ProcessingBlockType.HmiExpansionBoardFactoryOrganizationBoardTemplateTriggerer } },
                { ProcessingOrderElement.Avoid, new List<ProcessingBlockType> { ProcessingBlockType.BatteryLevelController } },
                { ProcessingOrderElement.Recipe, new List<ProcessingBlockType> { ProcessingBlockType.CkdTriggerer } }
            };

        /// <summary>
        /// Processing Order Block trace source.
        /// </summary>
        public static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ProcessingOrderBlock");

        /// <summary>
        /// Processing Location suffix.
        /// </summary>
        private const string ProcessingLocationSuffix = "Location";

        /// <summary>
        /// The names of the processing location choices.
        /// </summary>
        private static readonly string[] ProcessingLocationManySoundChoiceNames = { "Locn" };

        /// <summary>
        /// Default processing location
        /// </summary>
        private static readonly EnumValueEventArgs<PathProcessingLocation> ProcessingLocationManySoundDefaultValue
            = new EnumValueEventArgs<PathProcessingLocation>(PathProcessingLocation.TeltanexQueue);

        /// <summary>
        /// The path this block belongs to.
        /// </summary>
        private readonly QueueSettings pathSettings;

        /// <summary>
        /// The processing order function, or null if there is no available order.
        /// </summary>
        private readonly VectorSerializer functionCache;

        /// <summary>
        /// The processing location function of each movable element.
        /// </summary>
        private readonly Dictionary<ProcessingOrderElement, ConfigHelper> initialElementLocations = new Dictionary<ProcessingOrderElement, ConfigHelper>();

        /// <summary>
        /// The external processing hosts for the elements.
        /// </summary>
        private readonly Dictionary<ProcessingOrderElement, PathProcessingLocation> externalElementHosts = new Dictionary<ProcessingOrderElement, PathProcessingLocation>();

        /// <summary>
        /// Locations of external processing.
        /// </summary>
        private readonly Dictionary<PathProcessingLocation, PageOptions> externalProcessingHosts = new Dictionary<PathProcessingLocation, PageOptions>();

        /// <summary>
        /// Stores local setting if the MuteLocksProcessingOrder option is enabled. NULL otherwise.
        /// </summary>
        private readonly TemplateLoader localiseUtilsBlock;

        /// <summary>
        /// The lock for variables below
        /// </summary>
        private readonly object orderLock = new object();

        /// <summary>
        /// The initial order.
        /// </summary>
        private readonly List<ProcessingOrderElement> initialOrder;

        /// <summary>
        /// The available order.
        /// </summary>
        private readonly List<ProcessingOrderElement> availableOrder;

        /// <summary>
        /// The switch order.
        /// </summary>
        private readonly List<ProcessingOrderElement> switchOrder;

        /// <summary>
        /// Current processing order, combination of initial, available and switched elements.
        /// </summary>
        private List<ProcessingBlockType> processingOrder;

        #endregion
    }
}
