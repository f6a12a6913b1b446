/*
 * Drives an engine Lt/Rt downmixer that has six input legs and six outputs, of which only the
 * first two carry Lt and Rt. Engine resources are allocated and freed under a lock that the
 * leg-mapping code also takes. Master blocks wait for format info and then subscribe to format
 * changes. Each change relabels the inputs, rebuilds the table that maps format components to
 * legs, and reattaches the output meter, first on this block and then on each slave block. A block
 * without its own format info borrows it from the first master block that has some.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common;
using AudioUtils = PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    // A representation of an audio mix engine's mixer object
    internal class DeploymentProvider : BitmapSettings, MemoryQueue
    {
        // Debug
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LtRtDownMixerBlock");

        // Format Component to incomming leg mapping, remains static in all instantiations
        private static readonly Dictionary<LtRtDownMixerProcess.Leg, AudioUtils.FormatComponent> legToFormatComponent = new Dictionary<LtRtDownMixerProcess.Leg, AudioUtils.FormatComponent>
        {
            {LtRtDownMixerProcess.Leg.LeftLeftTotal, new AudioUtils.FormatComponent("", "", "", FormatComponentType.Xyz,  -1.0, 0, 0)},
            {LtRtDownMixerProcess.Leg.RightRightTotal, new AudioUtils.FormatComponent("", "", "", FormatComponentType.Xyz,  1.0, 0, 0)},
            {LtRtDownMixerProcess.Leg.Centre, new AudioUtils.FormatComponent("", "", "", FormatComponentType.Xyz,  0.0, 0.0, 0.0)},
            {LtRtDownMixerProcess.Leg.Lfe, new AudioUtils.FormatComponent("", "", "", FormatComponentType.Sub,  0.0, 0.0, 0.0)}, 
            {LtRtDownMixerProcess.Leg.LeftSurround, new AudioUtils.FormatComponent("", "", "", FormatComponentType.Xyz,  -1.0, 1, 0)},
            {LtRtDownMixerProcess.Leg.RightSurround, new AudioUtils.FormatComponent("", "", "", FormatComponentType.Xyz,  1.0, 1, 0)}
        };

        // Target Format Components, which is supported by standard levels and pans
        private static readonly List<AudioUtils.FormatComponent> outputFormatComponents = new List<AudioUtils.FormatComponent>
        {
            new AudioUtils.FormatComponent("Lt", "Lt", "Left Total", FormatComponentType.Xyz, -1.0, 0, 0),
            new AudioUtils.FormatComponent("Rt", "Rt", "Right Total", FormatComponentType.Xyz,  1.0, 0, 0),
        };

        // Output leg labels; only the first two outputs carry a signal
        private static readonly StringListValueEventArgs outputLegLabels = new StringListValueEventArgs(new List<string>()
        {outputFormatComponents[0].Label, outputFormatComponents[1].Label, "N/A", "N/A","N/A", "N/A"});

        /// <summary>
        /// Published with the current format's component labels; it starts as six empty strings.
        /// </summary>
        private readonly
            PRIRORA.AssignerLib.ReadonlyStringListAssignerFunction inputLegLabels;
        /// <summary>
        /// Meter whose labels come from the fixed Lt and Rt output components; it is attached on a
        /// slave block.
        /// </summary>
        private readonly SymbolHelper outputMeter;

        public DeploymentProvider(PRIRORA.NetworkTypes.AssignerRegularity regularity,
            int regular, PRIRORA.NetworkTypes.AutoSection section) : base(regularity, regular, section,
            LedColourType.NotSet, false, false)
        {
            StoreAssignerFunction(outputMeter = new SymbolHelper("LtRtDownMixerOutputMeter",
                    regularity, regular, 0,
                    0, 2),
                null);

            // Six empty labels match NumInputs until a format arrives and UpdateInputLegLabels
            // replaces them.
            inputLegLabels = new PRIRORA.AssignerLib.ReadonlyStringListAssignerFunction("LtRtDownMixerInputLegLabels",
                regularity, regular, 0,
                new StringListValueEventArgs(Enumerable.Range(0, 6).Select(c => "").ToList()));
            new PRIRORA.AssignerLib.ReadonlyStringListAssignerFunction("LtRtDownMixerOutputLegLabels",
                regularity, regular, 0,
                outputLegLabels);

            SelectDrive("LtRtDownMixerIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);

            AddResetFunction("LtRtDownMixerReset");
            AddGroupAwareFunction();

            // Only master blocks register for format info here; non-master blocks are refreshed
            // through the master's group loops.
            if (Regularity.IsMasterRegularity())
                CallWhenFormatInfoReady(OnFormatInfoReady);
        }

        // Total input count
        public override int NumInputs => 6;

        // Total output count for the block
        public override int NumOutputs => 6;

        // The underlying downmixer process in the engine
        private LtRtDownMixerProcess DownMixer
        {
            // The process is kept in the base class's messageList field.
            set => messageList = value;
            // Yields null when the field holds anything else, which the null checks below treat as
            // not allocated.
            get => (messageList as LtRtDownMixerProcess);
        }

        /// <summary>
        /// Keeps only the grouped slave blocks that are downmixers; other block types are filtered
        /// out.
        /// </summary>
        private IEnumerable<DeploymentProvider> SlaveBlocks =>
            GroupingAwareFunction.GetSlaveBlocks().OfType<DeploymentProvider>();

        private IEnumerable<DeploymentProvider> MasterBlocks =>
            GroupingAwareFunction.GetMasterBlocks().OfType<DeploymentProvider>();

        // Allocate engine resources
        protected override void DisposeMenu()
        {
            // The same cancelList lock guards allocation, freeing and
            // UpdateFormatComponentToDspLeg, so mapping and freeing cannot overlap.
            lock (cancelList)
            {
                DownMixer = DspEngine.AddCommand.LtRtDownMixers.Allocate();
            }
        }

        // Free engine resources
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (DownMixer != null)
                {
                    DspEngine.AddCommand.LtRtDownMixers.Free(DownMixer);
                    // Cleared so that later mapping calls skip the freed process and a second Free
                    // is not attempted.
                    DownMixer = null;
                }
            }
        }

        /// <summary>
        /// Returns this block's own format when it has format info, otherwise the format of the
        /// first master block that has some, otherwise null. A slave therefore follows its master's
        /// format.
        /// </summary>
        public AudioUtils.Format SearchDatabase()
        {
            var formatInfo = FormatInfo;
            if (formatInfo != null)
            {
                return formatInfo.GetFormat();
            }

            var masterBlocks = MasterBlocks;
            if (masterBlocks != null)
                foreach (var masterBlock in masterBlocks)
                {
                    var baseFormatInfo = masterBlock.FormatInfo;
                    if (baseFormatInfo != null)
                    {
                        return baseFormatInfo.GetFormat();
                    }
                }

            return null;
        }

        private void OnFormatInfoReady()
        {
            var baseFormatInfo = FormatInfo;
            if (baseFormatInfo != null)
            {
                // Subscribed once here; the three group updates below then run again on every
                // format change.
                baseFormatInfo.FormatChangedEvent += OnFormatChanged;
            }

            // Runs the same three updates as OnFormatChanged, so the group is correct before the
            // first change arrives.
            UpdateInputLegLabelsForGroup();
            UpdateFormatComponentToLegForGroup();
            UpdateOutputMeterLabelsForGroup();
        }

        private void OnFormatChanged(AudioUtils.FormatChangeType formatChange)
        {
            UpdateInputLegLabelsForGroup();
            UpdateFormatComponentToLegForGroup();
            UpdateOutputMeterLabelsForGroup();
        }

        // Updates the current format label
        public void RemoveIcon()
        {
            // Reattaches only the output meter labels across the group; the leg labels and the
            // mapping stay as they are.
            UpdateOutputMeterLabelsForGroup();
        }

        private void UpdateInputLegLabelsForGroup()
        {
            UpdateInputLegLabels();
            // Each slave resolves its own format through SearchDatabase, so it may fall back to
            // the master's format.
            foreach (var slaveBlock in SlaveBlocks)
            {
                slaveBlock.UpdateInputLegLabels();
            }
        }

        private void UpdateInputLegLabels()
        {
            var format = SearchDatabase();
            if (format != null)
            {
                inputLegLabels.SendValue(format.FormatComponents.Select(c => c.Label).ToList());
            }
        }

        // Clone the display to the appropriate downstream definition
        private void UpdateOutputMeterLabelsForGroup()
        {
            UpdateOutputMeterLabels();
            foreach (var slaveBlock in SlaveBlocks)
            {
                slaveBlock.UpdateOutputMeterLabels();
            }
        }

        private void UpdateOutputMeterLabels()
        {
            // A slave uses itself and a master uses its first slave. A block that is neither, or a
            // master with no slaves, attaches nothing.
            var meterBlock = Regularity.IsSlaveRegularity() ? this :
                Regularity.IsMasterRegularity() ? SlaveBlocks.FirstOrDefault() : null;
            if (meterBlock != null)
            {
                // Passes the fixed Lt and Rt components whatever the input format is.
                outputMeter.AttachPlugin(meterBlock,
                    outputFormatComponents);
            }
        }

        private void UpdateFormatComponentToLegForGroup()
        {
            UpdateFormatComponentToDspLeg();
            foreach (var slaveBlock in SlaveBlocks)
            {
                slaveBlock.UpdateFormatComponentToDspLeg();
            }
        }

        // Now lets intialize the leg mappings based on the matching format components.
        private void UpdateFormatComponentToDspLeg()
        {
            // Held for the whole mapping, so DownMixer cannot be freed between the null check and
            // SetFormatComponentToLeg.
            lock (cancelList)
            {
                if (DownMixer != null)
                {
                    // Check the input format
                    var format = SearchDatabase();
                    if (format != null)
                    {
                        // Only six-component formats are mapped. Any other count falls through to
                        // the assert below and leaves the process's previous mapping in place.
                        if (format.NumComponents == 6)
                        {
                            // Start with no leg assigned to any component
                            var formatComponentToLeg =
                                Enumerable.Range(0, format.NumComponents).Select(c => LtRtDownMixerProcess.Leg.NoLeg)
                                    .ToArray();
                            // For each of the formats in the parent
                            for (var componentIndex = 0; componentIndex < format.NumComponents; ++componentIndex)
                            {
                                // Find the equivalent Leg to this format component
                                var equivalentLegs = legToFormatComponent.Where(c =>
                                    format.FormatComponents.ElementAt(componentIndex).IsPositionallyEquivalentTo(
                                        c.Value)).Select(c => c.Key).ToArray();
                                // Zero matches and several matches both leave that component at
                                // NoLeg after the assert, so one bad component does not stop the
                                // others from being mapped. For example, a component equivalent
                                // only to the RightSurround entry gets RightSurround at its index.
                                if (equivalentLegs.Length < 1)
                                {
                                    PriroraAssert.Assert(false,
                                        $"Failed to find equivalent Leg for format component at index {componentIndex}");
                                }
                                else if (equivalentLegs.Length > 1)
                                {
                                    PriroraAssert.Assert(false,
                                        $"Non-unique equivalent Leg for format component at index {componentIndex}");
                                }
                                else
                                {
                                    // The array is indexed by input format component, so entry i
                                    // names the leg that component i feeds.
                                    formatComponentToLeg[componentIndex] = equivalentLegs[0];
                                }
                            }

                            // Sends the whole six-entry table at once, NoLeg entries included.
                            DownMixer.SetFormatComponentToLeg(formatComponentToLeg);
                            // The verbose trace lists the six legs in component order.
                            trace.TraceEvent(
                                TraceEventType.Verbose,
                                0,
                                string.Format("{0} called for \"{1} {2}\"; ", "UpdateFormatComponentToDspLeg",
                                    Regularity, Regular) +
                                string.Format("formatComponentToLeg=[{0} {1} {2} {3} {4} {5}]",
                                    formatComponentToLeg[0], formatComponentToLeg[1], formatComponentToLeg[2],
                                    formatComponentToLeg[3], formatComponentToLeg[4], formatComponentToLeg[5])
                            );
                            // Returning here means the unsupported-format assert below is reached
                            // only for other component counts.
                            return;
                        }

                        // Should never get here if only supporting formats 
                        PriroraAssert.Assert(false,
                            "Unsupported format \"" + format.DisplayName + "\" for LtRtDownMixer.");
                    }
                }
            }
        }
    }
}
