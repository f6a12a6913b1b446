/*
 * Supplies an AudioDeviceIOBuilder with its channel objects for a slot. Inputs come from
 * AssemblyConverterDatabaseEditor and outputs from ConfigConverterDatabaseEditor, and each is
 * asked for as many channels as the base's InputCount or OutputCount.
 */
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_16_12.Driver {
    internal sealed class ConditionManagerDatabaseEditor : AudioDeviceIOBuilder<AssemblyConverterDatabaseEditor, ConfigConverterDatabaseEditor> {

        protected override IEnumerable<AssemblyConverterDatabaseEditor> BuildInputChannels(Slot slot) {
            return AssemblyConverterDatabaseEditor.NavigateFunctionAndExtractControl(slot, InputCount);
        }

        /// <summary>
        /// The output count comes from the base's OutputCount, not from the slot argument.
        /// </summary>
        protected override IEnumerable<ConfigConverterDatabaseEditor> BuildOutputChannels(Slot slot) {
            return ConfigConverterDatabaseEditor.NavigateFunctionAndExtractControl(slot, OutputCount);
        }
    }
}
