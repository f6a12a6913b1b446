/*
 * Keeps the processing order of one audio path. It maps each processing order element to its block
 * type and builds the block sequence from the fixed start, orderable and fixed end elements. It
 * then routes output slot 0 of each block into the input of the next block. Elements can be moved
 * off the path line to registered hosts through per-element location functions; FindImage updates
 * the hosted map, hands the block to the new host, and rebuilds and reconnects the path when an
 * element joins or leaves the line. pathBlockOrder and hostedLocations are shared under syncRoot,
 * and routing takes the owner path's lock before syncRoot. A static constructor registers console
 * diagnostics that print a path's order.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Header = PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType;
using Block = PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType;

namespace AudioServer
{
    /// <summary>
    /// Processing Order processing block for an AudioServer path. Controls the processing blocks that can be used and inserts them in the required order.
    /// </summary>
    class OutlineContext : ProcessingBlock
    {
        #region Fields
        /// <summary>
        /// Every element maps to a list of exactly one block type. FindImage relies on that single
        /// entry when handing an element to a host, while AddBlockTypes appends every entry of the
        /// list. An element missing from this table makes ConnectResource return null, and the
        /// element is traced and skipped when the order is built.
        /// </summary>
        private static readonly Dictionary<ProcessingOrderElement, List<Block>> blockTypesPerElement = new Dictionary<ProcessingOrderElement, List<Block>>()
        {
            { ProcessingOrderElement.Input   , new List<Block> { Block.InputBlock } },
            { ProcessingOrderElement.InsertA        , new List<Block> { Block.InsertBlockA } },
            { ProcessingOrderElement.Delay         , new List<Block> { Block.DelayBlock } },
            { ProcessingOrderElement.Fader          , new List<Block> { Block.FaderBlock } },
            { ProcessingOrderElement.BusTrim       , new List<Block> { Block.BusTrimBlock } },
            { ProcessingOrderElement.InsertB          , new List<Block> { Block.InsertBlockB } },
            { ProcessingOrderElement.EQ                , new List<Block> { Block.EQBlock } },
            { ProcessingOrderElement.AllPass         , new List<Block> { Block.AllPassBlock } },
            { ProcessingOrderElement.PreToneIdTb   , new List<Block> { Block.PreToneIdTbBlock } },
            { ProcessingOrderElement.ToneIdTbInject  , new List<Block> { Block.ToneIdTbInjectBlock } },
            { ProcessingOrderElement.TalkbackInject                  , new List<Block> { Block.TalkbackInjectBlock } },
            { ProcessingOrderElement.EmptyPath                  , new List<Block> { Block.EmptyPathBlock } },
            { ProcessingOrderElement.Filter               , new List<Block> { Block.FilterBlock } },
            { ProcessingOrderElement.Comp                  , new List<Block> { Block.CompBlock } },
            { ProcessingOrderElement.Dynamics1           , new List<Block> { Block.Dynamics1Block } },
            { ProcessingOrderElement.MultiInput , new List<Block> { Block.MultiInputBlock } },
            { ProcessingOrderElement.Gate           , new List<Block> { Block.GateBlock } },
            { ProcessingOrderElement.Dynamics2    , new List<Block> { Block.Dynamics2Block } },
            { ProcessingOrderElement.Fader2          , new List<Block> { Block.FaderBlock2 } },
            { ProcessingOrderElement.SimpleBusTrim   , new List<Block> { Block.SimpleBusTrimBlock } },
            { ProcessingOrderElement.MatrixSummer    , new List<Block> { Block.MatrixSummerBlock } },
            { ProcessingOrderElement.BusSummer             , new List<Block> { Block.BusSummerBlock } },
        };

        /// <summary>
        /// Shared trace source for errors. Several methods have a parameter also called nameToken
        /// that hides this field, which is why FindImage writes OutlineContext.nameToken; inside
        /// the constructor, nameToken is the regularity argument, not this source.
        /// </summary>
        public static readonly SeverityTraceSource nameToken = new SeverityTraceSource("ProcessingOrderBlock");
        /// <summary>
        /// Path that owns the blocks: used to look blocks up by type, to lock around routing and to
        /// regroup connections. The constructor asserts it is non-null.
        /// </summary>
        private readonly BuilderInvoker ownerPath;

        /// <summary>
        /// Function holding the orderable elements. It is null when no orderable group was given,
        /// so every use checks for null.
        /// </summary>
        private readonly EmulatorTree processingOrderFunction;

        /// <summary>
        /// Location functions, keyed by the <see cref="ProcessingOrderElement"/> each one can move.
        /// </summary>
        private readonly Dictionary<ProcessingOrderElement, ContextHelper> locationFunctions =
            new Dictionary<ProcessingOrderElement, ContextHelper>();

        /// <summary>
        /// Current host of each ProcessingOrderElement that is not on the path line.
        /// Access must be locked on syncRoot
        /// </summary>
        private readonly Dictionary<ProcessingOrderElement, PathProcessingLocation> hostedLocations =
            new Dictionary<ProcessingOrderElement, PathProcessingLocation>();

        /// <summary>
        /// Hosts for each processing location other than the path line.
        /// </summary>
        private readonly Dictionary<PathProcessingLocation, DialogTree> processingHosts =
            new Dictionary<PathProcessingLocation, DialogTree>();

        /// <summary>
        /// Fader block watched for changes when the mute-locks option is set. It is null otherwise,
        /// or when the fader block is not of this type.
        /// </summary>
        private readonly DirectoryInvoker monitorMutingBlock;

        /// <summary>
        /// Guards pathBlockOrder, hostedLocations and the element lists. ConnectBlocks takes the
        /// owner path's lock first and this one second, so callers release syncRoot before calling
        /// it to keep that lock order.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// Element groups that make up the path order, in this sequence. Each is null when its
        /// constructor argument is null, which AddBlockTypes treats as empty.
        /// </summary>
        private readonly List<ProcessingOrderElement> fixedStartElements;
        private readonly List<ProcessingOrderElement> orderableElements;
        private readonly List<ProcessingOrderElement> fixedEndElements;

        /// <summary>
        /// Block types now on the path line. RebuildBlockOrder replaces it with a new list on each
        /// rebuild, and it never holds blocks of hosted elements.
        /// </summary>
        private List<Block> pathBlockOrder;
        private static readonly string[] locationFunctionTags = new string[] { "Locn" };
        /// <summary>
        /// Starting value of every location function is the path line, so each element begins
        /// unhosted, matching the empty hostedLocations.
        /// </summary>
        private static readonly EnumValueEventArgs<PathProcessingLocation> defaultLocation = EnumValueEventArgs<PathProcessingLocation>.GetEnumValueEventArgs(PathProcessingLocation.Path);
        #endregion

        #region Construction
        /// <summary>
        /// Creates the processing order block for a path.
        /// </summary>
        public OutlineContext(AssignerRegularity nameToken, int reasonCount, BuilderInvoker syncObjectLength, 
            AutoSection activeKeywords,
            IEnumerable<ProcessingOrderElement> activeNames = null,
            IEnumerable<ProcessingOrderElement> colorEnabled = null,
            IEnumerable<ProcessingOrderElement> reasonInstance = null,
            Dictionary<ProcessingOrderElement, PathProcessingLocation[]> keywords = null)
            : base(nameToken, reasonCount, activeKeywords)
        {
            // The owner path is needed for every block lookup and connection made later.
            PriroraAssert.Assert(syncObjectLength != null);

            this.ownerPath = syncObjectLength;

            // Each group is copied into a new list, so later changes to the caller's sequences do
            // not affect the order; only NavigateVector replaces the orderable copy.
            if (activeNames != null)
            {
                fixedStartElements = new List<ProcessingOrderElement>(activeNames);
            }
            if (colorEnabled != null)
            {
                orderableElements = new List<ProcessingOrderElement>(colorEnabled);
            }
            if (reasonInstance != null)
            {
                fixedEndElements = new List<ProcessingOrderElement>(reasonInstance);
            }

            // The processing order function is created only when an orderable group exists,
            // starting from that group's values.
            if (this.orderableElements != null)
            {
                ProcessingOrderValueEventArgs valueArgs = new ProcessingOrderValueEventArgs(this.orderableElements);
                this.StoreFunction(this.processingOrderFunction = new EmulatorTree("ProcessingOrder", nameToken,
                    reasonCount, 0,
                    valueArgs, this));
            }

            if (keywords != null)
            {
                foreach (KeyValuePair<ProcessingOrderElement, PathProcessingLocation[]> entry in keywords)
                {
                    ProcessingOrderElement element = entry.Key;
                    PathProcessingLocation[] locationsToSwitchTo = entry.Value;

                    // One location function per movable element, named after the element plus
                    // Location, starting at the path line and given the locations listed for that
                    // element. The keys come from a dictionary, so Add never meets a duplicate.
                    ContextHelper func = new ContextHelper(element + "Location", nameToken, reasonCount, 0,
                        locationFunctionTags,
                        defaultLocation,
                        this,
                        element,
                        locationsToSwitchTo);
                    this.StoreFunction(func);

                    this.locationFunctions.Add(element, func);
                }
            }

            // The order must exist before the first connection, since ConnectBlocks walks
            // pathBlockOrder.
            RebuildBlockOrder();

            // Connect only, without routing silence first.
            CheckPath();

            if (Options.Options.MuteLocksProcessingOrder)
            {
                // Only a fader block of this type is watched. The handler is called once straight
                // away so that input validity matches the fader's current state before any change
                // event arrives.
                this.monitorMutingBlock = syncObjectLength.GetProcessingBlock(Block.FaderBlock) as DirectoryInvoker;
                if (this.monitorMutingBlock != null)
                {
                    this.monitorMutingBlock.queryHeaderAndreasonCount += this.OnMonitorMutingChanged;
                    OnMonitorMutingChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Runs once before the class is first used, so the diagnostic commands are registered a
        /// single time however many paths are built.
        /// </summary>
        static OutlineContext()
        {
            RegisterCommands();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the block types for an element, or null when the table has no entry; callers
        /// check for null. The list returned is the shared table entry itself.
        /// </summary>
        public static List<Block> ConnectResource(ProcessingOrderElement nameToken)
        {
            List<Block> toReturn;
            blockTypesPerElement.TryGetValue(nameToken, out toReturn);
            return toReturn;
        }

        /// <summary>
        /// Snapshot of the elements now hosted off the path line. A new array is made on each call,
        /// so callers can enumerate it without holding the lock.
        /// </summary>
        public ProcessingOrderElement[] UncheckEmulator
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.hostedLocations.Keys.ToArray();
                }
            }
        }

        /// <summary>
        /// Adds the host for a processing location other than the path line
        /// </summary>
        public void FormatAspect(PathProcessingLocation nameToken, DialogTree reasonCount)
        {
            // The path line has no host. Each location must be registered once, because Add throws
            // on a duplicate, and before FindImage moves an element there; otherwise FindImage
            // only traces an error.
            PriroraAssert.Assert(nameToken != PathProcessingLocation.Path);
            processingHosts.Add(nameToken, reasonCount);
        }

        /// <summary>
        /// Replaces the orderable elements and reconnects the path in the new order
        /// </summary>
        public void NavigateVector(IReadOnlyList<ProcessingOrderElement> nameToken)
        {
            // Only the list swap and rebuild run under syncRoot. The connection steps below run
            // outside it to keep the owner-path-then-syncRoot lock order.
            lock (syncRoot)
            {
                orderableElements.Clear();
                orderableElements.AddRange(nameToken);

                RebuildBlockOrder();
            }

            // Three steps in order: route silence into every block after the first, let the owner
            // path regroup, then wire each block to the output of its new predecessor. For
            // example, if order A,B,C becomes A,C,B, B and C first take silence, then C reads A's
            // output and B reads C's.
            ConnectBlocks(true, false);

            ownerPath.ConnectGroup();

            ConnectBlocks(false, true);
        }

        /// <summary>
        /// Connects the blocks of the path in the current order
        /// </summary>
        internal bool CheckPath()
        {
            // Returns false if a block in the order is missing or any link failed. When the owner
            // path reports LoadMenuItem false, it does nothing and returns true.
            return ConnectBlocks(false, true);
        }

        internal bool BatchBuildForm(BitmapSettings nameToken)
        {
            // Reconnects only the block that follows the given one, feeding it the given block's
            // output. Returns true with no change when the block is last or is not in the order.
            return ConnectBlocks(false, true, nameToken);
        }

        private static void AddBlockTypes(List<Block> blockTypes, List<ProcessingOrderElement> elements,
            HashSet<ProcessingOrderElement> excludedElements = null)
        {
            PriroraAssert.Assert(blockTypes != null);

            if (elements != null)
            {
                // Hosted elements are filtered out here; this is how moving an element to a host
                // takes its block off the path line. Elements with no table entry are traced and
                // skipped, so the order is built from the rest.
                foreach (ProcessingOrderElement ord in elements.Where(element => (excludedElements == null) || !excludedElements.Contains(element)))
                {
                    List<Block> value = ConnectResource(ord);

                    if (value == null)
                    {
                        nameToken.TraceEvent(TraceEventType.Error, 0, "No processing blocks stored for element {0}", ord);
                    }
                    else
                    {
                        foreach (Block type in value)
                        {
                            blockTypes.Add(type);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fresh list from the fixed start, then orderable, then fixed end elements, each
        /// minus hosted elements. Example: start Input, orderable EQ,Comp and end Fader with EQ
        /// hosted gives InputBlock, CompBlock, FaderBlock.
        /// </summary>
        private void RebuildBlockOrder()
        {
            // Monitor locks are re-entrant, so NavigateVector and FindImage can call this while
            // already holding syncRoot.
            lock (this.syncRoot)
            {
                HashSet<ProcessingOrderElement> elementsStoredByProcessorHost =
                    new HashSet<ProcessingOrderElement>(this.hostedLocations.Keys);

                pathBlockOrder = new List<Block>();

                AddBlockTypes(pathBlockOrder, fixedStartElements, elementsStoredByProcessorHost);
                AddBlockTypes(pathBlockOrder, orderableElements, elementsStoredByProcessorHost);
                AddBlockTypes(pathBlockOrder, fixedEndElements, elementsStoredByProcessorHost);
            }
        }
        /// <summary>
        /// disconnect routes silence into the chosen blocks, and connect wires each chosen block to
        /// its predecessor's output slot 0; both can run in one call, silence first. With
        /// targetBlock null, the chosen blocks are every block after the first; otherwise only the
        /// block right after targetBlock.
        /// </summary>
        private bool ConnectBlocks(bool disconnect, bool connect, BitmapSettings targetBlock = null)
        {
            bool toReturn = true;

            // The owner path's lock is taken before syncRoot. Nothing is routed while LoadMenuItem
            // is false, and the call then returns true.
            lock (ownerPath.ExitImage())
            {
                if (ownerPath.LoadMenuItem)
                {
                    lock (syncRoot)
                    {
                        // Collect the blocks in the order they are processed on the path
                        List<BitmapSettings> processingBlocks = new List<BitmapSettings>();

                        foreach (Block header in pathBlockOrder)
                        {
                            // Every type is looked up even after a failure, so each missing block
                            // is traced. A null entry keeps the indexes aligned with
                            // pathBlockOrder.
                            BitmapSettings processor = ownerPath.GetProcessingBlock(header) as BitmapSettings;
                            processingBlocks.Add(processor);

                            if (processor == null)
                            {
                                nameToken.TraceEvent(TraceEventType.Error, 0, "Failed to find block of type {0} when setting Processing order for {1}",
                                    header, ownerPath);
                                toReturn = false;
                                
                            }
                        }

                        // Any missing block cancels all routing, so no links are changed when a
                        // block is absent.
                        if (toReturn)
                        {
                            // Indexes start at 1 because each chosen block is paired with the one
                            // before it. Without a target and with 4 blocks this gives 1,2,3; with
                            // 0 or 1 blocks it is empty. A target at index 2 of 5 gives 3; a
                            // target at index 4 gives 5, which the range filter drops.
                            int[] processingBlockNums =
                                ((targetBlock == null)
                                    ? Enumerable.Range(1, Math.Max(0, processingBlocks.Count - 1))
                                    : processingBlocks.Select((block, index) => new { curBlock = block, curIndex = index })
                                        .Where(entry => entry.curBlock == targetBlock)
                                        .Select(entry => entry.curIndex + 1)
                                        .Where(index => index < processingBlocks.Count))
                                .ToArray();

                            if (disconnect)
                            {
                                // Route silence into each block that follows another
                                foreach (int i in processingBlockNums)
                                {
                                    // Silence failures are only traced and do not change the
                                    // return value.
                                    if (!processingBlocks[i].ToggleConnection(FixedRoutes.SILENCE))
                                    {
                                        nameToken.TraceEvent(TraceEventType.Error, 0, "Failed to route SILENCE to block {0}", processingBlocks[i]);
                                    }
                                }
                            }

                            if (connect)
                            {
                                // A failed link sets the result to false, but the loop goes on, so
                                // the other links are still made.
                                foreach (int i in processingBlockNums)
                                {
                                    bool succeeded = false;
                                    BitmapSettings preBlock = processingBlocks[i - 1];
                                    BitmapSettings postBlock = processingBlocks[i];

                                    int outputSlot;
                                    // The later block's input is routed to output slot 0 of the
                                    // earlier block.
                                    if (!preBlock.EditContext(out outputSlot, 0))
                                    {
                                        nameToken.TraceEvent(TraceEventType.Error, 0, "Failed to get output slot for block {0} in path {1}", preBlock, ownerPath);
                                    }
                                    else if (!postBlock.ToggleConnection(outputSlot))
                                    {
                                        nameToken.TraceEvent(TraceEventType.Error, 0, "Failed to SetInputRoute {0} for block {1} in path {2}", outputSlot, postBlock, ownerPath);
                                    }
                                    else
                                    {
                                        succeeded = true;
                                    }

                                    if (!succeeded)
                                    {
                                        toReturn = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return toReturn;
        }
        #endregion

        /// <summary>
        /// Returns a copy of the current path-line order taken under the lock. The array is fixed
        /// size, so adding through the IList throws.
        /// </summary>
        public IList<Block> EditPlugin()
        {
            Header[] toReturn;
            lock (this.syncRoot)
            {
                toReturn = pathBlockOrder.ToArray();
            }

            return toReturn;
        }

        #region Private Methods

        /// <summary>
        /// Runs at construction and on each change raised by the fader block. The processing order
        /// function's input is marked valid when SelectPartition is true or no fader is watched,
        /// and invalid otherwise. Nothing happens when there is no processing order function or the
        /// option is off.
        /// </summary>
        private void OnMonitorMutingChanged(object sender, EventArgs e)
        {
            if (Options.Options.MuteLocksProcessingOrder)
            {
                bool inputsKept = true;
                if (monitorMutingBlock != null)
                {
                    inputsKept = monitorMutingBlock.SelectPartition;
                }
                if (this.processingOrderFunction != null)
                {
                    this.processingOrderFunction.GenericAssignerFunction.SetInputValidity(inputsKept ? InputValidity.InputValid : InputValidity.InputInvalid, true);
                }
            }
        }

        /// <summary>
        /// Elements absent from hostedLocations are on the path line, so Path is the default.
        /// </summary>
        private PathProcessingLocation GetHostedLocation(ProcessingOrderElement element)
        {
            lock (syncRoot)
            {
                PathProcessingLocation oldLocation = this.hostedLocations.TryGetValueOrDefault(element, PathProcessingLocation.Path);
                return oldLocation;
            }
        }

        /// <summary>
        /// Applies the value now held by an element's location function: oldLocation is that
        /// requested location, and hostedOldLocation is where the element is actually hosted.
        /// Example: setting EQ from Path to host X makes hostedLocations[EQ] X, gives X the
        /// EQBlock, rebuilds the order without EQBlock and wires its neighbours together.
        /// </summary>
        public void FindImage(ProcessingOrderElement nameToken)
        {
            ContextHelper location;
            if (!this.locationFunctions.TryGetValue(nameToken, out location))
            {
                OutlineContext.nameToken.TraceEvent(TraceEventType.Error, 0, "Failed to find processing location function for {0}.", nameToken);
                return;
            }

            PathProcessingLocation oldLocation = location.CurrentEnumValue.EnumValue;

            // Set the other location functions to PathLine
            if (oldLocation != PathProcessingLocation.Path)
            {
                // A non-path location holds one element at a time, so any other function showing
                // the same location is set back to the path line. This runs before syncRoot is
                // taken.
                foreach (ContextHelper locFunc in this.locationFunctions.Values.Where(func => func != location))
                {
                    if (locFunc.CurrentEnumValue.EnumValue == oldLocation)
                    {
                        locFunc.SetValue(EnumValueEventArgs<PathProcessingLocation>.GetEnumValueEventArgs(PathProcessingLocation.Path), false);
                    }
                }
            }

            bool shouldRebuildPath = false;
            lock (syncRoot)
            {
                PathProcessingLocation hostedOldLocation = GetHostedLocation(nameToken);

                // Nothing changes when the function already matches the hosted state, so repeating
                // a call with the same value does no work.
                if (oldLocation != hostedOldLocation)
                {
                    if (oldLocation == PathProcessingLocation.Path)
                    {
                        this.hostedLocations.Remove(nameToken);
                    }
                    else
                    {
                        this.hostedLocations[nameToken] = oldLocation;
                    }

                    // The previous host is emptied by passing null before the new host is given
                    // the block.
                    if (hostedOldLocation != PathProcessingLocation.Path)
                    {
                        DialogTree oldHost;
                        if (this.processingHosts.TryGetValue(hostedOldLocation, out oldHost))
                        {
                            oldHost.IncreasePackage(null);
                        }
                        else
                        {
                            OutlineContext.nameToken.TraceEvent(TraceEventType.Error, 0,
                                "Failed to find processing host for {0} whilst removing element {1}.", hostedOldLocation, nameToken);
                        }
                    }

                    if (oldLocation != PathProcessingLocation.Path)
                    {
                        DialogTree newHost;
                        if (this.processingHosts.TryGetValue(oldLocation, out newHost))
                        {
                            List<Block> toHold = ConnectResource(nameToken);
                            // A host takes one block, so the element must map to exactly one block
                            // type. Otherwise the error is traced and no host gets a block, though
                            // hostedLocations already records the new location.
                            if (toHold == null || toHold.Count != 1)
                            {
                                OutlineContext.nameToken.TraceEvent(TraceEventType.Error, 0, "Failed to find exactly 1 block type for element {0} when hosting in {1}.", nameToken, oldLocation);
                            }
                            else
                            {
                                newHost.IncreasePackage(toHold[0]);
                            }
                        }
                        else
                        {
                            OutlineContext.nameToken.TraceEvent(TraceEventType.Error, 0,
                                "Failed to find processing host for {0} to hold element {1}.", oldLocation, nameToken);
                        }
                    }

                    // Only moves onto or off the path line change pathBlockOrder. A move between
                    // two hosts just moves the hosted block.
                    if (hostedOldLocation == PathProcessingLocation.Path || oldLocation == PathProcessingLocation.Path)
                    {
                        RebuildBlockOrder();
                        shouldRebuildPath = true;
                    }
                }
            }

            if (shouldRebuildPath)
            {
                // Runs after syncRoot is released, keeping the lock order; this is connect only,
                // with no silence step.
                ConnectBlocks(false, true);

                ownerPath.ConnectGroup();

                // If this modifies our routing, then we need to have those changes applied to our routing subsystems
                if (this.processingOrderFunction != null)
                {
                    // Refreshes the function so the routing subsystems pick up the changed path.
                    this.processingOrderFunction.RefreshAssignerFunction();
                }
            }
        }

        private static void ShowRegularities()
        {
            Console.WriteLine("Regularities available are:");

            // Only master regularities are listed, since ShowPaths accepts no others.
            foreach (AssignerRegularity regularity in Enum.GetValues(typeof(AssignerRegularity)))
            {
                if (AssignerRegularityHelper.IsMasterRegularity(regularity))
                {
                    Console.WriteLine("{0} {1}", (int)regularity, regularity);
                }
            }
        }

        private static void ShowCommand()
        {
            ShowPaths(true);
        }

        private static void ShowReducedCommand()
        {
            ShowPaths(false);
        }

        /// <summary>
        /// Reads the regularity number and a second number from the command line, then an optional
        /// slave index. With no index, every slave path is shown.
        /// </summary>
        private static void ShowPaths(bool showExtraInfo)
        {
            int regNum;
            Singleton<Interp>.Instance.GetInt(out regNum);
            int onNum;
            Singleton<Interp>.Instance.GetInt(out onNum);

            // Checks that the number is a defined enum value before casting, since a cast from int
            // accepts any value.
            if (!Enum.IsDefined(typeof(AssignerRegularity), regNum))
            {
                Console.WriteLine("Regularity {0} is not a valid regularity. Use ShowRegularities to see valid entries", regNum);
                return;
            }

            AssignerRegularity regularity = (AssignerRegularity)regNum;
            if (!AssignerRegularityHelper.IsMasterRegularity(regularity))
            {
                Console.WriteLine("Regularity {0} is not a Master regularity. Use ShowRegularities to see valid entries", regularity);
                return;
            }

            PathFormatter formatter = DiskLoader.IncreaseProject.ConnectPath(regularity, onNum);

            if (formatter == null)
            {
                Console.WriteLine("Couldn't find formatted entry for {0} {1}", regularity, onNum);
                return;
            }

            List<Path> list = formatter.InsertPath.ToList<Path>();

            if (list.Count == 0)
            {
                Console.WriteLine("{0} {1} doesn't have a format, so doesn't have any slaves to show", regularity, onNum);
                return;
            }

            int first, end;
            if (Singleton<Interp>.Instance.EndOfLine())
            {
                first = 0;
                end = list.Count - 1;
            }
            else
            {
                Singleton<Interp>.Instance.GetInt(out first);
                end = first;
            }

            // When one index is given, first equals end, so the loop runs once. The range check
            // below reports any index outside 0..Count-1.
            for (int i = first; i <= end; ++i)
            {
                if (i < 0 || i >= list.Count)
                {
                    Console.WriteLine("{0} {1} doesn't have slave number {2} - valid range is 0..{3}", regularity, onNum, i, list.Count - 1);
                }
                else
                {
                    PrintProcessingOrder(list[i]);

                    if (showExtraInfo)
                    {
                        Console.WriteLine();
                        ClientLayout.OrderResource(list[i]);
                        Console.WriteLine();
                        ClientLayout.AddCommand(list[i]);
                        Console.WriteLine();
                        ClientLayout.CheckComponent(list[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Prints the path-line blocks in order, followed by the blocks moved to hosts, each with
        /// its block number, output slot 0 and flags. A missing block prints -1 for both number and
        /// slot.
        /// </summary>
        private void PrintProcessingOrder()
        {
            Console.WriteLine("");
            Console.WriteLine("Path {0} has processing order:", this.ownerPath);
            Console.WriteLine("{0,-20} {1,-11} {2,-6}", "<Block Type>", "<Block Num>", "<Block Output Slot>");
            // Maps each hosted element's block type to its host; Add throws if two hosted elements
            // share a block type.
            Dictionary<Header, PathProcessingLocation> hostsPerElement = new Dictionary<Block, PathProcessingLocation>();
            lock (this.syncRoot)
            {
                foreach (KeyValuePair<ProcessingOrderElement, PathProcessingLocation> host in this.hostedLocations)
                {
                    foreach (Header blockType in ConnectResource(host.Key))
                    {
                        hostsPerElement.Add(blockType, host.Value);
                    }
                }
            }

            // Hosted blocks are left out of the path order, so concatenating them lists each block
            // once.
            foreach (Block type in this.EditPlugin().Concat(hostsPerElement.Keys))
            {
                BitmapSettings processor = this.ownerPath.GetProcessingBlock(type) as BitmapSettings;

                int blockNum;
                int outSlot;
                bool bypassed;
                if (processor != null)
                {
                    processor.InsertDeployment(out blockNum);
                    processor.EditContext(out outSlot, 0);
                    bypassed = processor.JoinForm(0);
                }
                else
                {
                    blockNum = -1;
                    outSlot = -1;
                    bypassed = false;
                }

                List<string> extraInfo = new List<string>();

                if (this.ownerPath.DeactivatedBlockReporter.CheckTextFile(type))
                {
                    extraInfo.Add("Deactivated");
                }

                if (bypassed)
                {
                    extraInfo.Add("Bypassed");
                }

                if (hostsPerElement.ContainsKey(type))
                {
                    extraInfo.Add("Moved to " + hostsPerElement[type]);
                }

                Console.WriteLine("{0,-20} {1,-11} {2,-6}   {3}", type, blockNum, outSlot, extraInfo.AsString(false, false));
            }
        }

        private static void PrintProcessingOrder(Path path)
        {
            PriroraAssert.Assert(path != null);

            // Prints only when the path's ProcessingOrderBlock is an OutlineContext; otherwise it
            // prints a message.
            OutlineContext order = path.GetProcessingBlock(Block.ProcessingOrderBlock) as OutlineContext;
            if (order == null)
            {
                Console.WriteLine("Path {0} doesn't have a processing order block", path);
                return;
            }

            order.PrintProcessingOrder();
        }

        private static void RegisterCommands()
        {
            // Registers one command level with three commands; SHOW and SHOWReduced differ only in
            // the extra routing details they print.
            CmdLevel level = new CmdLevel("PROCOrder", "Processing Order diagnostics");

            level.AddCmd(new Cmd("REG", "Shows the regularity numbers taken by other commands", ShowRegularities));
            level.AddCmd(new Cmd("SHOW", "<MasterRegularity> <MasterRegular> [Slave Num (0 based)] Displays Path's process order and extra slot routing info.", ShowCommand));
            level.AddCmd(new Cmd("SHOWReduced", "<MasterRegularity> <MasterRegular> [Slave Num (0 based)] Displays Path's process order with no extra info.", ShowReducedCommand));

            Singleton<Interp>.Instance.AddCmd(level);
        }
        #endregion
    }
}
