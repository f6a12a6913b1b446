/*
 * Builds an audio path as a set of processing blocks keyed by block type, and fans snapshot
 * operations, enable states and user-input events out across those blocks. A static builder must
 * be registered through RegisterProcessingBlockBuilder before any Path is constructed, because the
 * constructor asks it which block types the regularity includes and then has it make each block.
 * Blocks are recorded in two dictionaries so lookups work in both directions. Blocks implementing
 * IInitUsesOtherBlocks get a second initialisation pass once all their siblings exist.
 * OnInUseChanged reapplies enable states, raises the per-path and static events, and drives the
 * in-use LED function.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
// ReSharper disable StringLiteralTypo

namespace PRIRORA.AudioServer.PathLib
{
    /// <summary>
    /// Base class of audio Paths. Currently Paths are specialised into
    /// client inputs, bus outputs, etc. They each consist of a collection of processing
    /// blocks.
    /// </summary>
    public class Path : ISnapshottable, ISwitchableUsage
    {
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(Path));

        /// <summary>
        /// Keys the blocks of a path; the Description attributes give display names for some
        /// members, and InvalidBlock is what GetProcessingBlockType returns for a block this path
        /// does not own.
        /// </summary>
        public enum ProcessingBlockType
        {
            InvalidBlock,
            [Description("EQ")] EQBlock,
            [Description("Compressor")] CompBlock,
            [Description("Gate")] GateBlock,
            [Description("Fader")] FaderBlock,
            [Description("Processing Order")] ProcessingOrderBlock,
            [Description("Bus Routing")] BusRoutingBlock,
            [Description("Bus Sum")] BusSummerBlock,
            [Description("Meter")] MeterBlock,
            InputBlock,
            InputIoSourceControl,
            MultiInputBlock,
            MultiInputIoSourceControl,
            [Description("Filter")] FilterBlock,
            [Description("All Pass Filter")] AllPassBlock,
            NameBlock,
            InsertBlockA,
            InsertBlockB,
            [Description("Delay")] DelayBlock,
            FaderGroupingBlock,
            MuteGroupingBlock,
            ColourBlock,
            OutputBlock,
            TalkbackInjectBlock,
            BusTrimBlock,
            SimpleBusTrimBlock,
            PanBlock,
            RalvodorBlock,
            BusSettingsBlock,
            SoloBlock,
            MatrixSummerBlock,
            RouteNames,
            SoloInPlaceBlock,
            MiscSettingsBlock,
            FaderDimBlock,
            [Description("Dynamics 1")] Dynamics1Block,
            [Description("Dynamics 2")] Dynamics2Block,
            AutoMixMinusRemoveBlock,
            [Description("2nd Fader Gain")] FaderBlock2,
            [Description("AutoMix Member")] AutoMixMemberBlock,
            InputReorderBlock,
            InputReorderSlaveBlock,
            ToneIdTbInjectBlock,
            DirectOutSignalFlowBlock,
            PreToneIdTbBlock,
            EmptyPathBlock,
            FaderRemoteBlock,
            AfvBlock,
            RoutedOfflineStatusBlock,
            VcaDisableProcessingBlock,
            InputRouteControlBlock,
            DawChanBlock,
            DynamicAutomationBlock,
            TalkbackGroupingBlock,
            BusRoutingGroupMasterBlock,
            BackfeedBlock,
            BackfeedBusBlock,
            FftOverlayBlock,
            PathEventProcessingBlock,
            OscControlBlock,
            FormatBlock,
            DirectFeedBlock,
            MonoBlock,

            /// <summary>
            /// Used for EDIV3 source input that behaves like a Mono input despite using a StereoAudioPath
            /// </summary>
            BehaveAsMonoBlock,
            SoloBusBlock,
            FollowMainMixBlock,
            AltOutputBlock,
            FormattingReporterBlock,
            MonitorBlock
        }

        /// <summary>
        /// The base path reports itself as always in use; subclasses override this, and
        /// BlockFunctionsShouldBeEnabled follows it by default.
        /// </summary>
        public virtual bool InUse => true;

        #region Public Events

        #region InUseChanged

        /// <summary>
        /// The path, the in-use state and the reformat flag are fixed when the args are built,
        /// since their setters are private.
        /// </summary>
        public class InUseChangedEventArgs : EventArgs
        {
            private readonly Path _path;
            private bool _inUse;
            private bool _reFormat;

            public InUseChangedEventArgs(Path path, bool inUse, bool reFormat = false)
            {
                this._path = path;
                this.InUse = inUse;
                this.ReFormat = reFormat;
            }

            public Path Path => _path;

            public bool InUse
            {
                get => this._inUse;
                private set => this._inUse = value;
            }

            public bool ReFormat
            {
                get => this._reFormat;
                private set => this._reFormat = value;
            }
        }

        public event EventHandler InUseChanged;
        /// <summary>
        /// Static, so a single subscriber hears in-use changes from every path instance.
        /// </summary>
        public static event EventHandler<InUseChangedEventArgs> AnyPathInUseChanged;

        /// <summary>
        /// The order matters: block enable states are updated first, so handlers of either event
        /// already see functions enabled or disabled to match the new state.
        /// </summary>
        protected void OnInUseChanged(bool reFormat = false)
        {
            // First, instruct the child blocks to update their underlying AF/GF state
            this.ApplyAllBlockEnableStates();

            // InUse is read once so the per-path event, the LED and the static event all report
            // the same value even if a virtual override could change between reads.
            bool isInUse = this.InUse;

            var args = new InUseChangedEventArgs(this, isInUse, reFormat);
            // Then the path
            this.InUseChanged?.Invoke(this, args);

            // Then the physical function

            _onfunc.SendToDisplays(isInUse ? LedValueEventArgs.On : LedValueEventArgs.Off);

            // The static event is raised last, after the path's own subscribers and the LED have
            // been updated.
            AnyPathInUseChanged?.Invoke(this, args);
        }

        #endregion

        #endregion

        #region Public Properties

        /// <summary>
        /// Regular is used in conjunction with Regularity to uniquely identify a Path
        /// in the GenericStorage framework. Hence it should identify its rank in a starter set
        /// of, for example, console input paths.
        /// </summary>
        public int Regular => _regular;

        public AssignerRegularity Regularity => _regularity;

        /// <summary>
        /// Protected view of the type-to-block map, for subclasses that need both the key and the
        /// block.
        /// </summary>
        protected IReadOnlyDictionary<ProcessingBlockType, ProcessingBlock> AllProcessingBlockTypesAndBlocks => _processingBlocks;

        public IEnumerable<ProcessingBlock> AllProcessingBlocks => _processingBlocks.Values;

        public IEnumerable<ProcessingBlockType> AllProcessingBlockTypes => _processingBlocks.Keys;

        /// <summary>
        /// Flattens the generic functions of every block into one sequence, block by block in
        /// dictionary order.
        /// </summary>
        public IEnumerable<GenericFunctionLib.GenericFunction> AllGenericFunctions => AllProcessingBlocks.SelectMany(pb => pb.AllGenericFunctions);

        /// <summary>
        /// Every path shares this builder, and the constructor depends on it, so it must be
        /// registered before the first Path is created.
        /// </summary>
        protected static PathProcessingBlockBuilder ProcessingBlockBuilder
        {
            get
            {
                PriroraAssert.Assert(_processingBlockBuilder != null, "Path.ProcessingBlockBuilder hasn't been registered");
                return _processingBlockBuilder;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Meant to be called exactly once at startup; a second call trips the assert.
        /// </summary>
        public static void RegisterProcessingBlockBuilder(PathProcessingBlockBuilder pathProcessingBlockBuilder)
        {
            PriroraAssert.Assert(_processingBlockBuilder == null, "Path.ProcessingBlockBuilder registered more than once");
            _processingBlockBuilder = pathProcessingBlockBuilder;
        }

        #endregion

        #region Non-Public Methods

        public Path(AssignerRegularity regularity, int regular)
        {
            this._regularity = regularity;
            this._regular = regular;

            // The in-use LED function uses index 0 and starts Off; only OnInUseChanged changes it
            // afterwards.
            AssignerFunction viInf = new ReadonlyLedAssignerFunction("PathInUse", regularity, regular, 0, LedValueEventArgs.Off);

            this._onfunc = viInf;

            List<IInitUsesOtherBlocks> blocksNeedingInitDone = new List<IInitUsesOtherBlocks>();
            // The path configuration decides which block types exist for this regularity; a null
            // list logs an error and leaves the path with no blocks, though the LED function has
            // already been set.
            IReadOnlyList<ProcessingBlockType> blocks = ProcessingBlockBuilder.PathConfig.GetProcessingBlockTypesIncluded(regularity);
            if (blocks == null)
            {
                Path.s_trace.TraceEvent(TraceEventType.Error, 0, $"No Processing blocks entry registered for {regularity}");
                return;
            }
            foreach (ProcessingBlockType pbt in blocks)
            {
                // MakeProcessingBlock records the block in both maps itself; a null result,
                // whether expected or an error, is simply skipped here.
                ProcessingBlock pb = MakeProcessingBlock(pbt);
                if (pb != null)
                {
                    // Block user input is forwarded through b_OnUserInput, so subscribers to the
                    // path's UserInput hear from every block.
                    pb.UserInput += b_OnUserInput;

                    if (pb is IInitUsesOtherBlocks pbt1)
                    {
                        blocksNeedingInitDone.Add(pbt1);
                    }
                }
            }

            // This second pass runs only after every block exists, so a block can look up its
            // siblings, for example through GetProcessingBlock, without depending on the
            // configured creation order.
            foreach (IInitUsesOtherBlocks pbt in blocksNeedingInitDone)
            {
                pbt.OnOtherBlocksCreated();
            }
        }

        private ProcessingBlock MakeProcessingBlock(ProcessingBlockType blockType)
        {
            // When the builder returns null, noConfigError tells whether the block's absence is
            // expected; only an unexpected absence is logged.
            ProcessingBlock pb = ProcessingBlockBuilder.MakeBlock(blockType, _regularity, _regular, this, out bool noConfigError);
            if (pb != null)
            {
                // Dictionary.Add throws if the same block type is listed twice in the
                // configuration, so the type list must be free of duplicates.
                this._processingBlocks.Add(blockType, pb);
                this._processingBlockTypes.Add(pb, blockType);
            }
            else if (!noConfigError)
            {
                Path.s_trace.TraceEvent(TraceEventType.Error, 0, $"Failed to create processing block {blockType} for {this}");
            }

            return pb;
        }

        /// <summary>
        /// Hook that lets subclasses enable or disable the functions of a block type; by default
        /// every block simply follows InUse.
        /// </summary>
        protected virtual bool BlockFunctionsShouldBeEnabled(ProcessingBlockType blockType)
        {
            return InUse;
        }

        private void ApplyAllBlockEnableStates()
        {
            foreach (KeyValuePair<ProcessingBlockType, ProcessingBlock> kvp in _processingBlocks)
            {
                ApplyBlockEnableState(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Public entry for re-evaluating one block after its own conditions change; an unknown
        /// type is logged and nothing is altered.
        /// </summary>
        public void UpdateAssignerFunctionEnables(ProcessingBlockType blockType)
        {
            if (this._processingBlocks.TryGetValue(blockType, out ProcessingBlock pb))
            {
                ApplyBlockEnableState(blockType, pb);
            }
            else
            {
                Path.s_trace.TraceEvent(TraceEventType.Error, 0, $"UpdateAssignerFunctionEnables failed to find block of type {blockType}");
            }
        }

        private void ApplyBlockEnableState(ProcessingBlockType blockType, ProcessingBlock block)
        {
            // For example, when InUse is false and the hook is not overridden, every block's
            // assigner functions are set to Disabled.
            FunctionEnableState enableState = BlockFunctionsShouldBeEnabled(blockType) ? FunctionEnableState.Enabled : FunctionEnableState.Disabled;
            block.SetAssignerFunctionEnableState(enableState);
        }

        public ProcessingBlock GetProcessingBlock(ProcessingBlockType blockType)
        {
            // TryGetValue leaves pb null when the type is absent, so callers get null rather than
            // an exception.
            this._processingBlocks.TryGetValue(blockType, out ProcessingBlock pb);
            return pb;
        }

        /// <summary>
        /// Reverse lookup through the second map; a block that this path did not create yields
        /// InvalidBlock.
        /// </summary>
        protected ProcessingBlockType GetProcessingBlockType(ProcessingBlock processingBlock)
        {
            if (!this._processingBlockTypes.TryGetValue(processingBlock, out var result)) {
                result = ProcessingBlockType.InvalidBlock;
            }

            return result;
        }

        #endregion

        public override string ToString()
        {
            // Regularity and regular separated by a space; for example, regular 3 gives the
            // regularity name followed by " 3".
            return $"{Regularity} {Regular}";
        }

        /// <summary>
        /// One line per block, in dictionary order, using each block's own ToString for the
        /// description.
        /// </summary>
        public string ListProcessingBlocks()
        {
            string info = "Processing Blocks defined are:\n";
            foreach (ProcessingBlockType pbt in this._processingBlocks.Keys)
            {
                info += pbt + ": " + this._processingBlocks[pbt] + "\n";
            }

            return info;
        }

        public event EventHandler UserInput;

        /// <summary>
        /// The original sender, which is the block and not the path, is passed on so subscribers
        /// can tell which block raised the input.
        /// </summary>
        private void b_OnUserInput(object sender, EventArgs e)
        {
            this.UserInput?.Invoke(sender, e);
        }

        #region ISnapshottable explicit interface

        /// <summary>
        /// Every ISnapshottable member below forwards the call to each block in dictionary order;
        /// the only exception is FirePercentage, which throws.
        /// </summary>
        void ISnapshottable.ClearCurrentMemento()
        {
            foreach (ProcessingBlock pb in this._processingBlocks.Values)
            {
                pb.ClearCurrentMemento();
            }
        }

        void ISnapshottable.ClearEditMemento()
        {
            foreach (ProcessingBlock pb in this._processingBlocks.Values)
            {
                pb.ClearEditMemento();
            }
        }

        /// <summary>
        /// Storing is delegated per block, so the store mode and filter are interpreted by each
        /// block separately.
        /// </summary>
        void ISnapshottable.StoreInSnapshot(ISnapshot snapshot, StoreMode storeMode, ISnapshotFilter filter)
        {
            foreach (ProcessingBlock pb in this._processingBlocks.Values)
            {
                pb.StoreInSnapshot(snapshot, storeMode, filter);
            }
        }

        /// <summary>
        /// The same id is passed to every block so they prepare for the same fire operation before
        /// Fire is called.
        /// </summary>
        void ISnapshottable.PrepareForFire(int id)
        {
            foreach (ProcessingBlock pb in this._processingBlocks.Values)
            {
                pb.PrepareForFire(id);
            }
        }

        void ISnapshottable.Fire()
        {
            foreach (ProcessingBlock pb in this._processingBlocks.Values)
            {
                pb.Fire();
            }
        }

        void ISnapshottable.FirePercentage(double percentage)
        {
            // Percentage firing is not offered by paths; callers get NotSupportedException.
            throw new NotSupportedException();
        }

        void ISnapshottable.FireToCrossfade(ISnapshotCrossfadeCollection crossfadeCollection, SnapshotFilterArgs filterArgs)
        {
            foreach (ProcessingBlock pb in this._processingBlocks.Values)
            {
                pb.FireToCrossfade(crossfadeCollection, filterArgs);
            }
        }

        void ISnapshottable.FireEditMemento()
        {
            foreach (ProcessingBlock pb in this._processingBlocks.Values)
            {
                pb.FireEditMemento();
            }
        }

        /// <summary>
        /// The same ref flag passes through every block in turn, so each block sees what earlier
        /// blocks left and can change it.
        /// </summary>
        void ISnapshottable.PendingChanges(ref bool hasPendingChanges, ISnapshotFilter filter, PendingChangesMode mode)
        {
            foreach (ProcessingBlock pb in this._processingBlocks.Values)
            {
                pb.PendingChanges(ref hasPendingChanges, filter, mode);
            }
        }

        void ISnapshottable.SetFilter(ISnapshotFilter filter, FilterSetMode mode, SnapshotFilterArgs filterArgs)
        {
            foreach (ProcessingBlock pb in this._processingBlocks.Values)
            {
                pb.SetFilter(filter, mode, filterArgs);
            }
        }

        #endregion
        #region Fields

        private readonly int _regular;
        private readonly AssignerRegularity _regularity;
        /// <summary>
        /// Forward map from type to block; it is filled only by MakeProcessingBlock, together with
        /// the reverse map below.
        /// </summary>
        private readonly Dictionary<ProcessingBlockType, ProcessingBlock> _processingBlocks = new Dictionary<ProcessingBlockType, ProcessingBlock>();
        /// <summary>
        /// Reverse map used by GetProcessingBlockType; it holds the same pairs as the forward map,
        /// the other way round.
        /// </summary>
        private readonly Dictionary<ProcessingBlock, ProcessingBlockType> _processingBlockTypes = new Dictionary<ProcessingBlock, ProcessingBlockType>();

        /// <summary>
        /// The read-only LED assigner function that shows whether the path is in use.
        /// </summary>
        private readonly AssignerFunction _onfunc;

        /// <summary>
        /// Static and set once by RegisterProcessingBlockBuilder; the ProcessingBlockBuilder
        /// property asserts that it has been set.
        /// </summary>
        private static PathProcessingBlockBuilder _processingBlockBuilder;

        #endregion
    }
}
