/*
 * Builds the meter tap-point selector sets for each kind of broadcast channel, once per store
 * instance, and returns the set that matches a block's regularity. The constructor fills seven
 * read-only sets: the channel set is written out entry by entry, five more come from
 * CreateSelectors with a name prefix, and one holds only the post-processing point.
 * GetMeterSourceSelector only reads these fields, so both regularities of a pair, and every call,
 * get the same set instance. A regularity it does not handle is traced as an error and falls back
 * to the inherited DefaultSelectors.
 */
namespace AudioServer
{
    using System.Diagnostics;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Provides the meter source selectors for each kind of channel
    /// in Broadcast applications
    /// </summary>
    internal class BroadcastMeterSourceSelectorStore : MeterSourceSelectorStore
    {
        /// <summary>
        /// The legend arrays are static, so every entry in every set built here shares the same
        /// two-text arrays.
        /// </summary>
        private static readonly string[] InLegends = { "In", "Input" };

        private static readonly string[] PostProcLegends = { "Post", "Post All" };

        private static readonly string[] PreFaderLegends = { "Pre", "Pre Fader" };

        private static readonly string[] PostTrimLegends = { "Trim", "Post Trim" };

        /// <summary>
        /// Used for CHANNEL1 and CHANNEL2; the other sets are used for the regularity pairs in
        /// GetMeterSourceSelector.
        /// </summary>
        private readonly MeterSourceSelectorSet channelSelectors;

        private readonly MeterSourceSelectorSet auxSelectors;

        private readonly MeterSourceSelectorSet stemSelectors;

        private readonly MeterSourceSelectorSet masterSelectors;

        private readonly MeterSourceSelectorSet trackBusSelectors;

        private readonly MeterSourceSelectorSet mixMinusSelectors;

        private readonly MeterSourceSelectorSet postProcOnlySelectors;

        /// <summary>
        /// Initializes the meter source selectors for the broadcast meters
        /// </summary>
        public BroadcastMeterSourceSelectorStore()
        {
            // The channel set differs from a CreateSelectors set in two places: its PostTrim tap
            // names InputBlock rather than OutputTrim, and its last argument is true on PostTrim
            // rather than on PostProc.
            this.channelSelectors = new MeterSourceSelectorSet();
            // Each entry is handed the set it belongs to; the entry object itself is not kept by
            // this class.
            new MeterSourceSelectorEntry("ChanMeterSourceInput", InLegends, this.channelSelectors, new MeterTapPoint(MeterTapPoint.Tap.Input, Path.ProcessingBlockType.None), false);
            new MeterSourceSelectorEntry("ChanMeterSourcePostProc", PostProcLegends, this.channelSelectors, new MeterTapPoint(MeterTapPoint.Tap.PostProc, Path.ProcessingBlockType.None), false);
            new MeterSourceSelectorEntry("ChanMeterSourcePreFader", PreFaderLegends, this.channelSelectors, new MeterTapPoint(MeterTapPoint.Tap.PreFader, Path.ProcessingBlockType.FaderBlock), false);
            new MeterSourceSelectorEntry("ChanMeterSourcePostTrim", PostTrimLegends, this.channelSelectors, new MeterTapPoint(MeterTapPoint.Tap.PostTrim, Path.ProcessingBlockType.InputBlock), true);

            // Each call builds a separate set, so these five sets are distinct objects whose
            // entries differ only in name, e.g. "Aux" yields "AuxMeterSourceInput" through
            // "AuxMeterSourcePostTrim".
            this.auxSelectors = this.CreateSelectors("Aux");
            this.stemSelectors = this.CreateSelectors("Stem");
            this.masterSelectors = this.CreateSelectors("Master");
            this.trackBusSelectors = this.CreateSelectors("TrackBus");
            this.mixMinusSelectors = this.CreateSelectors("MixMinus");
            this.postProcOnlySelectors = this.CreatePostProcOnlySelectors();
        }

        /// <summary>
        /// Gets the meter source selectors for the given regularity.
        /// </summary>
        /// <param name="regularity">The GUI regularity of the block we are asking for meter selectors for.</param>
        /// <returns>The meter source selectors for the given regularity.</returns>
        public override MeterSourceSelectorSet GetMeterSourceSelector(AssignerRegularity regularity)
        {
            MeterSourceSelectorSet selectors;
            // Regularities come in numbered pairs that map to one shared set, so no set is built
            // or copied per call.
            switch (regularity)
            {
                case AssignerRegularity.CHANNEL1:
                case AssignerRegularity.CHANNEL2:
                    selectors = this.channelSelectors;
                    break;
                case AssignerRegularity.AUX1:
                case AssignerRegularity.AUX2:
                    selectors = this.auxSelectors;
                    break;
                case AssignerRegularity.STEM1:
                case AssignerRegularity.STEM2:
                    selectors = this.stemSelectors;
                    break;
                case AssignerRegularity.MASTER1:
                case AssignerRegularity.MASTER2:
                    selectors = this.masterSelectors;
                    break;
                case AssignerRegularity.TRACKBUS1:
                case AssignerRegularity.TRACKBUS2:
                    selectors = this.trackBusSelectors;
                    break;
                case AssignerRegularity.MIXMINUS1:
                case AssignerRegularity.MIXMINUS2:
                    selectors = this.mixMinusSelectors;
                    break;
                // Cue and MMAUX regularities get the set whose only entry is the post-processing
                // point.
                case AssignerRegularity.CUE_1:
                case AssignerRegularity.CUE_2:
                case AssignerRegularity.MMAUX1:
                case AssignerRegularity.MMAUX2:
                    selectors = this.postProcOnlySelectors;
                    break;
                // Any regularity not listed above is traced as an error and answered with the
                // inherited DefaultSelectors, so the call still returns rather than throwing.
                default:
                    MeterSourceSelection.Severity.TraceEvent(TraceEventType.Error, 0, "BroadcastMeterSourceSelectorStore.GetMeterSourceSelector() doesn't support regularity {0}", regularity);
                    selectors = this.DefaultSelectors;
                    break;
            }

            return selectors;
        }

        /// <summary>
        /// Creates the full set of meter source selectors for a kind of block.
        /// </summary>
        /// <param name="name">The name prefix that identifies the kind of block.</param>
        /// <returns>The meter source selectors.</returns>
        private MeterSourceSelectorSet CreateSelectors(string name)
        {
            // Entries are added in the same order as in the channel set: Input, PostProc,
            // PreFader, PostTrim.
            MeterSourceSelectorSet selectors = new MeterSourceSelectorSet();
            new MeterSourceSelectorEntry(name + "MeterSourceInput", InLegends, selectors, new MeterTapPoint(MeterTapPoint.Tap.Input, Path.ProcessingBlockType.None), false);
            // In these sets the last argument is true only on the PostProc entry.
            new MeterSourceSelectorEntry(name + "MeterSourcePostProc", PostProcLegends, selectors, new MeterTapPoint(MeterTapPoint.Tap.PostProc, Path.ProcessingBlockType.None), true);
            new MeterSourceSelectorEntry(name + "MeterSourcePreFader", PreFaderLegends, selectors, new MeterTapPoint(MeterTapPoint.Tap.PreFader, Path.ProcessingBlockType.FaderBlock), false);
            // This PostTrim tap names the OutputTrim block type, where the channel set's PostTrim
            // tap names InputBlock.
            new MeterSourceSelectorEntry(name + "MeterSourcePostTrim", PostTrimLegends, selectors, new MeterTapPoint(MeterTapPoint.Tap.PostTrim, Path.ProcessingBlockType.OutputTrim), false);
            return selectors;
        }

        /// <summary>
        /// Creates the meter source selectors for blocks that only offer the post processing point.
        /// </summary>
        /// <returns>The meter source selectors.</returns>
        private MeterSourceSelectorSet CreatePostProcOnlySelectors()
        {
            // The single entry reuses the shared post-processing legends and carries the only true
            // last argument in the set.
            MeterSourceSelectorSet selectors = new MeterSourceSelectorSet();
            new MeterSourceSelectorEntry("PostProcOnlyMeterSource", PostProcLegends, selectors, new MeterTapPoint(MeterTapPoint.Tap.PostProc, Path.ProcessingBlockType.None), true);
            return selectors;
        }
    }
}
