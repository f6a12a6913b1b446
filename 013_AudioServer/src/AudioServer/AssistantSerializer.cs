/*
 * Tracks which route feeds a bus from a path's DSP chain, and whether that feed sits before or
 * after the fader. The feed point chosen on the assigner is mapped to a processing block type, and
 * slot 0 of that block is asked for a route while the path's queue is locked. UpdateHardware and
 * the path's slot-change event both reach RefreshFeed, which does the lookup only for slave
 * regularities and then has the parent feed push the result to hardware. The pre- or post-fader
 * state is recomputed on each UpdateHardware, and an event is raised only when it changes.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using static PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType;
using IHasConfigurableFeed = PRIRORA.AudioServer.Common.ProcessingBlockLib.IHasConfigurableFeed;
using ProcessingBlockType = PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType;

namespace AudioServer
{
    internal class AssistantSerializer : AssemblyDictionary
    {
        /// <summary>
        /// DSP block of the path, or null when the path has none or it is not a TeltanexQueue; null
        /// gives an empty block order and an Input fader relation.
        /// </summary>
        private readonly TeltanexQueue dspBlock;

        private readonly QueueSettings path;

        /// <summary>
        /// Block type the current route was read from. Only RefreshFeed sets it, and
        /// OnFeedSlotChanged uses it to ignore changes to other blocks; it is 0 until the first
        /// refresh.
        /// </summary>
        private ProcessingBlockType feedBlockType;

        public AssistantSerializer(string name, AssignerRegularity regularity, int regular,
            int index, BusFeedPoint defaultFeedPoint,
            IHasConfigurableFeed
                parentFeed, QueueSettings path)
            : base(name, regularity, regular, index, defaultFeedPoint,
                parentFeed)
        {
            PriroraAssert.Assert(parentFeed != null);
            PriroraAssert.Assert(path != null);
            dspBlock = path.GetProcessingBlock(Dsp) as TeltanexQueue;
            this.path = path;
            path.captionInitialized += OnOutputsChanged;
            path.versionInitialized += OnFeedSlotChanged;
            // Computed once here; after this, only UpdateHardware recomputes it.
            feedRelativeToFader = CalculateFeedRelativeToFader();

            RefreshAssignerFunction();
        }

        /// <summary>
        /// Last route read by RefreshFeed; it stays 0 for paths whose regularity is not a slave
        /// regularity, since only that branch assigns it.
        /// </summary>
        private int feedRoute;

        public override int FindTreeNode => feedRoute;

        private BusFeedRelativeToFader feedRelativeToFader;

        /// <summary>
        /// The only slot read for a route, and the only slot whose change events cause a refresh.
        /// </summary>
        private const int FeedSlot = 0;

        protected override void UpdateHardware()
        {
            RefreshFeed();

            // The old value is kept so that the change event fires only on a real change, such as
            // PreFader to PostFader, not on every hardware update.
            BusFeedRelativeToFader previous = feedRelativeToFader;
            feedRelativeToFader = CalculateFeedRelativeToFader();
            if (feedRelativeToFader != previous) { OnFeedRelativeToFaderChanged(); }
        }

        private void RefreshFeed()
        {
            // Non-slave paths skip the lookup, leaving feedRoute and feedBlockType unchanged.
            if (path.Regularity.IsSlaveRegularity())
            {
                ProcessingBlockType blockType;
                feedRoute = GetFeedRoute(out blockType);
                feedBlockType = blockType;

                // force hardware to be updated according to the newly acquired Route Source ID & Port
                m_parentHasConfigurableFeed.UpdateFeedSource();

                if (BusFeedPointFunction.Trace.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    BusFeedPointFunction.Trace.TraceEvent(TraceEventType.Verbose, 0,
                        "PathBusFeedPointFunction: UpdateHardware called on {0} {1}, value {2} ({3}), set feed to {4}",
                        base.GenericAssignerFunction.Regularity, base.GenericAssignerFunction.Regular,
                        base.CurrentEnumValue.EnumValue,
                        CurrentFeedPoint(), feedRoute);
                }
            }
        }

        /// <summary>
        /// Falls back to an empty array both when there is no DSP block and when DeployPath returns
        /// null, so callers can enumerate without null checks.
        /// </summary>
        private IList<ProcessingBlockType> GetBlockOrder() =>
            dspBlock?.DeployPath() ?? new ProcessingBlockType[0];

        /// <summary>
        /// Scans the DSP order and returns the block just before blockType. With order [A, Gain,
        /// B], asking for Gain gives A; if blockType is first or absent, 0 is returned.
        /// </summary>
        private ProcessingBlockType GetPrecedingBlock(ProcessingBlockType blockType)
        {
            ProcessingBlockType preceding = 0;
            ProcessingBlockType previous = 0;

            foreach (ProcessingBlockType current in GetBlockOrder())
            {
                if (current == blockType)
                {
                    preceding = previous;
                    break;
                }

                previous = current;
            }

            return preceding;
        }

        /// <summary>
        /// Maps the assigner's current feed point to the block type whose output is the feed; feed
        /// points not listed here give 0, which GetFeedRoute treats as a failure.
        /// </summary>
        private ProcessingBlockType GetFeedBlockType()
        {
            ProcessingBlockType blockType;

            switch (CurrentFeedPoint())
            {
                case BusFeedPoint.Dicer:
                    blockType = path.ExtractNode();
                    break;
                case BusFeedPoint.UserPre:
                    blockType = UserPre;
                    break;
                case BusFeedPoint.UserPost:
                    blockType = UserPost;
                    break;
                case BusFeedPoint.Fader:
                    blockType = Gain;
                    break;
                case BusFeedPoint.Routing:
                    // Routing feeds from the last block in the DSP order; this gives 0 if the order
                    // is empty.
                    blockType = GetBlockOrder().LastOrDefault();
                    break;
                case BusFeedPoint.PreFader:
                    // These three cases feed from whatever block precedes Gain, Outputs or
                    // DspInPort in the current order, so the result follows any reordering of the
                    // chain.
                    blockType = GetPrecedingBlock(Gain);
                    break;
                case BusFeedPoint.ProcessingInput:
                    blockType = GetPrecedingBlock(Outputs);
                    break;
                case BusFeedPoint.Dsp:
                    blockType = GetPrecedingBlock(DspInPort);
                    break;
                default:
                    blockType = 0;
                    break;
            }

            return blockType;
        }

        /// <summary>
        /// The feed type is resolved before the lock is taken, and the lock covers both lookups. A
        /// false RegisterDisk returns FixedRoutes.SILENCE without logging; a zero block type or a
        /// missing or non-ControlInfo block is logged and also returns SILENCE. If ChangeNetwork
        /// fails, the failure is logged and whatever it wrote to route is returned. blockType is
        /// reported in every case.
        /// </summary>
        private int GetFeedRoute(out ProcessingBlockType blockType)
        {
            int route = FixedRoutes.SILENCE;
            ProcessingBlockType feedType = GetFeedBlockType();
            lock (path.GenerateQueue())
            {
                if ((path.RegisterDisk))
                {
                    if (feedType != 0)
                    {
                        ControlInfo feedBlock = path.GetProcessingBlock(feedType) as ControlInfo;
                        if (feedBlock == null)
                        {
                            BusFeedPointFunction.Trace.TraceEvent(TraceEventType.Error, 0,
                                "Failed to get feed block for {0} {1} for block type {2}", path.Regularity,
                                path.Regular, feedType);
                        }
                        else if (!feedBlock.ChangeNetwork(out route, FeedSlot))
                        {
                            BusFeedPointFunction.Trace.TraceEvent(TraceEventType.Error, 0,
                                "Failed to get feed slot for {0} {1} for block type {2}", path.Regularity,
                                path.Regular, feedType);
                        }
                    }
                    else
                    {
                        BusFeedPointFunction.Trace.TraceEvent(TraceEventType.Error, 0,
                            "Failed to find feed block type for {0} {1}", path.Regularity,
                            path.Regular);
                    }
                }
            }

            blockType = feedType;
            return route;
        }

        /// <summary>
        /// Handler for the path's versionInitialized event; it refreshes only when the change hits
        /// slot 0 of the block the current route came from.
        /// </summary>
        private void OnFeedSlotChanged(Path changedPath, ProcessingBlockType blockType, int slot)
        {
            if (blockType == feedBlockType && slot == FeedSlot)
            {
                RefreshFeed();
            }
        }

        private void OnOutputsChanged() { base.RefreshOutputs(); }

        public override BusFeedRelativeToFader GetFeedRelativeToFader() { return feedRelativeToFader; }

        /// <summary>
        /// Without a DSP block the result is Input. Dicer and PreFader always give PreFader, and
        /// Fader and Routing always give PostFader. Any other feed point walks the DSP order:
        /// meeting the feed block before Gain gives PreFader, while meeting Gain first, or never
        /// meeting the feed block, leaves PostFader. For order [UserPre, Gain, UserPost], UserPre
        /// gives PreFader and UserPost gives PostFader.
        /// </summary>
        private BusFeedRelativeToFader CalculateFeedRelativeToFader()
        {
            BusFeedRelativeToFader relative = BusFeedRelativeToFader.Input;
            if ((dspBlock != null))
            {
                BusFeedPoint feedPoint = CurrentFeedPoint();
                switch (feedPoint)
                {
                    case BusFeedPoint.Dicer:
                    case BusFeedPoint.PreFader:
                        relative = BusFeedRelativeToFader.PreFader;
                        break;

                    case BusFeedPoint.Fader:
                    case BusFeedPoint.Routing:
                        relative = BusFeedRelativeToFader.PostFader;
                        break;

                    default:
                        ProcessingBlockType feedType = GetFeedBlockType();
                        relative = BusFeedRelativeToFader.PostFader;
                        foreach (ProcessingBlockType blockType in GetBlockOrder())
                        {
                            if (blockType == Gain)
                            {
                                //
                                // Preceding section returned BusFeedPoint.Fader so the 
                                // section is either the Fader or post fader
                                //
                                break;
                            }

                            if (blockType == feedType)
                            {
                                //
                                // Preceding section returned a non-Fader feed point so the 
                                // section is pre fader
                                //

                                relative = BusFeedRelativeToFader.PreFader;
                                break;
                            }
                        }

                        break;
                }
            }

            return relative;
        }
    }
}
