/*
 * Builds the input and output channel lists for a slot. Each input number from 1 to InputCount
 * goes to one of three static builders: one for numbers listed in InputsWithMic, otherwise a gain
 * variant when LineOnlyInputsHaveGain is set, otherwise a plain one. Outputs come from a single
 * builder call with the output count.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class ProjectServiceEditorSerializer : AudioDeviceIOBuilder<DanteDeviceIO, SymbolScopeEditorSerializer>
    {
        private bool lineOnlyInputsHaveGain;
        /// <summary>
        /// Null by default, which means no input has a mic. The setter keeps the caller's array,
        /// not a copy.
        /// </summary>
        private ushort[] inputsWithMic;

        public ProjectServiceEditorSerializer() { }

        public bool LineOnlyInputsHaveGain
        {
            get { return this.lineOnlyInputsHaveGain; }
            set { this.lineOnlyInputsHaveGain = value; }
        }

        public ushort[] InputsWithMic
        {
            get { return this.inputsWithMic; }
            set { this.inputsWithMic = value; }
        }

        protected override IEnumerable<DanteDeviceIO> BuildInputChannels(Slot slot)
        {
            ClientFactoryEditorSerializer context = new ClientFactoryEditorSerializer();
            context.owner = this;
            context.slot = slot;
            // Example: with InputCount 4, InputsWithMic {2} and the gain flag off, input 2 uses
            // the mic builder and inputs 1, 3 and 4 use the plain one. ToList runs this at once,
            // so later changes to the settings don't alter the returned list.
            return Enumerable
                .Range(1, (int)this.InputCount)
                .SelectMany(context.BuildInput)
                .ToList();
        }

        protected override IEnumerable<SymbolScopeEditorSerializer> BuildOutputChannels(Slot slot)
        {
            return SymbolScopeEditorSerializer.SaveEmulatorAndReplaceBuilder(slot, this.OutputCount);
        }

        private sealed class ClientFactoryEditorSerializer
        {
            public ProjectServiceEditorSerializer owner;
            public Slot slot;

            public ClientFactoryEditorSerializer() { }

            internal IEnumerable<DanteDeviceIO> BuildInput(int number)
            {
                SymbolTableEditorSerializer matcher = new SymbolTableEditorSerializer();
                matcher.number = number;

                // Mic membership takes priority over the gain flag, and each builder is asked for
                // one channel that carries this input's number.
                if (this.owner.InputsWithMic != null &&
                    Array.Exists(this.owner.InputsWithMic, matcher.Matches))
                    return ConditionSetEditorSerializer.SaveEmulatorAndReplaceBuilder(this.slot, 1, (ushort)matcher.number);

                if (this.owner.LineOnlyInputsHaveGain)
                    return VectorDictionaryEditorSerializer.SaveEmulatorAndReplaceBuilder(this.slot, 1, (ushort)matcher.number);

                return ResourceQueueEditorSerializer.SaveEmulatorAndReplaceBuilder(this.slot, 1, (ushort)matcher.number);
            }
        }

        private sealed class SymbolTableEditorSerializer
        {
            public int number;

            public SymbolTableEditorSerializer() { }

            internal bool Matches(ushort candidate)
            {
                return candidate == this.number;
            }
        }
    }
}
