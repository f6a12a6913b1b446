/*
 * Runs a six-in, six-out Lt/Rt decoder block. It takes a decoder process from the DSP engine and
 * frees it again, and whenever the format of this block, or of its first master that has one,
 * becomes ready or changes, it does three things: it pushes speaker enable flags and angles to the
 * decoder, publishes leg labels, and refreshes the output meter's format display. Only a
 * master-regularity block registers for format info, and it then repeats each of those steps for
 * its slave blocks. Every access to the decoder process is serialised by locking cancelList.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace AudioServer
{
    internal class PartitionOptions : BitmapSettings, MemoryQueue
    {
        public PartitionOptions(AssignerRegularity regularity, int regular, AutoSection autoSection)
            : base(regularity, regular, autoSection, LedColourType.Red, false, false)
        {
            // The output meter function is registered with the base through StoreAssignerFunction
            // and kept for UpdateFormatIcon; it is built with SpeakerCount legs.
            StoreAssignerFunction(outputMeterFunction = new SymbolHelper("LtRtDecoderOutputMeter", regularity, regular, 0, 0, SpeakerCount),null); 
            // The format leg labels start as six empty strings and are replaced by
            // SendFormatLegLabels once a format is known.
            formatLegLabelsFunction = new ReadonlyStringListAssignerFunction("LtRtDecoderFormatLegLabels", regularity, regular, 0, new StringListValueEventArgs(Enumerable.Range(0, SpeakerCount).Select(i => string.Empty).ToList()));
            // The input leg labels are fixed: Lt and Rt on the first two inputs, and N/A on the
            // other four.
            new ReadonlyStringListAssignerFunction("LtRtDecoderInputLegLabels", regularity, regular, 0, inputLegLabels);   
            SelectDrive("LtRtDecoderIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            AddResetFunction("LtRtDecoderReset");
            AddGroupAwareFunction();

            // Only a master waits for format info; slaves are updated when the master's group
            // methods walk SlaveBlocks.
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                CallWhenFormatInfoReady(OnFormatInfoReady);
            }
        }

        /// <summary>
        /// This count sets the inputs, the outputs, the meter legs and the component limit checked
        /// in SendFormatInfoToDsp.
        /// </summary>
        private const int SpeakerCount = 6;

        private readonly SymbolHelper outputMeterFunction;

        private readonly ReadonlyStringListAssignerFunction formatLegLabelsFunction;

        private static readonly SeverityTraceSource tracer = new SeverityTraceSource("LtRtDecoderBlock");

        /// <summary>
        /// Lookups go through IsPositionallyEquivalentTo, so only the coordinates matter and the
        /// empty names play no part. For example, a planar component at X -1, Y 0 maps to -30
        /// degrees and one at X 1, Y 1 maps to 110. With five entries, at most five of the six legs
        /// can ever be enabled.
        /// </summary>
        private static readonly Dictionary<FormatComponent, float> speakerPositionsDegs =
            new Dictionary<FormatComponent, float>
            {
                { new FormatComponent("", "", "", FormatComponentType.Xyz, -1.0, 0.0, 0.0),   -30.0f },
                { new FormatComponent("", "", "", FormatComponentType.Xyz,  1.0, 0.0, 0.0),   30.0f },
                { new FormatComponent("", "", "", FormatComponentType.Xyz,  0.0, 0.0, 0.0),   0.0f },
                { new FormatComponent("", "", "", FormatComponentType.Xyz, -1.0, 1.0, 0.0),   -110.0f },
                { new FormatComponent("", "", "", FormatComponentType.Xyz,  1.0, 1.0, 0.0),   110.0f }
            };

        private static readonly string notApplicableLabel = "N/A";

        private static readonly StringListValueEventArgs inputLegLabels = new StringListValueEventArgs(new List<string>(new string[]{"Lt", "Rt", notApplicableLabel, notApplicableLabel, notApplicableLabel, notApplicableLabel}));

        public override int NumInputs
        {
            get
            {
                return SpeakerCount;
            }
        }

        public override int NumOutputs
        {
            get
            {
                return SpeakerCount;
            }
        }

        /// <summary>
        /// The process is held in the base's messageList; the as cast gives null when it is unset
        /// or of another type, and callers treat null as not allocated.
        /// </summary>
        private LtRtDecoderProcess DecoderProcess
        {
            get
            {
                return messageList as LtRtDecoderProcess;
            }

            set
            {
                messageList = value;
            }
        }

        private IEnumerable<PartitionOptions> SlaveBlocks
        {
            get
            {
                // Only grouped blocks that are PartitionOptions are returned; any others are
                // skipped.
                return base.GroupingAwareFunction.GetSlaveBlocks().OfType<PartitionOptions>();
            }
        }

        private IEnumerable<PartitionOptions> MasterBlocks
        {
            get
            {
                // Only grouped blocks that are PartitionOptions are returned; any others are
                // skipped.
                return base.GroupingAwareFunction.GetMasterBlocks().OfType<PartitionOptions>();
            }
        }

        /// <summary>
        /// Allocates the DSP resources
        /// </summary>
        protected override void DisposeMenu()
        {
            // Allocation holds the same lock as SaveFunction and SendFormatInfoToDsp, so a format
            // update never runs while the process is being replaced.
            lock (cancelList)
            {
                DecoderProcess = DspEngine.AddCommand.LtRtDecoders.Allocate();
            }

        }

        /// <summary>
        /// Frees the dsp resources used
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                // The process is freed at most once, because the null set afterwards turns later
                // calls here and in SendFormatInfoToDsp into no-ops.
                if (DecoderProcess != null)
                {
                    DspEngine.AddCommand.LtRtDecoders.Free(DecoderProcess);
                    DecoderProcess = null;
                }
            }
        }

        /// <summary>
        /// Finds the format of this block, or of its first master that has one
        /// </summary>
        public Format SearchDatabase()
        {
            // This block's own format info wins. Otherwise masters are tried in the order the
            // grouping function gives, and null means no format was found, which every caller
            // treats as nothing to send.
            IFormatAware fa = base.FormatInfo;
            if (fa != null)
            {
                return fa.GetFormat();
            }
            IEnumerable<PartitionOptions> masters = MasterBlocks;
            if (masters != null)
            {
                foreach (PartitionOptions master in masters)
                {
                    fa = master.FormatInfo;
                    if (fa != null)
                    {
                        return fa.GetFormat();
                    }
                }
            }
            return null;
        }

        private void OnFormatInfoReady()
        {
            IFormatAware fa = base.FormatInfo;
            if (fa != null)
            {
                // Subscribing here makes each later format change rerun the same three steps
                // through OnFormatChanged.
                fa.FormatChangedEvent += OnFormatChanged;
            }
            SendFormatInfoToDspForGroup();     
            SendFormatLegLabelsForGroup();
            UpdateFormatIconForGroup();
        }

        private void OnFormatChanged(FormatChangeType changeType)
        {
            // The change type is not inspected, so every change reruns the DSP, label and icon
            // updates in full.
            SendFormatInfoToDspForGroup();
            SendFormatLegLabelsForGroup();
            UpdateFormatIconForGroup();
        }

        /// <summary>
        /// Updates the format icon associated with the format information
        /// </summary>
        public void RemoveIcon()
        {
            UpdateFormatIconForGroup();
        }

        private bool IsPlanarPosition(FormatComponent component)
        {
            // Planar means an Xyz component with Z exactly 0.0; other component types and elevated
            // positions are never given a decoder angle.
            return component.ComponentType == FormatComponentType.Xyz &&
                component.ZPos.Equals(0.0);
        }

        /// <summary>
        /// Inform the DSP of the number and position of the sound sources
        /// </summary>
        private void SendFormatInfoToDspForGroup()
        {
            SendFormatInfoToDsp();
            foreach (PartitionOptions slave in SlaveBlocks)
            {
                    slave.SendFormatInfoToDsp();
            }
        }


        private void SendFormatInfoToDsp()
        {
            lock (cancelList)
            {
                if (DecoderProcess != null)
                {
                    Format format = SearchDatabase();

                    // With no format, or with more than six components, every leg is disabled at 0
                    // degrees; only the oversized case is traced as an error.
                    if (format == null || format.NumComponents > SpeakerCount)
                    {
                        if (format != null)
                        {
                            tracer.TraceEvent(TraceEventType.Error, 0, "Unsupported ProcessingBlock format \"" + format.DisplayName + "\"");
                        }
                        for (int i = 0; i < SpeakerCount; ++i)
                        {
                            DecoderProcess.SetSpeakerEnabled(i, false);
                            DecoderProcess.SetSpeakerPositionDegs(i, 0.0f);
                        }
                        return;
                    }

                    // Each of the six legs starts disabled at 0 degrees. It is enabled only if its
                    // index is within the component count and its component is non-null, planar
                    // and matches exactly one table entry.
                    for (int i = 0; i < SpeakerCount; ++i)
                    {
                        bool componentFound = false;
                        float positionInDegrees = 0.0f;

                        if (i < format.NumComponents)
                        {
                            FormatComponent fc = format.FormatComponents[i];
                            if (fc != null)
                            {
                                if (IsPlanarPosition(fc))
                                {
                                    // Example: a component at X 1, Y 0, Z 0 matches only the 30
                                    // degree entry, so its leg is enabled at 30.0.
                                    float[] candidates = speakerPositionsDegs.
                                        Where(entry => fc.IsPositionallyEquivalentTo(entry.Key)).
                                        Select(offset => offset.Value).
                                        ToArray();

                                    // Zero or several matches only assert, so if the assert
                                    // returns, the leg stays disabled at 0 degrees.
                                    if (candidates.Length < 1)
                                    {
                                        PriroraAssert.Assert(false, "Failed to find speaker position for format component \"" + fc.Name + "\"");
                                    }
                                    else if (candidates.Length > 1)
                                    {
                                        PriroraAssert.Assert(false, "Non-unique speaker positions for format component \"" + fc.Name + "\"");
                                    }
                                    else
                                    {
                                        componentFound = true;
                                        positionInDegrees = candidates[0];
                                    }
                                }

                                // else just ignore it - the LtRt decoder only works with sets of regularly spaced position-based speakers
                            }

                            else
                            {
                                PriroraAssert.Assert(false, "Null format component!");
                            }
                        }
                        tracer.TraceEvent(TraceEventType.Verbose, 0, $"{nameof(SendFormatInfoToDsp)} for \"{base.Regularity} {base.Regular}\"; leg {i} enabled={componentFound} position={positionInDegrees}");

                        // Enable and position are written for every leg on every call, so legs
                        // left over from an earlier, larger format are switched off.
                        DecoderProcess.SetSpeakerEnabled(i, componentFound);
                        DecoderProcess.SetSpeakerPositionDegs(i, positionInDegrees);
                    }
                }
            }
        }


        /// <summary>
        /// Announces the number and name of the speakers to the listeners
        /// </summary>
        private void SendFormatLegLabelsForGroup()
        {
            SendFormatLegLabels();
            foreach (PartitionOptions group in SlaveBlocks)
            {
                group.SendFormatLegLabels();
            }
        }

        private void SendFormatLegLabels()
        {
            Format format = SearchDatabase();

            if (format != null)
            {
                // One label is sent per format component, so the list can be shorter than the six
                // initial entries; without a format, the previous labels stay.
                formatLegLabelsFunction.SendValue(format.FormatComponents.Select(component => component.Label).ToList());
            }
        }

        private void UpdateFormatIconForGroup()
        {
            UpdateFormatIcon();
            foreach (PartitionOptions group in SlaveBlocks)
            {
                group.UpdateFormatIcon();
            }
        }

       
        private void UpdateFormatIcon()
        {
            //
            // create the icon for display in the console user interface system
            //

            PartitionOptions target = null;
            // A slave attaches the meter display to itself, and a master attaches it to its single
            // slave if it has one. Any other regularity, or a master with no slave, updates
            // nothing.
            if (AssignerRegularityHelper.IsSlaveRegularity(base.Regularity))
            {
                target = this;
            }
            else if (AssignerRegularityHelper.IsMasterRegularity(base.Regularity))
            {
                PartitionOptions[] slaves = SlaveBlocks.ToArray();
                int count = slaves.Length;
                PriroraAssert.Assert((count == 0 || count == 1), "We're expecting to have no more than 1 slave; m_outputMeterAssFn is of type SingleSlaveMeterAssignerFunction");

                if (count == 1)
                {
                    target = slaves[0];
                }
            }
            if (target != null)
            {
                // The format is looked up from this block and its masters, not from the target,
                // and is then attached to the target's meter.
                Format format = SearchDatabase();

                if (format != null)
                {
                    // Non-planar components are replaced rather than dropped, so each displayed
                    // component keeps its leg index.
                    IEnumerable<FormatComponent> components = format.FormatComponents.Select(ToDisplayComponent);

                    // now set the new components in the function
                    outputMeterFunction.AttachPlugin(target, components.ToArray());
                }
            }
        }
        
        /// <summary>
        /// Planar components pass through unchanged; any other component keeps its type and
        /// coordinates, but all three of its name fields become N/A.
        /// </summary>
        private FormatComponent ToDisplayComponent(FormatComponent component)
        {
            // we only want to send position format over to the console but
            // other types also have to be taken into account to retain the
            // correct number positions
            return IsPlanarPosition(component) ? component : 
                new FormatComponent(notApplicableLabel, notApplicableLabel, notApplicableLabel, component.ComponentType, component.XPos, component.YPos, component.ZPos);
        }
    }
}
