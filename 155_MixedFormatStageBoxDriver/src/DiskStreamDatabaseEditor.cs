/*
 * Builds a slot's input and output channels by passing the inherited InputCount and OutputCount to
 * the static builders of the input and output channel types.
 */
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class DiskStreamDatabaseEditor : AudioDeviceIOBuilder<MethodScopeDatabaseEditor, TeltanexTypeDatabaseEditor>
    {
        protected override System.Collections.Generic.IEnumerable<MethodScopeDatabaseEditor> BuildInputChannels(PRIRORA.SolraLor.Domains.Slot slot)
        {
            // Each side is built with one call that covers the whole count, with no choice made
            // per channel.
            return MethodScopeDatabaseEditor.NavigateFunctionAndExtractControl(slot, InputCount);
        }

        protected override System.Collections.Generic.IEnumerable<TeltanexTypeDatabaseEditor> BuildOutputChannels(PRIRORA.SolraLor.Domains.Slot slot)
        {
            return TeltanexTypeDatabaseEditor.NavigateFunctionAndExtractControl(slot, OutputCount);
        }
    }
}
