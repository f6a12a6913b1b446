/*
 * Broadcast family store of meter source loaders: a channel loader built inline, five bus-type
 * loaders built by CreateSelector from a name prefix, and a single-option loader for PFL and AFL
 * buses. ExitPackage maps each supported regularity and its DSP form to one of these. Every other
 * regularity, including the dry, solo, matrix and talkback ones, logs an error and gets the
 * fallback loader.
 */
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class SymbolSite : SymbolFactory
    {
        #region member variables

        /// <summary>
        /// The same label pairs as the Live store, used by every loader here.
        /// </summary>
        private static readonly string[] inputNames = { "In", "Input" };
        private static readonly string[] postNames = { "Post", "Post All" };
        private static readonly string[] preNames = { "Pre", "Pre Fader" };
        private static readonly string[] trimNames = { "Trim", "Post Trim" };

        private readonly CommandLoader channelSelector;
        private readonly CommandLoader auxSelector;
        private readonly CommandLoader stemSelector;
        private readonly CommandLoader masterSelector;
        private readonly CommandLoader trackBusSelector;
        private readonly CommandLoader mixMinusSelector;
        private readonly CommandLoader postProcOnlySelector;

        #endregion

        public SymbolSite()
        {
            // Channel options match the Live store, with post trim on the input block as the
            // default.
            channelSelector = new CommandLoader();
            new ConfigTree("ChanMeterSourceInput", inputNames, channelSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.Unassigned, Path.ProcessingBlockType.InvalidBlock));
            new ConfigTree("ChanMeterSourcePostProc", postNames, channelSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.Assigned, Path.ProcessingBlockType.InvalidBlock));
            new ConfigTree("ChanMeterSourcePreFader", preNames, channelSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.AssginedIndependntly, Path.ProcessingBlockType.FaderBlock));
            new ConfigTree("ChanMeterSourcePostTrim", trimNames, channelSelector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.AssignedIndependentlyReversed, Path.ProcessingBlockType.InputBlock), true);

            // Each call builds a separate loader with its own options and IntercancelSet, so these
            // five never share a selected source.
            auxSelector = CreateSelector("Aux");
            stemSelector = CreateSelector("Stem");
            masterSelector = CreateSelector("Master");
            trackBusSelector = CreateSelector("TrackBus");
            mixMinusSelector = CreateSelector("MixMinus");
            postProcOnlySelector = CreatePostProcOnlySelector();
        }

        /// <summary>
        /// Creates a selector with input, post processing, pre fader and post trim sources for the given prefix
        /// </summary>
        private CommandLoader CreateSelector(string prefix)
        {
            // Option names are the prefix plus a fixed suffix; for "Stem" that gives
            // StemMeterSourceInput, StemMeterSourcePostProc, StemMeterSourcePreFader and
            // StemMeterSourcePostTrim. Post processing is the default, and post trim reads the bus
            // trim block.
            var selector = new CommandLoader();
            new ConfigTree($"{prefix}MeterSourceInput", inputNames, selector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.Unassigned, Path.ProcessingBlockType.InvalidBlock));
            new ConfigTree($"{prefix}MeterSourcePostProc", postNames, selector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.Assigned, Path.ProcessingBlockType.InvalidBlock), true);
            new ConfigTree($"{prefix}MeterSourcePreFader", preNames, selector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.AssginedIndependntly, Path.ProcessingBlockType.FaderBlock));
            new ConfigTree($"{prefix}MeterSourcePostTrim", trimNames, selector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.AssignedIndependentlyReversed, Path.ProcessingBlockType.BusTrimBlock));
            return selector;
        }

        /// <summary>
        /// The loader has one option, the post processing site, which is also the default, so its
        /// source is set there at construction and no other option here can change it.
        /// </summary>
        private CommandLoader CreatePostProcOnlySelector()
        {
            var selector = new CommandLoader();
            new ConfigTree("PostProcOnlyMeterSource", postNames, selector,
                           new TreeNodeSite(TreeNodeSite.ViewDesigner.Assigned, Path.ProcessingBlockType.InvalidBlock), true);
            return selector;
        }

        /// <summary>
        /// Only non-dry regularities are listed, and each pair maps a regularity and its DSP form
        /// to one loader. Example: PerDspStem gives the stem loader, PerAflBus the
        /// post-processing-only loader, and PerDryChan the fallback with an error trace.
        /// </summary>
        public override CommandLoader ExitPackage(AssignerRegularity nameToken)
        {
            CommandLoader selector;
            switch (nameToken)
            {
                case AssignerRegularity.PerChan:
                case AssignerRegularity.PerDspChan:
                    selector = channelSelector;
                    break;
                case AssignerRegularity.PerAux:
                case AssignerRegularity.PerDspAux:
                    selector = auxSelector;
                    break;
                case AssignerRegularity.PerStem:
                case AssignerRegularity.PerDspStem:
                    selector = stemSelector;
                    break;
                case AssignerRegularity.PerMaster:
                case AssignerRegularity.PerDspMaster:
                    selector = masterSelector;
                    break;
                case AssignerRegularity.PerTrackBus:
                case AssignerRegularity.PerDspTrackBus:
                    selector = trackBusSelector;
                    break;
                case AssignerRegularity.PerMixMinus:
                case AssignerRegularity.PerDspMixMinus:
                    selector = mixMinusSelector;
                    break;
                case AssignerRegularity.PerPflBus:
                case AssignerRegularity.PerDspPflBus:
                case AssignerRegularity.PerAflBus:
                case AssignerRegularity.PerDspAflBus:
                    selector = postProcOnlySelector;
                    break;
                default:
                    // The fallback is the base class's loader, which no option here targets.
                    TeltanexDesigner.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "BroadcastMeterSourceSelectorStore.GetMeterSourceSelector() doesn't support regularity {0}", nameToken);
                    selector = nameInstance;
                    break;
            }

            return selector;
        }
    }
}
