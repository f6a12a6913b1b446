using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    /// <summary>
    /// Abstract. A AssignerFunction which displays meters. Abstract method <see cref="GetSourceInfo"/> is implemented by subclasses to provide <see cref="MeterPrepareEventArgs.SourceInfo"/>
    /// </summary>
    public abstract class GroupAwareMeterAssignerFunction : DisableableAssignerFunction
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource(nameof(GroupAwareMeterAssignerFunction));

        private static readonly string[] meterLegends = {"Mtr", "Meter"};

        /// <summary>
        /// False until PrepareMemberData has run once; CollatePrepareData uses it to prepare
        /// lazily.
        /// </summary>
        private bool memberDataPrepared;

        private readonly ProcessingBlock processingBlock;
        private readonly MeterFormatBehaviour formatBehaviour;
        private readonly AudioUtils.FormattingReporter formattingReporter;
        private MeterOverloadDisplayMode overloadDisplayMode;
        private readonly int blockMeterIndex;

        /// <summary>
        /// For live mode only.
        /// </summary>
        private IReadOnlyList<MeterPrepareEventArgs.SourceInfo> sourceInfos =
            Array.Empty<MeterPrepareEventArgs.SourceInfo>();

        /// <summary>
        /// Guards only the swap and the read of sourceInfos. The list is built outside the lock and
        /// then replaced whole, never changed in place.
        /// </summary>
        private readonly object sourceInfoLock = new object();

        /// <param name="processingBlock">The block containing the <see cref="GroupingAwareFunction"/> which will be used to apply formatting context</param>
        /// <param name="formatBehaviour">Set te <see cref="MeterFormatBehaviour"/> so that this meter displays the level on the fader ('Master format'), or the output of the fader ('Slave format'), or the level without applying any gain ('Format unaware'). If not set if will default to MasterFormat for mster regularity, SlaveFormat for all other regularities.</param>
        /// <param name="blockMeterIndex">This is the index into the meters exposed by a block, eg bad me or a DSP. Each block or DSP has it's own indexes.</param>
        protected GroupAwareMeterAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
            ProcessingBlock processingBlock, MeterFormatBehaviour? formatBehaviour = null, int blockMeterIndex = 0,
            DisplayAs displayAs = DisplayAs.DisplayAsMeter) : base(name, regularity, regular, index, displayAs,
            AssignableFunction.NoValueEventArgs, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            // The prepare paths read GroupingAwareFunction, so the block must already have one.
            PriroraAssert.Assert(processingBlock?.GroupingAwareFunction != null,
                "GroupAwareMeterAssignerFunction must only be created with ProcessingBlocks that have called AddGroupAwareFunction.");
            AddLegends(meterLegends);
            this.processingBlock = processingBlock;
            this.blockMeterIndex = blockMeterIndex;
            // Without an explicit behaviour: master regularity gives MasterMeter, slave regularity
            // gives SlaveMeter, and anything else gives StandaloneMeter.
            if (formatBehaviour.HasValue)
            {
                this.formatBehaviour = formatBehaviour.Value;
            }
            else
            {
                if (AssignerRegularityHelper.IsMasterRegularity(regularity)) this.formatBehaviour = MeterFormatBehaviour.MasterMeter;
                else if (AssignerRegularityHelper.IsSlaveRegularity(regularity))
                    this.formatBehaviour =
                        MeterFormatBehaviour.SlaveMeter;
                else this.formatBehaviour = MeterFormatBehaviour.StandaloneMeter;
            }

            // Meters are display-only, so input is refused.
            SetInputValidity(InputValidity.InputInvalid, true);
            formattingReporter = new ProcessingBlockFormattingReporter(processingBlock);
            // Any formatting change rebuilds the source list and re-prepares.
            formattingReporter.FormattingChanged += OnFormattingChanged;
        }

        /// <summary>
        /// This method is not needed
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            ((TraceSource) trace).TraceEvent(TraceEventType.Error, 0, "Input called, but doesn't expect input");
        }

        public void SetOverloadDisplayMode(MeterOverloadDisplayMode meterOverloadDisplayMode)
        {
            overloadDisplayMode = meterOverloadDisplayMode;
            // Overload mode is copied into the prepare data, so it needs a fresh collate.
            PrepareAgain(); //force recomputation of all the data
        }

        /// <summary>
        /// A given block should return a SourceInfo to be displayed at the given meter index 
        /// </summary>
        /// <param name="meterableProcessingBlock">The processing block which supports metering</param>
        /// <param name="blockMeterIndex">The index of the meter</param>
        /// <param name="legNumberInBlock">Can be used to get the format leg</param>
        protected abstract MeterPrepareEventArgs.SourceInfo GetSourceInfo(ProcessingBlock meterableProcessingBlock,
            int blockMeterIndex, int legNumberInBlock);

        protected static MeterPrepareEventArgs.SourceInfo BuildSourceInfo(ProcessingBlock processingBlock,
            MeterEntry meterEntry, int legNumberInBlock)
        {
            FormatComponent formatComponent = null;

            // A block that knows its format component takes precedence, and legNumberInBlock is
            // then ignored.
            var formatComponentAware = processingBlock.FormatComponentInfo;
            if (formatComponentAware != null)
            {
                //Processing block is directly aware of it's format component. Used for ProcessingBlocks with only 1 formatted leg or output. eg. GainStageBlock (allows 1 leg of RSP to control, said leg could being leg 0 or 1), MonitorMeteringBlock (which allows gain formatting individual outputs, but is a lagacy block with no 'legs')
                formatComponent = formatComponentAware.GetFormatComponent();
            }
            else
            {
                //Block is assumed to have one format component per 'leg'. eg. MeteringBlock: bus Mtr leg 1,leg2,leg3 with each meter being formatted with a separate, individual format component
                //Block is allowed to use a format with a single leg, in which case you still pass legNo 0, and it will use the first and only leg
                //This does however assume you don't have one leg per format component
                var formatComponents = processingBlock.FormatInfo?.GetFormat()?.FormatComponents;
                if (formatComponents is
                    not
                    null) //can be null if either FormatProxy is not assigned (some legacy block!), or IFormatInfo.GetFormat() returns null! Processing block that is using IParentFormatInfoProxy is responsible for returning a non-null format or using a different IFormatInfo implementation!
                {
                    // Example: with 2 components, leg 2 is logged and the meter falls back to
                    // format-unaware.
                    if (legNumberInBlock < formatComponents.Count)
                    {
                        formatComponent = formatComponents[legNumberInBlock];
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error,
                            $"BuildSourceInfo given invalid leg number {legNumberInBlock} for {processingBlock} with {formatComponents.Count} legs");
                    }
                }
            }

            // No component found means the level is shown without any gain formatting.
            var sourceInfo = new MeterPrepareEventArgs.SourceInfo(meterEntry,
                formatComponent != null
                    ? formatComponent.ToMeterSourceFormattingInfo()
                    : MeterSourceFormattingInfo.FormatUnawareFormattingInfo);
            return sourceInfo;
        }

        private void PrepareOwnSourceInfo()
        {
            var value = GetSourceInfo(processingBlock, blockMeterIndex, 0);
            // A null source gives an empty list, not a list holding null.
            MeterPrepareEventArgs.SourceInfo[] newInfo = value != null ? new[] {value} : Array.Empty<MeterPrepareEventArgs.SourceInfo>();
            lock (sourceInfoLock)
            {
                sourceInfos = newInfo;
            }
        }

        private void PrepareSlaveSourceInfo()
        {
            // A master meter shows one source per slave block. If there are no slaves, the list is
            // empty.
            var slaveBlocks = processingBlock.GroupingAwareFunction?.GetSlaveBlocks() ?? new List<ProcessingBlock>();
            var sourceInfoList = new List<MeterPrepareEventArgs.SourceInfo>(slaveBlocks.Count);
            foreach (var slaveBlock in slaveBlocks)
            {
                var value = GetSourceInfo(slaveBlock, blockMeterIndex, 0);
                if (value != null) sourceInfoList.Add(value);
            }

            lock (sourceInfoLock)
            {
                sourceInfos = sourceInfoList;
            }
        }

        /// <summary>
        /// Applies formatting to all the legs within this block
        /// </summary>
        private void PrepareLegSourceInfo()
        {
            // One source if the block is component aware, otherwise one per format component, or 0
            // without a format. For example, 3 components give legs 0, 1 and 2.
            var count = formattingReporter.IsFormatComponentAware ? 1 : formattingReporter.Format?.NumComponents ?? 0;
            var list = new List<MeterPrepareEventArgs.SourceInfo>(count);
            for (var i = 0; i < count; i++)
            {
                var value = GetSourceInfo(processingBlock, blockMeterIndex, i);
                if (value != null) list.Add(value);
            }

            lock (sourceInfoLock)
            {
                sourceInfos = list;
            }
        }

        private void PrepareSiblingSourceInfo()
        {
            // Uses the first master with this block's regularity; with none, this block stands in
            // as the head of the siblings.
            var lastOrDefault = processingBlock.GroupingAwareFunction.GetMasterBlocks()
                .Find(HasSameRegularity) ?? processingBlock;
            var slaveBlocks = lastOrDefault.GroupingAwareFunction?.GetSlaveBlocks() ?? new List<ProcessingBlock>();
            // Siblings are ordered by Regular. SortedList.Add throws ArgumentException if two
            // blocks share a Regular.
            var sortedList = new SortedList<int, ProcessingBlock> {{lastOrDefault.Regular, lastOrDefault}};
            foreach (var processingBlock1 in slaveBlocks)
                if (processingBlock1.Regularity == Regularity)
                    sortedList.Add(processingBlock1.Regular, processingBlock1);
            var sourceInfoList = new List<MeterPrepareEventArgs.SourceInfo>(sortedList.Count);
            foreach (var processingBlock2 in sortedList.Values)
            {
                var value = GetSourceInfo(processingBlock2, blockMeterIndex, 0);
                if (value != null) sourceInfoList.Add(value);
            }

            lock (sourceInfoLock)
            {
                sourceInfos = sourceInfoList;
            }
        }

        public void UpdateMeterSourceInfo()
        {
            // Same path as a formatting change, so callers can force a rebuild after grouping
            // changes.
            OnFormattingChanged(this, EventArgs.Empty);
        }

        private void OnFormattingChanged(object sender, EventArgs e)
        {
            //update the list of meters
            PrepareMemberData();
            // Member data must be rebuilt first, so the new prepare sees the new source list.
            PrepareAgain();
        }

        private void PrepareMemberData()
        {
            if (formatBehaviour == MeterFormatBehaviour.MasterMeter)
            {
                PrepareSlaveSourceInfo();
            }
            else if (formatBehaviour == MeterFormatBehaviour.SlaveMeter)
            {
                PrepareOwnSourceInfo();
            }
            else if (formatBehaviour == MeterFormatBehaviour.StandaloneMeter)
            {
                PrepareLegSourceInfo();
            }
            else if (formatBehaviour == MeterFormatBehaviour.SiblingFormatted)
            {
                PrepareSiblingSourceInfo();
            }
            else
            {
                ((TraceSource) trace).TraceEvent(TraceEventType.Error, 0,
                    "UpdateMeterSourceInfo called with unsupported format behaviour {0}", formatBehaviour);
            }

            // Set even for an unsupported behaviour, so CollatePrepareData does not retry on every
            // call.
            memberDataPrepared = true;
        }

        /// <inheritdoc/>
        /// This assumes that PrepareMeterSourceInfo has been called prior to this
        /// as would be the case if all your block was constructed before the hardware communication
        /// had started
        protected override void CollatePrepareData()
        {
            //In case this was constructed after startup and hasn't had PrepareMemberData called
            if (!memberDataPrepared) PrepareMemberData();

            // Prepare data of any other type is replaced, and a non-null mismatch is logged.
            if (PrepareData is not MeterPrepareEventArgs prepareEventArgs)
            {
                if (PrepareData != null)
                    trace.TraceEvent(TraceEventType.Error, "CollatePrepareData replacing PrepareData of incorrect type {0}", PrepareData);
                prepareEventArgs = new MeterPrepareEventArgs();
                PrepareData = prepareEventArgs;
            }

            // Copies under the lock so a concurrent rebuild cannot swap the list mid-copy.
            lock (sourceInfoLock)
            {
                prepareEventArgs.SourceInfoList.Clear();
                prepareEventArgs.SourceInfoList.AddRange(sourceInfos);
            }

            prepareEventArgs.MeterOverloadDisplayMode = overloadDisplayMode;
            base.CollatePrepareData();
        }

        private bool HasSameRegularity(ProcessingBlock otherBlock)
        {
            return otherBlock.Regularity == processingBlock.Regularity;
        }
    }
}
