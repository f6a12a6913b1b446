/*
 * Builds the channel objects for an analogue slot, turning the configured counts into one list of
 * input channels and one sequence of output channels. Each input number from 1 to InputCount gets
 * one of three channel kinds: numbers listed in InputsWithMic get the PathInfoConditionSet kind.
 * Otherwise LineOnlyInputsHaveGain chooses between the TextFileHelperConditionSet and
 * ProjectCollectionConditionSet kinds. Outputs come from a single call that takes OutputCount.
 * Both properties are read while the input list is built, so set them before the base builder asks
 * for channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class AnalogueAudioIOBuilder : AudioDeviceIOBuilder<DanteDeviceIO, AspectLayoutConditionSet>
    {
        private bool lineOnlyInputsHaveGain;

        /// <summary>
        /// Holds 1-based input numbers. A null array means no input takes the first branch, and
        /// duplicate entries have no further effect.
        /// </summary>
        private ushort[] inputsWithMic;

        public AnalogueAudioIOBuilder() { }

        public bool LineOnlyInputsHaveGain
        {
            get
            {
                return this.lineOnlyInputsHaveGain;
            }
            set
            {
                this.lineOnlyInputsHaveGain = value;
            }
        }

        public ushort[] InputsWithMic
        {
            get
            {
                return this.inputsWithMic;
            }
            set
            {
                this.inputsWithMic = value;
            }
        }

        protected override System.Collections.Generic.IEnumerable<DanteDeviceIO> BuildInputChannels(
            PRIRORA.SolraLor.Domains.Slot slot)
        {
            var factory = new InputChannelFactory();
            factory.builder = this;
            factory.slot = slot;
            // ToList runs every BuildChannel call at once, so later property changes do not alter
            // the returned channels. An InputCount of zero gives an empty list.
            return Enumerable.ToList(Enumerable.SelectMany(Enumerable.Range(1, (int)this.InputCount), new Func<int, System.Collections.Generic.IEnumerable<DanteDeviceIO>>(factory.BuildChannel)));
        }

        protected override System.Collections.Generic.IEnumerable<AspectLayoutConditionSet>
                BuildOutputChannels(PRIRORA.SolraLor.Domains.Slot slot)
        {
            return AspectLayoutConditionSet.RebuildDeviceAndPublishAssistant(
                slot, this.OutputCount);
        }

        private sealed class InputChannelFactory
        {
            public AnalogueAudioIOBuilder builder;

            public PRIRORA.SolraLor.Domains.Slot slot;

            public InputChannelFactory() { }

            internal IEnumerable<DanteDeviceIO> BuildChannel(int number)
            {
                var matcher = new NumberMatcher();
                matcher.number = number;
                // Example: with InputsWithMic {1, 2}, InputCount 4 and the flag false, inputs 1
                // and 2 take this branch and inputs 3 and 4 take the last one.
                if (this.builder.InputsWithMic != null &&
                    Array.Exists(this.builder.InputsWithMic, new Predicate<ushort>(matcher.Matches)))
                {
                    // Each branch asks for a count of 1 at the given number, so every input number
                    // adds its own channel sequence to the flattened result.
                    return PathInfoConditionSet.RebuildDeviceAndPublishAssistant(slot, 1, (ushort)matcher.number);
                }
                else if (this.builder.LineOnlyInputsHaveGain)
                {
                    return TextFileHelperConditionSet.RebuildDeviceAndPublishAssistant(slot, 1, (ushort)matcher.number);
                }
                else
                {
                    return ProjectCollectionConditionSet.RebuildDeviceAndPublishAssistant(slot, 1, (ushort)matcher.number);
                }
            }

            private sealed class NumberMatcher
            {
                public int number;

                public NumberMatcher() { }

                internal bool Matches(ushort input)
                {
                    // The ushort entry is widened to int, so entry 3 matches input number 3.
                    return input == this.number;
                }
            }
        }
    }
}
