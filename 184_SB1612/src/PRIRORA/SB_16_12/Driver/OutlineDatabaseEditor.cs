/*
 * Fills the analogue collection with input channels from DockingPaneQueueDatabaseEditor and output
 * channels from DatabaseTokenDatabaseEditor. For the given slot, each is asked for as many
 * channels as the base's InputCount or OutputCount.
 */
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_16_12.Driver {
    /// <summary>
    /// Builder for the RENSAVIA channel collection that the driver names "Analogue".
    /// </summary>
    internal sealed class OutlineDatabaseEditor : AudioDeviceIOBuilder<DockingPaneQueueDatabaseEditor, DatabaseTokenDatabaseEditor> {

        /// <summary>
        /// The channel count comes from the base's InputCount, not from the slot argument.
        /// </summary>
        protected override IEnumerable<DockingPaneQueueDatabaseEditor> BuildInputChannels(Slot slot) {
            return DockingPaneQueueDatabaseEditor.NavigateFunctionAndExtractControl(slot, InputCount);
        }

        protected override IEnumerable<DatabaseTokenDatabaseEditor> BuildOutputChannels(Slot slot) {
            return DatabaseTokenDatabaseEditor.NavigateFunctionAndExtractControl(slot, OutputCount);
        }
    }
}
