/*
 * Base for assigner functions that feed meter graphs: it keeps a list of graph source descriptions
 * and copies it into the prepare data that the base class handles. A function with slave
 * regularity rebuilds the list from its own block when master groups change, and one with master
 * regularity rebuilds it from every slave block when slave groups change. Each rebuild clears and
 * refills the list under sourceInfoLock and then calls PrepareAgain. CleanSolution forces a
 * rebuild by the path that matches the block's regularity. Subclasses decide, through
 * GenerateActivity, which graphable block a processing block yields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Contains the base implementation for assigner functions used to display the MeterGraph selectors in the meters section.
    /// </summary>
    internal abstract class ConditionTable : DisableableAssignerFunction
    {
        #region Member Variables

        private readonly ProcessingBlock processingBlock;
        /// <summary>
        /// Taken from the block at construction; its group-change events drive the rebuilds, and it
        /// supplies the slave blocks.
        /// </summary>
        protected readonly ProcessingBlockGroupingAwareFunction rootOutputAndreasonCount;
        /// <summary>
        /// Index into the graphable block's MeterGraphIDList; a value not below the list's count
        /// makes GetSourceInfo log an error and yield nothing.
        /// </summary>
        private readonly int graphIndex;

        private static readonly SeverityTraceSource trace = 
        new SeverityTraceSource("MeterGraphFunction");

        /// <summary>
        /// Returns the graphable view of a block, or null when it has none, in which case that
        /// block adds no source.
        /// </summary>
        protected abstract IGraphableProcessBlock GenerateActivity(ProcessingBlock nameToken);

        /// <summary>
        /// Guarded by sourceInfoLock; written only by the two group-change handlers and read by
        /// CollatePrepareData.
        /// </summary>
        private readonly List<MeterGraphPrepareEventArgs.SourceInfo> sourceInfoList = 
            new List<MeterGraphPrepareEventArgs.SourceInfo>();
        private readonly object sourceInfoLock = new object();
        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public ConditionTable(string nameToken, AssignerRegularity reasonCount,
            int syncObjectLength, int activeKeywords, ProcessingBlock activeNames,
            int colorEnabled = 0, DisplayAs reasonInstance = DisplayAs.DisplayAsGraph)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, reasonInstance, null, InputValidity.InputValidUnknown, OutputValidity.OutputValidUnknown,
                DisplayUnits.DisplayUnitsUnknown, LedColourType.Green)
        {
            processingBlock = activeNames;
            rootOutputAndreasonCount = activeNames.GroupingAwareFunction;
            graphIndex = colorEnabled;

            SetInputValidity(InputValidity.InputValid, true); // To hide any range parameters.

            // A regularity that is neither slave nor master subscribes to nothing, so its list
            // changes only through CleanSolution.
            if (AssignerRegularityHelper.IsSlaveRegularity(reasonCount))
            {
                // We need to be notified when the master mode on/off parameter changes.
                rootOutputAndreasonCount.MasterGroupsChangedEvent += OnMasterGroupsChanged;
            }
            else if (AssignerRegularityHelper.IsMasterRegularity(reasonCount))
            {
                rootOutputAndreasonCount.SlaveGroupsChangedEvent += OnSlaveGroupsChanged;
            }
        }

        #endregion

        #region Input

        /// <summary>
        /// Response to the Input method
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            // The value is not applied; the call only leaves an error trace.
            TeltanexDesigner.TraceSource.TraceEvent(TraceEventType.Error, 0,
                "GraphAssignerFunction.Input called, but doesn't expect input");
        }

        /// <summary>
        /// Yields null when the block has no graphable view or too few graphs. Otherwise it
        /// describes the graph at graphIndex by its first meter entry and meter count, plus
        /// formatting info from the block's format component, or the format-unaware default when
        /// there is no component. Example: graphIndex 2 on a block with two graphs logs the error
        /// and returns null.
        /// </summary>
        private MeterGraphPrepareEventArgs.SourceInfo GetSourceInfo(ProcessingBlock block)
        {
            MeterGraphPrepareEventArgs.SourceInfo sourceInfo = null;

            IGraphableProcessBlock graphable = GenerateActivity(block);
            if (graphable != null)
            {
                var graphIds = graphable.MeterGraphIDList;
                if (graphIndex >= graphIds.Count)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "GetSourceInfo called for m_dspBlockGraphIndex {0} but DSP has only {1} graph(s)", graphIndex, graphIds.Count);
                }
                else
                {
                    MeterGraphID graphId = graphIds[graphIndex];
                    var firstEntry = graphId.GetFirstMeterEntry();

                    // [BCN-23803] Pass the meter source formatting information to the meter graph to retrieve the correct processing blocks
                    PRIRORA.AudioServer.Common.AudioUtils.IFormatComponentAware formatAware = block.FormatComponentInfo;
                    PRIRORA.AudioServer.Common.AudioUtils.FormatComponent formatComponent = formatAware?.GetFormatComponent();
                    if (formatComponent != null)
                    {
                        sourceInfo = new MeterGraphPrepareEventArgs.SourceInfo(firstEntry, graphId.NumMeters,
                                                                      PRIRORA.AudioServer.Common.AudioUtils.MeterSourceFormattingInfoHelper.ToMeterSourceFormattingInfo(formatComponent));
                    }
                    else
                    {
                        sourceInfo = new MeterGraphPrepareEventArgs.SourceInfo(
                            firstEntry, graphId.NumMeters, MeterSourceFormattingInfo.FormatUnawareFormattingInfo);
                    }
                }
            }
            return sourceInfo;
        }
        #endregion

        #region ProcessEvent

        /// <summary>
        /// The group addition or deletion handler for master modes.
        /// </summary>
        private void OnMasterGroupsChanged(object sender, EventArgs e)
        {
            // Clearing and refilling under one lock means CollatePrepareData never copies a
            // half-built list.
            lock (sourceInfoLock)
            {
                sourceInfoList.Clear();
                var sourceInfo = GetSourceInfo(processingBlock);
                if (sourceInfo != null)
                {
                    sourceInfoList.Add(sourceInfo);
                }
            }

            // Called only after the lock is released, once the list is complete.
            PrepareAgain();
        }

        /// <summary>
        /// The group addition or deletion handler for slave modes.
        /// </summary>
        private void OnSlaveGroupsChanged(object sender, EventArgs e)
        {
            lock (sourceInfoLock)
            {
                sourceInfoList.Clear();
                // Blocks that are not ProcessingBlock are skipped by OfType, and each slave that
                // yields no source is left out, so the list may be shorter than the slave count or
                // empty.
                var slaveBlocks = rootOutputAndreasonCount.GetSlaveBlocks();
                foreach (ProcessingBlock slaveBlock in slaveBlocks.OfType<ProcessingBlock>())
                {
                    MeterGraphPrepareEventArgs.SourceInfo sourceInfo = GetSourceInfo(slaveBlock);
                    if (sourceInfo != null)
                    {
                        sourceInfoList.Add(sourceInfo);
                    }
                }
            }

            PrepareAgain();
        }

        /// <summary>
        /// Master regularity rebuilds from the slave blocks; every other regularity, including one
        /// that is neither master nor slave, rebuilds from its own block. PrepareAgain follows
        /// either way.
        /// </summary>
        public void CleanSolution()
        {
            if (AssignerRegularityHelper.IsMasterRegularity(processingBlock.Regularity))
            {
                OnSlaveGroupsChanged(this, EventArgs.Empty);
            }
            else
            {
                OnMasterGroupsChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Overridden methods

        /// <summary>
        /// Overrides the base function to collect the MeterGraphIndex (or indices depending
        /// on the DSP block) from the param block.
        /// </summary>
        protected override void CollatePrepareData()
        {
            // Created on first use and then reused; the copy below replaces its whole source list
            // each time.
            if (PrepareData == null)
            {
                PrepareData = new MeterGraphPrepareEventArgs();
            }

            var prepareData = PrepareData as MeterGraphPrepareEventArgs;
            lock (sourceInfoLock)
            {
                // Add metergraphs to be set up
                prepareData.SourceInfoList.Clear();
                prepareData.SourceInfoList.AddRange(sourceInfoList);
            }

            base.CollatePrepareData();
        }

        #endregion
    }
}
