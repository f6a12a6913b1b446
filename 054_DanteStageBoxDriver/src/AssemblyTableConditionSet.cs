/*
 * Supplies the input and output channel lists for a slot by handing the slot and the inherited
 * InputCount or OutputCount to the static RebuildDeviceAndPublishAssistant factory of each channel
 * type. The generic base decides when these two overrides run.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System.Collections.Generic;
    using PRIRORA.DanteStageBox;
    using PRIRORA.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    internal sealed class AssemblyTableConditionSet :
        AudioDeviceIOBuilder<QueueConverterConditionSet, AspectListConditionSet>
    {
        public AssemblyTableConditionSet()
        {
        }

        protected override
            IEnumerable<QueueConverterConditionSet>
            BuildInputChannels(PRIRORA.SolraLor.Domains.Slot slot)
        {
            // The count is read when this call runs, so it has to be set on the builder before
            // building starts.
            return QueueConverterConditionSet
                .RebuildDeviceAndPublishAssistant(slot, this.InputCount);
        }

        protected override
            IEnumerable<AspectListConditionSet>
            BuildOutputChannels(PRIRORA.SolraLor.Domains.Slot slot)
        {
            return AspectListConditionSet
                .RebuildDeviceAndPublishAssistant(slot, this.OutputCount);
        }
    }
}
