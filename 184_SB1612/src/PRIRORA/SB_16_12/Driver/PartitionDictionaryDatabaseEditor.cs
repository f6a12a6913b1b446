using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_16_12.Driver {
    /// <summary>
    /// Builds channels from the TeltanexStream input type and the ConfigConverter output type,
    /// creating InputCount and OutputCount of each per slot.
    /// </summary>
    internal sealed class PartitionDictionaryDatabaseEditor : AudioDeviceIOBuilder<TeltanexStreamDatabaseEditor, ConfigConverterDatabaseEditor> {

        protected override IEnumerable<TeltanexStreamDatabaseEditor> BuildInputChannels(Slot slot) {
            return TeltanexStreamDatabaseEditor.NavigateFunctionAndExtractControl(slot, InputCount);
        }

        protected override IEnumerable<ConfigConverterDatabaseEditor> BuildOutputChannels(Slot slot) {
            return ConfigConverterDatabaseEditor.NavigateFunctionAndExtractControl(slot, OutputCount);
        }
    }
}
